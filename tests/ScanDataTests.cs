/*
 * Drives the ScanData action, which picks a step by ModuleType, through two flows. One is a
 * per-user list of scanned bar codes that is edited and then committed as a sheet. The other is a
 * stock-taking sheet that is created, scanned into, submitted, revoked, resubmitted, posted, moved
 * on by CXSubmit and finally cleared. Scan is the one entry point and returns the parsed reply.
 * Each step is checked in ScanBarCodeInfo, BST_InventoryAdjustSheet, BST_InventoryAdjustDetail and
 * ScanContext, so the steps of the last test must run in order.
 */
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
            // Clears the user's list first so leftovers from earlier runs cannot change the counts
            // below.
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"ClearBarCode\"}")["Status"]);
            Scan(token, "{\"ModuleType\":\"SaveBarCode\",\"BarCode\":\"6900000000012\"}");
            // Saving the same bar code twice raises its count instead of adding a line, so the
            // second reply has Num 2 and the goods' size name.
            var saved = Scan(token, "{\"ModuleType\":\"SaveBarCode\",\"BarCode\":\"6900000000012\"}");
            Assert.Equal("2", (string)saved["Num"]);
            Assert.Equal("M码", (string)saved["SizeName"]);
            Scan(token, "{\"ModuleType\":\"SaveBarCode\",\"BarCode\":\"6900000000021\"}");

            // Sets the count to 5 outright and removes the other bar code, so the commit carries a
            // single line.
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"UpdateBarCodeNum\",\"BarCode\":\"6900000000012\",\"Num\":5}")["Status"]);
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"DelBarCode\",\"BarCode\":\"6900000000021\"}")["Status"]);
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"CommitBarCode\",\"SheetType\":\"20010\",\"StoID\":\"2\",\"Remark\":\"盘点\"}")["Status"]);
            // The latest committed row with this remark keeps the bar code, Num 5, IsCommit 1, and
            // the sheet type and store from the commit; no uncommitted rows remain.
            Assert.Equal("6900000000012|5|1|20010|2", Site.ErpDb("select BarCode, Num, IsCommit, SheetType, StoID from ScanBarCodeInfo where UserID=1 and Remark='盘点' order by ID desc limit 1"));
            Assert.Equal("0", Site.ErpDb("select count(*) from ScanBarCodeInfo where UserID=1 and IsCommit=0"));
        }

        [Fact]
        public void ScanDataAnswersStoragesAndRanges()
        {
            string token = Site.Login("13700000702");
            var sheetAndSto = Scan(token, "{\"ModuleType\":\"GetSheetAndSto\"}");
            // Store entries join code and name with a dash.
            Assert.Equal(new[] { "2:S02—一号店仓" }, sheetAndSto["StoList"].Select(s => s["value"] + ":" + s["name"]));
            Assert.Equal(new[] { "20010:盘点单" }, sheetAndSto["SheetList"].Select(s => s["value"] + ":" + s["name"]));

            // As the replies show, StoID picks the range kind here: 1 gives brands, 2 gives values
            // 2 and 3, and 3 gives types searched by the BarCode text.
            var brands = Scan(token, "{\"ModuleType\":\"GetRangeInfo\",\"StoID\":\"1\",\"BarCode\":\"\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal(new[] { "自有品牌" }, brands["Data"].Select(b => (string)b["name"]));
            var units = Scan(token, "{\"ModuleType\":\"GetRangeInfo\",\"StoID\":\"2\",\"BarCode\":\"\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal(new[] { "2", "3" }, units["Data"].Select(b => (string)b["value"]));
            var types = Scan(token, "{\"ModuleType\":\"GetRangeInfo\",\"StoID\":\"3\",\"BarCode\":\"上\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            // total counts every match, here the one type containing 上.
            Assert.Equal(1, (int)types["total"]);
            Assert.Equal("上装", (string)types["Data"][0]["name"]);
        }

        [Fact]
        public void StockTakingRunsFromSaveInventoryToPostInventory()
        {
            string token = Site.Login("13700000703");
            // RangeID 0 with no RangeData builds a sheet for all of store 2: six lines locking 31
            // units with nothing counted yet, so the differences total -31.
            var saved = Scan(token, "{\"ModuleType\":\"SaveInventory\",\"StoID\":\"2\",\"RangeID\":\"0\",\"RangeData\":[]}");
            string id = (string)saved["SheetID"];
            Assert.Equal("6|31|-31", Site.ErpDb($"select count(*), sum(LockQuantity), sum(DiffQuantity) from BST_InventoryAdjustDetail where SheetID={id}"));
            // Asking again for the same store and range returns the existing sheet, not a new one.
            Assert.Equal(id, (string)Scan(token, "{\"ModuleType\":\"getInventorySheet\",\"StoID\":\"2\",\"RangeID\":\"0\",\"RangeData\":[]}")["SheetID"]);
            // For this search, SheetType carries a date range, start and end joined by a comma.
            var search = Scan(token, "{\"ModuleType\":\"SearchBST_InventoryAdjustSheet\",\"SheetType\":\"" + Site.Today + "," + Site.Today + "\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            Assert.Equal((string)saved["SheetCode"], (string)search["Data"].Single(s => (string)s["SheetID"] == id)["SheetCode"]);

            // From here on RangeID carries the sheet ID. Two scans of 2 add up to 4, and GCodeID 2
            // has 8 locked, so the difference is 4 - 8 = -4.
            string scan = "{\"ModuleType\":\"scanData\",\"RangeID\":\"" + id + "\",\"BarCode\":\"6900000000012\",\"Num\":\"2\"}";
            Scan(token, scan);
            var line = Scan(token, scan)["Data"].Single();
            Assert.Equal("4|-4", line["NewQuantity"] + "|" + line["DiffQuantity"]);
            Assert.Equal("4|-4", Site.ErpDb($"select NewQuantity, DiffQuantity from BST_InventoryAdjustDetail where SheetID={id} and GCodeID=2"));

            var detail = Scan(token, "{\"ModuleType\":\"getInventoryDetail\",\"RangeID\":\"" + id + "\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}");
            // One scanned line, totalling 4.
            Assert.Equal("1|4", detail["Count"] + "|" + detail["TotalNum"]);
            string page = "\"RangeID\":\"" + id + "\",\"PageIndex\":\"1\",\"PageSize\":\"10\"}";
            var data = Scan(token, "{\"ModuleType\":\"getInventoryData\",\"SheetType\":\"1\"," + page);
            // Sheet totals: 31 locked, 4 counted, difference 4 - 31 = -27.
            Assert.Equal("31|4|-27", data["CKNUM"] + "|" + data["SPNUM"] + "|" + data["PYKNUM"]);
            // With SheetType 1 only the counted line comes back, at 4; with 2 all six lines do.
            Assert.Equal(new[] { 4 }, Scan(token, "{\"ModuleType\":\"getInventoryData1\",\"SheetType\":\"1\"," + page)["Data"].Select(d => (int)d["NewQuantity"]));
            Assert.Equal(6, Scan(token, "{\"ModuleType\":\"getInventoryData1\",\"SheetType\":\"2\"," + page)["Data"].Count());
            var lines = Scan(token, "{\"ModuleType\":\"getInventoryData2\",\"SheetType\":\"1\"," + page);
            Assert.Equal("6|-4", lines["Count"] + "|" + lines["Data"].Single(d => (int)d["GCodeID"] == 2)["DiffQuantity"]);

            // Posting is refused while scanned quantities are still unsubmitted.
            Assert.Equal("单据还有内容未提交，不可过账！", (string)Scan(token, "{\"ModuleType\":\"postInventory\",\"RangeID\":\"" + id + "\"}")["Msg"]);
            // An empty Num is rejected and leaves the scan context at status 0.
            Assert.Equal(0, (int)Scan(token, "{\"ModuleType\":\"submitInventory\",\"RangeID\":\"" + id + "\",\"GCodeData\":[{\"GCodeID\":\"2\",\"Num\":\"\"}]}")["Status"]);
            Assert.Equal("0", Site.ErpDb($"select StatusID from ScanContext where TZSheetID={id}"));
            // Submitting 9 replaces the scanned 4 rather than adding to it. NewQuantity becomes 9,
            // the difference is 9 - 8 = 1, and the context moves to status 1.
            Scan(token, "{\"ModuleType\":\"submitInventory\",\"RangeID\":\"" + id + "\",\"GCodeData\":[{\"GCodeID\":\"2\",\"Num\":\"9\"}]}");
            Assert.Equal("9|1", Site.ErpDb($"select NewQuantity, DiffQuantity from BST_InventoryAdjustDetail where SheetID={id} and GCodeID=2"));
            Assert.Equal("9|1|1", Site.ErpDb($"select Quantity, DiffQuantity, StatusID from ScanContext where TZSheetID={id}"));
            // Revoking returns the context to status 0; an empty submit afterwards is enough for
            // postInventory to accept the sheet.
            Scan(token, "{\"ModuleType\":\"RevokeInventory\",\"RangeID\":\"" + id + "\"}");
            Assert.Equal("0", Site.ErpDb($"select StatusID from ScanContext where TZSheetID={id}"));
            Scan(token, "{\"ModuleType\":\"submitInventory\",\"RangeID\":\"" + id + "\",\"GCodeData\":[]}");
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"postInventory\",\"RangeID\":\"" + id + "\"}")["Status"]);
            // Posting sets status 4 and records auditor 1.
            Assert.Equal("4|1", Site.ErpDb($"select StatusID, AuditorID from BST_InventoryAdjustSheet where SheetID={id}"));
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"CXSubmit\",\"RangeID\":\"" + id + "\"}")["Status"]);
            Assert.Equal("5", Site.ErpDb($"select StatusID from BST_InventoryAdjustSheet where SheetID={id}"));
            // Clearing returns the sheet to status 2 and deletes its detail lines and scan
            // contexts, but the sheet row itself stays.
            Assert.Equal(1, (int)Scan(token, "{\"ModuleType\":\"ClearSheet\",\"RangeID\":\"" + id + "\"}")["Status"]);
            Assert.Equal("2|0|0", Site.ErpDb($"select StatusID, (select count(*) from BST_InventoryAdjustDetail where SheetID={id}), (select count(*) from ScanContext where TZSheetID={id}) from BST_InventoryAdjustSheet where SheetID={id}"));
        }
    }
}
