using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppWebService.Tests
{
    /// <summary>Against the Douyin stand-in and its coupons (stubs/WebServers/coupons.json).</summary>
    public class DouyinTests
    {
        /// <summary>
        /// Prepare by this link is expected to give two certificates (462), so two coupons stand
        /// behind it.
        /// </summary>
        private const string ShortLink = "https://v.douyin.com/iRNBpQ2L/";

        private static JObject Call(string action, string code, string extra = "")
        {
            // The JSON is built by joining strings, so code and extra must hold no quote. Extra is
            // appended after poi_id and must start with a comma.
            return Site.Json("action=" + action, "{\"QuanCode\":\"" + code + "\",\"AccountID\":\"7001\",\"poi_id\":\"6601\"" + extra + "}");
        }

        private static JObject Cancel(JToken verified)
        {
            return Call("DouyinCancel", "", ",\"certificate_id\":\"" + verified["certificate_id"] + "\",\"verify_id\":\"" + verified["verify_id"] + "\"");
        }

        [Fact]
        public void DouyinPrepareAnswersTheCertificatesOfACodeAndOfAShortLink()
        {
            var byCode = Call("DouyinPrepare", "800100000001");
            Assert.Equal(1, (int)byCode["Status"]);
            Assert.Equal("7200000000000000001", (string)byCode["CouponStatusResult"]["data"]["certificates"].Single()["certificate_id"]);

            var byLink = Call("DouyinPrepare", ShortLink);
            Assert.Equal(new[] { "7200000000000000011", "7200000000000000012" }, byLink["CouponStatusResult"]["data"]["certificates"].Select(c => (string)c["certificate_id"]));

            Assert.Equal(0, (int)Call("DouyinPrepare", "999999")["Status"]);
        }

        [Fact]
        public void DouyinPrepareVerifyVerifiesACouponOnlyOnce()
        {
            var first = Call("DouyinPrepareVerify", "800100000002");
            Assert.Equal(1, (int)first["Status"]);
            var verified = first["VerifyResult"]["data"]["verify_results"].Single();
            var second = Call("DouyinPrepareVerify", "800100000002");
            Assert.Equal(0, (int)second["Status"]);
            Assert.Equal(1208, (int)second["VerifyResult"]["data"]["error_code"]);
            Cancel(verified);
        }

        [Fact]
        public void DouyinCouponStatusSumsTheCouponsOfAShortLink()
        {
            var json = Call("DouyinCouponStatus", ShortLink);
            Assert.Equal(1, (int)json["Status"]);
            var amount = json["CouponStatusResult"]["data"]["certificate"]["amount"];
            // With two coupons behind the link, CouponsNum is 2; per the test's name, the three
            // money fields are expected to be totals over both coupons.
            Assert.Equal(new[] { 2, 13000, 300, 10800 }, new[] { (int)amount["CouponsNum"], (int)amount["list_market_amount"], (int)amount["merchant_ticket_amount"], (int)amount["original_amount"] });
            // An unknown code gives Status -1 here, where DouyinPrepare gives 0.
            Assert.Equal(-1, (int)Call("DouyinCouponStatus", "999999")["Status"]);
        }

        [Fact]
        public void DouyinCancelUndoesAVerify()
        {
            var verified = Call("DouyinPrepareVerify", "800100000003")["VerifyResult"]["data"]["verify_results"].Single();
            Assert.Equal("1", (string)Cancel(verified)["Status"]);
            Assert.Equal("0", (string)Cancel(verified)["Status"]);
            // After the cancel the same code verifies again; the cancel at 497 leaves it
            // unverified once more.
            var again = Call("DouyinPrepareVerify", "800100000003");
            Assert.Equal(1, (int)again["Status"]);
            Cancel(again["VerifyResult"]["data"]["verify_results"].Single());
        }

        [Fact]
        public void DouyinShortLinkAnswersTheRedirectLocation()
        {
            var json = Call("douyinShortLink", ShortLink);
            Assert.Equal(1, (int)json["Status"]);
            Assert.Contains("object_id=", (string)json["douyinShortLink"]);
            Assert.Equal(0, (int)Call("douyinShortLink", "https://v.douyin.com/unknown1/")["Status"]);
        }
    }
}
