using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class ScanDataTests
    {
        private static JObject Scan(string token, string body)
        {
            return Site.Json("action=ScanData", body, token);
        }

        [Fact]
        public void ScanDataKeepsTheUsersScannedBarCodes()
        {
            string token = Site.Login("13700000701");
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"ClearBarCode\"}")["Status"]);
            Scan(token, "{\"ModuleType\":\"SaveBarCode\",\"BarCode\":\"6900000000012\"}");
            var saved = Scan(token, "{\"ModuleType\":\"SaveBarCode\",\"BarCode\":\"6900000000012\"}");
            Assert.Equal("2", (string)saved["Num"]);
            Assert.Equal("M码", (string)saved["SizeName"]);
            Scan(token, "{\"ModuleType\":\"SaveBarCode\",\"BarCode\":\"6900000000021\"}");

            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"UpdateBarCodeNum\",\"BarCode\":\"6900000000012\",\"Num\":5}")["Status"]);
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"DelBarCode\",\"BarCode\":\"6900000000021\"}")["Status"]);
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"CommitBarCode\",\"SheetType\":\"20010\",\"StoID\":\"2\",\"Remark\":\"盘点\"}")["Status"]);
            Assert.Equal("6900000000012|5|1|20010|2", Site.ErpDb("select BarCode, Num, IsCommit, SheetType, StoID from ScanBarCodeInfo where UserID=1 and Remark='盘点' order by ID desc limit 1"));
            Assert.Equal("0", Site.ErpDb("select count(*) from ScanBarCodeInfo where UserID=1 and IsCommit=0"));
        }

        [Fact]
        public void ScanDataAnswersStoragesAndRanges()
        {
            string token = Site.Login("13700000702");
            Assert.Equal(new[] { "2" }, Scan(token, "{\"ModuleType\":\"GetSheetAndSto\"}")["StoList"].Select(s => (string)s["value"]));

            var brands = Scan(token, "{\"ModuleType\":\"GetRangeInfo\",\"StoID\":\"1\",\"BarCode\":\"\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal(new[] { "自有品牌" }, brands["Data"].Select(b => (string)b["name"]));
            var units = Scan(token, "{\"ModuleType\":\"GetRangeInfo\",\"StoID\":\"2\",\"BarCode\":\"\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal(new[] { "2", "3" }, units["Data"].Select(b => (string)b["value"]));
            var types = Scan(token, "{\"ModuleType\":\"GetRangeInfo\",\"StoID\":\"3\",\"BarCode\":\"上\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal(1, (int)types["total"]);
            Assert.Equal("上装", (string)types["Data"][0]["name"]);
        }

        [Fact]
        public void ScanDataWorksThroughAStockTakingSheet()
        {
            string token = Site.Login("13700000703");
            Site.ErpDb("delete from BST_InventoryAdjustSheet where SheetID=5001; delete from BST_InventoryAdjustDetail where SheetID=5001; delete from ScanContext where TZSheetID=5001; " +
                $"insert into BST_InventoryAdjustSheet values(5001, 'PD-5001', '{Site.Today}', 1, 2, 2, 0, '0,0', 1, 1, null, null); " +
                "insert into BST_InventoryAdjustDetail(DetailID, SheetID, GCodeID, NewQuantity, LockQuantity, DiffQuantity, ShowOrder) values(1, 5001, 1, 4, 5, -1, 1), (2, 5001, 2, 8, 8, 0, 2); " +
                "insert into ScanContext(TZSheetID, GCodeID, Quantity, DiffQuantity, MakerID, StatusID, ShowOrder) values(5001, 1, 4, -1, 1, 0, 1)");

            Assert.Equal(5001, (int)Scan(token, "{\"ModuleType\":\"getInventorySheet\",\"StoID\":\"2\",\"RangeID\":\"0\",\"RangeData\":[]}")["SheetID"]);
            var search = Scan(token, "{\"ModuleType\":\"SearchBST_InventoryAdjustSheet\",\"SheetType\":\"" + Site.Today + "," + Site.Today + "\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal("PD-5001", (string)search["Data"].Single(s => (string)s["SheetID"] == "5001")["SheetCode"]);
            var data = Scan(token, "{\"ModuleType\":\"getInventoryData\",\"SheetType\":\"2\",\"RangeID\":\"5001\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal(-1, (int)data["PYKNUM"]);
            Assert.Equal(2, (int)data["Count"]);
            Assert.Equal("True", (string)data["ExistsStatus"]);
            Assert.Equal(new[] { 4, 8 }, Scan(token, "{\"ModuleType\":\"getInventoryData1\",\"SheetType\":\"2\",\"RangeID\":\"5001\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}")["Data"].Select(d => (int)d["NewQuantity"]));

            Assert.Equal("单据还有内容未提交，不可过账！", (string)Scan(token, "{\"ModuleType\":\"postInventory\",\"RangeID\":\"5001\"}")["Msg"]);
            Scan(token, "{\"ModuleType\":\"submitInventory\",\"RangeID\":\"5001\",\"GCodeData\":[]}");
            Assert.Equal("1", Site.ErpDb("select StatusID from ScanContext where TZSheetID=5001"));
            Scan(token, "{\"ModuleType\":\"RevokeInventory\",\"RangeID\":\"5001\"}");
            Assert.Equal("0", Site.ErpDb("select StatusID from ScanContext where TZSheetID=5001"));
            Scan(token, "{\"ModuleType\":\"submitInventory\",\"RangeID\":\"5001\",\"GCodeData\":[]}");
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"postInventory\",\"RangeID\":\"5001\"}")["Status"]);
            Assert.Equal("4|1", Site.ErpDb("select StatusID, AuditorID from BST_InventoryAdjustSheet where SheetID=5001"));
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"CXSubmit\",\"RangeID\":\"5001\"}")["Status"]);
            Assert.Equal("5", Site.ErpDb("select StatusID from BST_InventoryAdjustSheet where SheetID=5001"));
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"ClearSheet\",\"RangeID\":\"5001\"}")["Status"]);
            Assert.Equal("2|0|0", Site.ErpDb("select StatusID, (select count(*) from BST_InventoryAdjustDetail where SheetID=5001), (select count(*) from ScanContext where TZSheetID=5001) from BST_InventoryAdjustSheet where SheetID=5001"));
        }
    }
}
