using System.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class GoodsTests
    {
        [Fact]
        public void GetGoodsGroupInfoDataAnswersColoursAndSizesWithStock()
        {
            string token = Site.Login("13700000501");
            var info = Site.Json("action=GetGoodsGroupInfoData", "{\"ModuleType\":\"BuyGoodsGroupDetail\",\"GoodsGroupID\":\"1\",\"StoID\":\"2\"}", token)["BuyGoodsGroupDetail"];
            Assert.Equal("G001", (string)info["GoodsGroupCode"]);
            Assert.Equal(new[] { "白色", "黑色" }, info["ColorData"].Select(c => (string)c["ColorName"]));
            Assert.Equal("49.5", (string)info["ColorData"][0]["Price"]);
            Assert.Equal(new[] { 6, 7, 2 }, info["ColorData"][1]["SizeData"].Select(s => (int)s["Quantity"]));
        }

        [Fact]
        public void ScanFindsTheGoodsOfABarCode()
        {
            string token = Site.Login("13700000502");
            var row = Site.Json("action=Scan", "{\"ModuleType\":\"GoodsGroupScan\",\"BarCode\":\"6900000000012\",\"StoID\":\"2\"}", token)["Data"].Single();
            Assert.Equal(2, (int)row["GCodeID"]);
            Assert.Equal("M码", (string)row["SizeName"]);
            Assert.Equal(7, (int)row["Quantity"]);
        }
    }
}
