/*
 * Checks the report actions against the seeded stock and sales data. GetReportData takes named
 * queries, each with a table or view, filters, orders, sums and a page, and answers each one under
 * its own key. GetReportData1 adds grouping and aggregate columns. GetReportData2 answers a named
 * report module with its parameters. getReportByProc runs a stored procedure with parameters
 * paired by position and limits the result to the logged-in company's location.
 */
using System.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class ReportTests
    {
        [Fact]
        public void GetReportDataFiltersSumsAndPages()
        {
            string token = Site.Login("13700000401");
            // StoID = 2 and BalQuantity > 2 match five rows whose balances total 29; a page of
            // size 2, sorted by GCodeID descending, holds GCodeID 5 and 4.
            var json = Site.Json("action=GetReportData", "{\"stock\":{\"tbl\":\"BP_JXC_New\",\"filters\":[{\"name\":\"StoID\",\"value\":\"2\"},{\"name\":\"BalQuantity\",\"op\":\"gt\",\"value\":\"2\"}]," +
                "\"orders\":[{\"name\":\"GCodeID\",\"type\":\"desc\"}],\"SumData\":[{\"name\":\"BalQuantity\"},{\"name\":\"\"}],\"page\":{\"index\":1,\"size\":2}}}", token);
            var stock = json["stock"];
            Assert.Equal("5", (string)stock["TotalCount"]);
            Assert.Equal("29", (string)stock["SumData"]["BalQuantitySum"]);
            // The SumData entry with an empty name comes back as DataSum and equals the match
            // count, 5.
            Assert.Equal("5", (string)stock["SumData"]["DataSum"]);
            Assert.Equal(new[] { "5", "4" }, stock["tbl"].Select(r => (string)r["GCodeID"]));
        }

        [Fact]
        public void GetReportDataReadsAReportView()
        {
            string token = Site.Login("13700000405");
            // Reads a view by bar code; its one row joins store, goods, colour and size names with
            // quantity 7 and balance amount 280.
            var json = Site.Json("action=GetReportData", "{\"stock\":{\"tbl\":\"View_AppStockDetail\",\"filters\":[{\"name\":\"BarCode\",\"value\":\"6900000000022\"}],\"orders\":[{\"name\":\"GCodeID\"}],\"page\":{\"index\":1,\"size\":10}}}", token);
            var row = json["stock"]["tbl"].Single();
            Assert.Equal("一号店仓|G001|黑色|M码|7|280", $"{row["StoName"]}|{row["GoodsGroupCode"]}|{row["ColorName"]}|{row["SizeName"]}|{row["Quantity"]}|{row["BalAmount"]}");

            // The warehouse name holds a double quote and a backslash, and it must come back
            // unchanged through the JSON reply. The filter names only ID, so the row is returned
            // even though IsDeleted is 1. It is deleted again before the assertion.
            Site.ErpDb("delete from FOD_Warehouse where ID=9101; insert into FOD_Warehouse(ID, Code, Name, StoID, IsDeleted) values (9101, 'W91', '5\" 货架\\A', 2, 1)");
            var shelf = Site.Json("action=GetReportData", "{\"shelf\":{\"tbl\":\"FOD_Warehouse\",\"filters\":[{\"name\":\"ID\",\"value\":\"9101\"}]}}", token)["shelf"]["tbl"].Single();
            Site.ErpDb("delete from FOD_Warehouse where ID=9101");
            Assert.Equal("5\" 货架\\A", (string)shelf["Name"]);
        }

        [Fact]
        public void GetReportData1GroupsWithAggregateColumns()
        {
            string token = Site.Login("13700000402");
            // Aggregate columns are named by joining the type to the column, sumBalQuantity and
            // countGCodeID; the single group has a balance of 31 over 6 distinct GCodeIDs.
            var json = Site.Json("action=GetReportData1", "{\"stock\":{\"tbl\":\"BP_JXC_New\",\"cols\":[{\"name\":\"StoID\"},{\"name\":\"BalQuantity\",\"type\":\"sum\"},{\"name\":\"GCodeID\",\"type\":\"count.distinct\"}]," +
                "\"groups\":[{\"name\":\"StoID\"}],\"orders\":[{\"name\":\"StoID\"}],\"page\":{\"index\":1,\"size\":10}}}", token);
            var row = json["stock"]["tbl"].Single();
            Assert.Equal("31", (string)row["sumBalQuantity"]);
            Assert.Equal("6", (string)row["countGCodeID"]);
        }

        [Fact]
        public void GetReportData2AnswersAReportModule()
        {
            string token = Site.Login("13700000403");
            // ReportParaData carries the report parameters; card 1 must show 42 points and two
            // sheets, P01-0002 ahead of P01-0001.
            var data = Site.Json("action=GetReportData2", "{\"ModuleType\":\"VIPDetailReport\",\"pageIndex\":\"1\",\"pageSize\":\"10\",\"ReportParaData\":{\"CardID\":\"1\"}}", token)["Data"];
            Assert.Equal("42", (string)data["TopQueryData"].Single()["point"]);
            Assert.Equal(new[] { "P01-0002", "P01-0001" }, data["QueryData"].Select(r => (string)r["SheetCode"]));
        }

        [Fact]
        public void GetReportByProcRunsTheProcedureForTheLoggedInCompany()
        {
            string token = Site.Login("13700000404");
            // Seeds three sales: two for location 2 worth 150 + 50 = 200 and a larger one of 900
            // for location 1. The single row counts 2 sheets and 200, so only the logged-in
            // company's location is summed.
            Site.ErpDb("delete from BRT_PosSheet where SheetID between 9001 and 9003; insert into BRT_PosSheet(SheetID, SheetDate, SheetLocID, PosID, Quantity, Amount) values " +
                "(9001, '2025-01-05', 2, 1, 2, 150), (9002, '2025-01-06', 2, 1, 1, 50), (9003, '2025-01-06', 1, 1, 9, 900)");
            var json = Site.Json("action=getReportByProc", "{\"ProcName\":\"P_App_PosSaleSum\",\"ParName\":[\"BeginDate\",\"EndDate\"],\"ParValue\":[\"2025-01-01\",\"2025-01-31\"]}", token);
            var row = json["QueryData"].Single();
            Assert.Equal("2", (string)row["SheetCount"]);
            Assert.Equal("200", (string)row["Amount"]);
        }
    }
}
