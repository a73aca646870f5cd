/*
 * Builds an uppercase initial-letter code for a name. ASCII characters pass through uppercased.
 * Each other character is encoded as GB2312, and its two-byte code is placed into one of the
 * pinyin-initial ranges below. Characters that fall outside every range, or that encode to a
 * single byte, are dropped.
 */
using System.Text;

namespace AppWebService.Comm
{
    public class HelpCode
    {
        // GB2312 区位码中各拼音首字母的起始编码（一级汉字按拼音排序）
        private static readonly int[] areaStart = { -20319, -20283, -19775, -19218, -18710, -18526, -18239, -17922, -17417, -16474, -16212, -15640, -15165, -14922, -14914, -14630, -14149, -14090, -13318, -12838, -12556, -11847, -11055, -10247 };
        /// <summary>
        /// This holds 23 letters against 24 range starts; the last start only closes the Z range.
        /// I, U and V are absent because no pinyin syllable begins with them.
        /// </summary>
        private static readonly string letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 取名称的拼音首字母助记码
        /// </summary>
        public static string getHelpCode(string name)
        {
            var sb = new StringBuilder();
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            // A null name gives "".
            foreach (char c in name ?? "")
            {
                if (c < 128)
                {
                    sb.Append(char.ToUpper(c));
                    continue;
                }
                // A character that GB2312 cannot encode comes out as a single replacement byte and
                // is skipped below.
                byte[] bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length < 2)
                    continue;
                // Worked example: bytes 0xB0 0xA1 give 176*256 + 161 - 65536 = -20319, which
                // equals areaStart[0], so the letter is 'A'.
                int code = bytes[0] * 256 + bytes[1] - 65536;
                for (int i = 0; i < letters.Length; i++)
                {
                    // i + 1 never passes the last index because areaStart has one more entry than
                    // letters. Codes below -20319, or at -10247 and above, match no range and add
                    // nothing.
                    if (code >= areaStart[i] && code < areaStart[i + 1])
                    {
                        sb.Append(letters[i]);
                        break;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
