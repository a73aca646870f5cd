/*
 * Derives a token as the lowercase hex MD5 of the mobile number, server IP, host name and stamp
 * joined with '|'. Equal inputs always give the same 32-character string.
 */
using System.Security.Cryptography;
using System.Text;

namespace AppWebService.Comm
{
    public class TokenHelper
    {
        /// <summary>
        /// 由登录信息生成令牌：同样的输入得到同样的令牌
        /// </summary>
        public static string Create(string moblie, string serverIP, string hostName, string stamp)
        {
            using (var md5 = MD5.Create())
            {
                // The '|' separators keep "12"+"3" apart from "1"+"23". A null field joins as
                // empty text.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(moblie + "|" + serverIP + "|" + hostName + "|" + stamp));
                var sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
