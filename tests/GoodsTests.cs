/*
 * Tests the goods lookups by logging in with a separate mobile number per test through Site.Login
 * and sending the token with a GetGoodsGroupInfoData or Scan request. ModuleType picks which block
 * of the answer is read. The expected codes, prices and stock are those of goods group 1 in store
 * 2 of the test database.
 */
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
            // The answer comes back under a key named like the ModuleType sent, here
            // BuyGoodsGroupDetail.
            var info = Site.Json("action=GetGoodsGroupInfoData", "{\"ModuleType\":\"BuyGoodsGroupDetail\",\"GoodsGroupID\":\"1\",\"StoID\":\"2\"}", token)["BuyGoodsGroupDetail"];
            Assert.Equal("G001", (string)info["GoodsGroupCode"]);
            Assert.Equal(new[] { "白色", "黑色" }, info["ColorData"].Select(c => (string)c["ColorName"]));
            Assert.Equal("49.5", (string)info["ColorData"][0]["Price"]);
            // These are the second colour's sizes, in the order returned.
            Assert.Equal(new[] { 6, 7, 2 }, info["ColorData"][1]["SizeData"].Select(s => (int)s["Quantity"]));
        }

        [Fact]
        public void GetGoodsGroupInfoDataPricesByTheCustomersLastPostedSale()
        {
            string token = Site.Login("13700000503");
            // Seeds posted sale sheet 9101 (StatusID 1) for store 2 and customer RelID 1, with one
            // line for colour 1 at price 85 and discount 90; deleting first lets the test run
            // again.
            Site.ErpDb("delete from BDT_SaleSendSizeSheet where SheetID=9101; delete from BDT_SaleSendSizeDetail where SheetID=9101; " +
                "insert into BDT_SaleSendSizeSheet(SheetID, StoID, RelID, StatusID, AccDate) values(9101, 2, 1, 1, '2026-01-02 10:00:00'); " +
                "insert into BDT_SaleSendSizeDetail(SheetID, GoodsGroupID, ColorID, Price, Discount) values(9101, 1, 1, 85, 90)");
            var colors = Site.Json("action=GetGoodsGroupInfoData", "{\"ModuleType\":\"GoodsGroupDetail\",\"GoodsGroupID\":\"1\",\"StoID\":\"2\",\"RelID\":\"1\",\"PriceType\":\"PresetPrice1\"}", token)["GoodsGroupDetail"]["ColorData"];
            // Colour 1 takes 85 and 90 from that sale, while colour 2, which the sale has no line
            // for, keeps 99 with discount 100.
            Assert.Equal(new[] { "85:90", "99:100" }, colors.Select(c => c["Price"] + ":" + c["Discount"]));
            // The list price 99 is still reported beside colour 1's sale price.
            Assert.Equal("99", (string)colors[0]["STPrice"]);
        }

        [Fact]
        public void GetGoodsGroupInfoDataGivesRetailSizesTheirPriceAndStock()
        {
            string token = Site.Login("13700000504");
            var colors = Site.Json("action=GetGoodsGroupInfoData", "{\"ModuleType\":\"PosGoodsGroupDetail\",\"GoodsGroupID\":\"1\",\"StoID\":\"2\",\"CardID\":\"0\"}", token)["PosGoodsGroupDetail"]["ColorData"];
            Assert.Equal(new[] { "1:白色", "2:黑色" }, colors.Select(c => c["ColorID"] + ":" + c["ColorName"]));
            // Each size of colour 2 is priced 99 at discount 100, with balances 6, 7 and 2, the
            // same stock the first test expects.
            Assert.Equal(new[] { "99:6:100", "99:7:100", "99:2:100" }, colors[1]["SizeData"].Select(s => (decimal)s["Price"] + ":" + s["BalQuantity"] + ":" + s["Discount"]));
        }

        [Fact]
        public void ScanFindsTheGoodsOfABarCode()
        {
            string token = Site.Login("13700000502");
            // Single asserts that the barcode matches exactly one row.
            var row = Site.Json("action=Scan", "{\"ModuleType\":\"GoodsGroupScan\",\"BarCode\":\"6900000000012\",\"StoID\":\"2\"}", token)["Data"].Single();
            Assert.Equal(2, (int)row["GCodeID"]);
            Assert.Equal("M码", (string)row["SizeName"]);
            Assert.Equal(7, (int)row["Quantity"]);
        }
    }
}
