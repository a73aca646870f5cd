/*
 * Checks handler actions that need no login. These are the QR and Code 128 images, which
 * Site.Decode reads back to text; both codes together as base64 JSON; the PhoneLink and token-gate
 * refusals; and the files served from the site's Update folder.
 */
using System;
using System.IO;
using Xunit;

namespace AppWebService.Tests
{
    public class ToolTests
    {
        [Fact]
        public void ErweimaIsAQrCodeOfTheData()
        {
            var response = Site.Send("action=erweima&data=ERP-1001");
            // erweima answers with the PNG itself rather than with JSON.
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("ERP-1001", Site.Decode(response.Content.ReadAsByteArrayAsync().Result));
        }

        [Fact]
        public void TiaoxingmaIsACode128OfTheData()
        {
            var png = Site.Send("action=tiaoxingma&data=6901234567892").Content.ReadAsByteArrayAsync().Result;
            Assert.Equal("6901234567892", Site.Decode(png));
        }

        [Fact]
        public void MaImgCarriesBothCodesAsBase64()
        {
            var json = Site.Json("action=MaImg&data=SKU-42");
            Assert.Equal("SKU-42", Site.Decode(Convert.FromBase64String((string)json["ewmImg"])));
            Assert.Equal("SKU-42", Site.Decode(Convert.FromBase64String((string)json["mhmImg"])));
        }

        [Fact]
        public void PhoneLinkAnswersNoForAnUnknownToken()
        {
            // The token goes in the query string here, not in the Token header, and the refusal is
            // the plain text NO.
            Assert.Equal("NO", Site.Text("action=PhoneLink&Token=unknown-token"));
        }

        [Fact]
        public void GateRefusesALoggedInActionWithoutToken()
        {
            // No Token header is sent, so the gate answers Status 0 with the re-login message
            // instead of running getSRList.
            var json = Site.Json("action=getSRList", "{\"ModuleType\":\"sheet\"}");
            Assert.Equal(0, (int)json["Status"]);
            Assert.Equal("操作超时,请重新登录", (string)json["Msg"]);
        }

        [Fact]
        public void UpdateActionsServeTheUpdateFolder()
        {
            string dir = Path.Combine(Site.Root, "Update");
            string file = Path.Combine(dir, "test-update.dll");
            string updater = Path.Combine(dir, "Account.exe");
            // Writes an update file and the Account.exe updater into src/Update so both download
            // actions have bytes to serve. The finally block removes both files even when an
            // assertion fails, but it leaves the folder in place.
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, "update-bytes");
            File.WriteAllText(updater, "updater-bytes");
            try
            {
                Assert.Equal("1.0.2", (string)Site.Json("action=getUpdateVersion")["Version"]);

                var older = Site.Json("action=getIsExistFiles&Version=1.0.1");
                Assert.Equal(1, (int)older["IsExist"]);
                // FileCount counts every file in the folder, the updater included.
                Assert.Equal(Directory.GetFiles(dir).Length, (int)older["FileCount"]);
                Assert.Contains("test-update.dll", older["Files"].ToString());
                // A client that already has 1.0.2 is told there is nothing new.
                Assert.Equal(0, (int)Site.Json("action=getIsExistFiles&Version=1.0.2")["IsExist"]);

                Assert.Equal("update-bytes", Site.Text("action=DownUpdateFile&FileName=test-update.dll"));
                // A missing file gets a JSON answer with Status 0 instead of bytes.
                Assert.Equal(0, (int)Site.Json("action=DownUpdateFile&FileName=missing.dll")["Status"]);
                Assert.Equal("updater-bytes", Site.Text("action=DownUpdater"));
            }
            finally
            {
                File.Delete(file);
                File.Delete(updater);
            }
        }
    }
}
