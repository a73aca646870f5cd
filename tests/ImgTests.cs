/*
 * Drives the Img action through multipart form posts and checks the effects in three places: the
 * files on disk, the ERP GoodsMsgDetail row for goods group 1 and the AppUser ImgLog table. Upload
 * sends a GoodsUpload post for slot 2 and returns the names found in the reply. The other tests
 * then fetch, log or delete those names. Stored turns a name into its file path so the tests can
 * compare bytes and check that a file exists.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppWebService.Tests
{
    /// <summary>Img against the image server stand-in, which keeps its files in .run/images.</summary>
    public class ImgTests
    {
        /// <summary>
        /// Two payloads of different lengths, 8 and 9 bytes, so each stored file can be matched to
        /// the payload it came from and the logged size can be checked against a known count.
        /// </summary>
        private static readonly byte[] Red = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 };
        private static readonly byte[] Blue = { 0xFF, 0xD8, 0xFF, 0xE0, 5, 6, 7, 8, 9 };

        /// <summary>
        /// Resolves a returned name one level above Site.Root under .run/images, so the server must
        /// answer bare file names.
        /// </summary>
        private static string Stored(string name)
        {
            return Path.Combine(Site.Root, "..", ".run", "images", name);
        }

        /// <summary>
        /// Fails the calling test at once unless Status is 1, and returns the url fields of ImgName
        /// in reply order; callers rely on that order matching the order of the files passed in.
        /// </summary>
        private static string[] Upload(string token, params byte[][] files)
        {
            var json = JObject.Parse(Site.Form("action=Img", token, new[] { "ModuleType", "GoodsUpload", "GoodsGroupID", "1", "MsgIndex", "2" }, files).Content.ReadAsStringAsync().Result);
            Assert.Equal(1, (int)json["Status"]);
            return json["ImgName"].Select(i => (string)i["url"]).ToArray();
        }

        [Fact]
        public void GoodsUploadStoresTheImagesAndAnswersTheirNames()
        {
            string token = Site.Login("13700000801");
            string[] names = Upload(token, Red, Blue);
            Assert.Equal(2, names.Length);
            Assert.All(names, n => Assert.StartsWith("1@", n));
            Assert.Equal(Red, File.ReadAllBytes(Stored(names[0])));
            Assert.Equal(Blue, File.ReadAllBytes(Stored(names[1])));
            // Both files are posted with MsgIndex 2, yet the second name, names[1], is the one
            // expected in MsgName2.
            Assert.Equal(names[1], Site.ErpDb("select MsgName2 from GoodsMsgDetail where GoodsGroupID=1"));
            // Blue has 9 bytes, so its log row must record Size 9.
            Assert.Equal("9", Site.AppUserDb($"select Size from ImgLog where LogMsg='图片上传,图片名称{names[1]}'"));
        }

        [Fact]
        public void GetImgAndGetThumbnailImgReturnTheImage()
        {
            string token = Site.Login("13700000802");
            string name = Upload(token, Blue)[0];
            foreach (string mode in new[] { "getImg", "getThumbnailImg" })
            {
                // Both modes are expected to answer the stored bytes unchanged with an image/jpeg
                // type, so here the thumbnail is the file itself.
                var response = Site.Form("action=Img", token, new[] { "ModuleType", mode, "ImgName", name });
                Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
                Assert.Equal(Blue, response.Content.ReadAsByteArrayAsync().Result);
            }
            // Exactly one row with the thumbnail-query message is expected for this name after
            // both requests.
            Assert.Equal("1", Site.AppUserDb($"select count(*) from ImgLog where LogMsg='缩略图查询操作,图片名称{name}'"));
        }

        [Fact]
        public void SetImgLogAddsALogRow()
        {
            string token = Site.Login("13700000803");
            // No upload is needed, because name and size come straight from the form; the row
            // should hold size 2048 and user id 1, with the columns joined by |.
            Site.Form("action=Img", token, new[] { "ModuleType", "SetImgLog", "ImgName", "app-cache-1.jpg", "ImgSize", "2048" });
            Assert.Equal("2048|1", Site.AppUserDb("select Size, userid from ImgLog where LogMsg='图片请求操作记录,图片名称：app-cache-1.jpg'"));
        }

        [Fact]
        public void DeleteShiftsTheNamesAndRemovesTheFile()
        {
            string token = Site.Login("13700000804");
            string name = Upload(token, Red)[0];
            // Fills slots 2 and 3 so the delete has something to shift: removing slot 2 should
            // move third.jpg up into slot 2 and leave slot 3 empty, while slot 1 keeps G001.jpg.
            Site.ErpDb($"update GoodsMsgDetail set MsgName2='{name}', Msg2MD5='{name}', MsgName3='third.jpg', Msg3MD5='third.jpg' where GoodsGroupID=1");
            var json = JObject.Parse(Site.Form("action=Img", token, new[] { "ModuleType", "delete", "ImgName", name, "GoodsGroupID", "1", "MsgIndex", "2" }).Content.ReadAsStringAsync().Result);
            Assert.Equal(1, (int)json["Status"]);
            Assert.Equal("G001.jpg|third.jpg|", Site.ErpDb("select MsgName1, MsgName2, MsgName3 from GoodsMsgDetail where GoodsGroupID=1"));
            Assert.False(File.Exists(Stored(name)));
        }
    }
}
