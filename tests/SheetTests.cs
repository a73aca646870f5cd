/*
 * Drives the handler's SaveSheet, getSheetlist, getSheetDetail and AuditSheet actions over HTTP.
 * Each test checks both the JSON answers and the rows they leave in the ERP database, which
 * Site.ErpDb reads back through sqlite3; that client joins columns with | and prints NULL as an
 * empty field. Each test logs in with its own mobile number, because Login replaces the AppUser
 * row for that number. The POS tests also call LoginPos before saving, which opens the till whose
 * code P01 starts the sheet code. Each sheet id returned by SaveSheet is then used to query the
 * list, the detail and the database rows.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class SheetTests
    {
        /// <summary>
        /// Builds a PosSheetSave body holding one sheet, one detail line and one payment, all for
        /// one item priced 99 and sold for 90; only the id, business type, goods, payment and card
        /// vary. A sheetID of 0 makes the save create a sheet, an existing id makes it edit that
        /// sheet, and busiType 2 makes the save store a return.
        /// </summary>
        private static string PosSheet(string sheetID, string busiType, string gcodeID, string paymentID, string paymentType, string card)
        {
            // Site.Today is fixed once for the run, so every sheet date falls inside the one-day
            // range the list calls ask for.
            return "{\"ModuleType\":\"PosSheetSave\",\"SheetData\":{\"SheetID\":\"" + sheetID + "\",\"SheetDate\":\"" + Site.Today + "\",\"PosID\":\"1\",\"TeamID\":\"1\",\"StoID\":\"2\",\"CardID\":\"1\"," +
                "\"Quantity\":\"1\",\"Amount\":\"90\",\"DiscAmount\":\"9\",\"PayAmount\":\"90\",\"CurrencyAmount\":\"90\"}," +
                "\"DetailData\":[{\"GCodeID\":\"" + gcodeID + "\",\"BusiTypeId\":\"" + busiType + "\",\"Price\":\"99\",\"Quantity\":\"1\",\"Amount\":\"90\",\"DiscountAmount\":\"9\",\"GuideUserID\":\"1\"}]," +
                "\"PaymentData\":[{\"PaymentID\":\"" + paymentID + "\",\"PayAmount\":\"90\",\"CurrencyAmount\":\"90\",\"PaymentType\":\"" + paymentType + "\",\"VCSerialNum\":\"" + card + "\"}]}";
        }

        [Fact]
        public void SaveSheetStoresANewPosSheetAndEditsIt()
        {
            string token = Site.Login("13700000201");
            Site.LoginPos(token);
            var saved = Site.Json("action=SaveSheet", PosSheet("0", "1", "1", "1", "0", ""), token);
            Assert.Equal(1, (int)saved["Status"]);
            string id = (string)saved["SheetID"];
            Assert.Equal("1|90|1", Site.ErpDb($"select Quantity, Amount, MakerID from BRT_PosSheet where SheetID={id}"));
            Assert.StartsWith("P01-", Site.ErpDb($"select SheetCode from BRT_PosSheet where SheetID={id}"));
            // Discount is the sold amount as a percentage of the price, kept to four places: 90 /
            // 99 * 100 = 90.90909... is stored as 90.9091. DiscountPrice is Amount / Quantity = 90
            // / 1.
            Assert.Equal("1|90.9091|90", Site.ErpDb($"select GCodeID, Discount, DiscountPrice from BRT_PosSheetDetail where SheetID={id}"));

            // Saving again with the returned id and goods 6 edits the sheet; the query below
            // prints a single line, so the old detail line was replaced, not kept beside the new
            // one.
            Assert.Equal(1, (int)Site.Json("action=SaveSheet", PosSheet(id, "1", "6", "1", "0", ""), token)["Status"]);
            Assert.Equal("6", Site.ErpDb($"select GCodeID from BRT_PosSheetDetail where SheetID={id}"));
        }

        [Fact]
        public void SaveSheetTurnsAReturnNegative()
        {
            string token = Site.Login("13700000202");
            Site.LoginPos(token);
            // Business type 2 is a return: the body sends positive figures and the save stores
            // them negated in the header, the detail line and the payment, so 1 and 90 come back
            // as -1 and -90.
            string id = (string)Site.Json("action=SaveSheet", PosSheet("0", "2", "3", "1", "0", ""), token)["SheetID"];
            Assert.Equal("-1|-90|-90", Site.ErpDb($"select Quantity, Amount, PayAmount from BRT_PosSheet where SheetID={id}"));
            Assert.Equal("-1|-90", Site.ErpDb($"select Quantity, Amount from BRT_PosSheetDetail where SheetID={id}"));
            Assert.Equal("-90", Site.ErpDb($"select PayAmount from BRT_PosSheetPay where SheetID={id}"));
        }

        [Fact]
        public void GetSheetlistAndGetSheetDetailAnswerTheSavedSheet()
        {
            string token = Site.Login("13700000203");
            Site.LoginPos(token);
            // Payment 2 with type 1 and card SN0001 pays by stored-value card; goods 5 is the item
            // the detail checks below expect to be black, size M.
            string id = (string)Site.Json("action=SaveSheet", PosSheet("0", "1", "5", "2", "1", "SN0001"), token)["SheetID"];

            var list = Site.Json("action=getSheetlist", "{\"ModuleType\":\"PosSheetList\",\"BeginDate\":\"" + Site.Today + "\",\"EndDate\":\"" + Site.Today + "\",\"GoodsGroupID\":\"0\",\"PosID\":\"0\",\"GuideUserID\":\"0\",\"MakerID\":\"0\",\"StatusID\":\"-1\",\"pageSize\":\"100\"}", token);
            // Sheets saved by other tests today fall in the same date range, so this test's row is
            // picked out by id with Single rather than by position.
            var row = list["Data"].Single(r => (string)r["SheetID"] == id);
            Assert.Equal("零售", (string)row["SaleType"]);
            Assert.Equal("活动", (string)row["StatusName"]);

            // The detail nests lines by color and then by size, so one line for one goods code
            // yields exactly one ColorData entry holding one SizeData entry.
            var detail = Site.Json("action=getSheetDetail", "{\"ModuleType\":\"PosSheetDetail\",\"SheetID\":\"" + id + "\"}", token)["Data"];
            var color = detail["Detail"].Single()["ColorData"].Single();
            Assert.Equal("黑色", (string)color["ColorName"]);
            Assert.Equal("M", (string)color["SizeData"].Single()["SizeCode"]);
            Assert.Equal("会员甲", (string)detail["BRT_PosSheet"][0]["VIPName"]);
            Assert.Equal("储值卡", (string)detail["BRT_PosSheetPay"].Single()["PaymentName"]);

            // Adds two fund-change rows dated far in the future: card 1 with balance 123, and card
            // 99 with 7 on a later day. The detail then reports 123, so the balance is taken for
            // the sheet's own card rather than from the newest row overall.
            Site.ErpDb("insert into VC_ValueCardFundChange(AccDate, SheetTypeID, VCID, Balance) values ('2099-01-01', 50010, 1, 123), ('2099-01-02', 50010, 99, 7)");
            detail = Site.Json("action=getSheetDetail", "{\"ModuleType\":\"PosSheetDetail\",\"SheetID\":\"" + id + "\"}", token)["Data"];
            // The rows are deleted before the assertion, so a failing check does not leave them
            // behind to change later runs.
            Site.ErpDb("delete from VC_ValueCardFundChange where AccDate like '2099%'");
            Assert.Equal("123", (string)detail["BRT_PosSheet"][0]["Balance"]);
        }

        [Fact]
        public void AuditSheetPostsAValueCardPayment()
        {
            string token = Site.Login("13700000204");
            Site.LoginPos(token);
            string id = (string)Site.Json("action=SaveSheet", PosSheet("0", "1", "2", "2", "1", "SN0001"), token)["SheetID"];
            // The balance is read before auditing, so the drop can be checked as a difference
            // whatever earlier tests left on card SN0001.
            decimal before = decimal.Parse(Site.ErpDb("select Balance from VC_ValueCard where SerialNum='SN0001'"));

            Assert.Equal(1, (int)Site.Json("action=AuditSheet", "{\"ModuleType\":\"PosSheetSave\",\"SheetID\":\"" + id + "\",\"StatusID\":4}", token)["Status"]);
            // A second audit of the same sheet also answers Status 1, but the balance below still
            // falls by 90 only once.
            Assert.Equal(1, (int)Site.Json("action=AuditSheet", "{\"ModuleType\":\"PosSheetSave\",\"SheetID\":\"" + id + "\",\"StatusID\":4}", token)["Status"]);
            Assert.Equal("4|1", Site.ErpDb($"select StatusID, AuditorID from BRT_PosSheet where SheetID={id}"));
            Assert.Equal(before - 90, decimal.Parse(Site.ErpDb("select Balance from VC_ValueCard where SerialNum='SN0001'")));
            // One printed line means one posting; a second posting by the repeated audit would
            // print a second line and fail the match.
            Assert.Equal("零售刷卡|-90", Site.ErpDb($"select EventName, AddBalance from VC_ValueCardFundChange where SheetID='{id}'"));
        }

        [Fact]
        public void SaleSendSizeSheetIsSavedListedAndDetailedBySize()
        {
            string token = Site.Login("13700000205");
            // Sizes travel as columns F1, F2, ... of size group 1: this line sends 2 of F1 and 1
            // of F2 at price 99 and discount 80. No till is opened, because the size sheets need
            // only Login.
            string body = "{\"ModuleType\":\"SaleSendSizeSave\",\"SheetData\":{\"SheetDate\":\"" + Site.Today + "\",\"RelID\":\"1\",\"StoID\":\"2\",\"Quantity\":\"3\",\"Amount\":\"240\"}," +
                "\"DetailData\":[{\"GoodsGroupID\":\"1\",\"ColorID\":\"1\",\"SizeGroupID\":\"1\",\"F1\":\"2\",\"F2\":\"1\",\"Price\":\"99\",\"Discount\":\"80\",\"Quantity\":\"3\"}]," +
                "\"PaymentData\":[{\"PaymentID\":\"1\",\"PayAmount\":\"100\"}]}";
            string id = (string)Site.Json("action=SaveSheet", body, token)["SheetID"];
            // F3 was never sent, so it is stored as NULL and prints as the empty last field.
            Assert.Equal("2|1|", Site.ErpDb($"select F1, F2, F3 from BDT_SaleSendSizeDetail where SheetID={id}"));

            var list = Site.Json("action=getSheetlist", "{\"ModuleType\":\"SaleSendSizeList\",\"BeginDate\":\"" + Site.Today + "\",\"EndDate\":\"" + Site.Today + "\",\"RelID\":\"1\",\"StatusID\":\"-1\",\"GoodsGroupID\":\"0\",\"StoID\":\"0\",\"pageSize\":\"100\"}", token);
            Assert.Equal("华东经销商", (string)list["Data"].Single(r => (string)r["SheetID"] == id)["RelName"]);

            var detail = Site.Json("action=getSheetDetail", "{\"ModuleType\":\"SaleSendSizeDetail\",\"SheetID\":\"" + id + "\"}", token)["Data"];
            var line = detail["Detail"].Single();
            // The detail reports the discounted price: 99 * 80 / 100 = 79.2.
            Assert.Equal("79.2", (string)line["Price"]);
            // Each filled size column becomes one SizeData entry with its quantity and a
            // BalQuantity taken from the stock data; F3 carried nothing and gets no entry.
            Assert.Equal(new[] { "S:2:5", "M:1:8" }, line["SizeData"].Select(z => z["SizeCode"] + ":" + z["Quantity"] + ":" + z["BalQuantity"]));
            Assert.Equal("现金", (string)detail["BDT_SaleSendSizeSheet_Pay"].Single()["PaymentName"]);
        }

        [Fact]
        public void BuyReceiveSizeSheetIsSavedListedAndDetailed()
        {
            string token = Site.Login("13700000207");
            string body = "{\"ModuleType\":\"BuyReceiveSizeSave\",\"SheetData\":{\"SheetDate\":\"" + Site.Today + "\",\"RelID\":\"2\",\"StoID\":\"2\",\"RelAccTypeID\":\"1\",\"Quantity\":\"3\",\"Amount\":\"120\"}," +
                "\"DetailData\":[{\"GoodsGroupID\":\"1\",\"ColorID\":\"2\",\"SizeGroupID\":\"1\",\"F2\":\"1\",\"F3\":\"2\",\"BuyPrice\":\"40\",\"BuyDiscount\":\"100\",\"Quantity\":\"3\"}]}";
            string id = (string)Site.Json("action=SaveSheet", body, token)["SheetID"];
            // Here F1 is the unsent size, so the printed row starts with an empty field.
            Assert.Equal("|1|2|40", Site.ErpDb($"select F1, F2, F3, BuyPrice from BBT_BuyReceiveSizeDetail where SheetID={id}"));

            // BuyReceivesizeList and BuyReceivesizeDetail are spelled with a lower-case s, unlike
            // the save's module type, and the handler still answers them.
            var list = Site.Json("action=getSheetlist", "{\"ModuleType\":\"BuyReceivesizeList\",\"BeginDate\":\"" + Site.Today + "\",\"EndDate\":\"" + Site.Today + "\",\"RelID\":\"2\",\"StatusID\":\"-1\",\"GoodsGroupID\":\"0\",\"StoID\":\"0\",\"pageSize\":\"100\"}", token);
            Assert.Equal("面料供应商", (string)list["Data"].Single(r => (string)r["SheetID"] == id)["RelName"]);

            var detail = Site.Json("action=getSheetDetail", "{\"ModuleType\":\"BuyReceivesizeDetail\",\"SheetID\":\"" + id + "\"}", token)["Data"];
            Assert.Equal("货款", (string)detail["BBT_BuyReceiveSizeSheet"][0]["RelAccTypeName"]);
            // Only the filled columns F2 and F3 appear, as sizes M and L.
            Assert.Equal(new[] { "M:1", "L:2" }, detail["Detail"].Single()["SizeData"].Select(z => z["SizeCode"] + ":" + z["Quantity"]));
        }

        [Fact]
        public void CashAccListWithATeamMakesTheDaysCashSheetFirst()
        {
            string token = Site.Login("13700000206");
            // Team 2's cash sheets are removed first, detail rows before sheets, so the list call
            // below starts with none and must make today's sheet itself.
            Site.ErpDb($"delete from BRT_CashAccDetail where SheetID in (select SheetID from BRT_CashAccSheet where TeamID=2); delete from BRT_CashAccSheet where TeamID=2");
            var list = Site.Json("action=getSheetlist", "{\"ModuleType\":\"CashAccList\",\"TeamID\":2,\"BeginDate\":\"" + Site.Today + "\",\"EndDate\":\"" + Site.Today + "\",\"PosID\":\"1\",\"StatusID\":\"-1\"}", token);
            // The id is read from the database after the list call, which shows the call created
            // the sheet rather than only reporting one.
            string id = Site.ErpDb($"select SheetID from BRT_CashAccSheet where TeamID=2 and SheetDate='{Site.Today}'");
            Assert.Equal(id, (string)list["Data"].Single()["SheetID"]);
            Assert.Equal("晚班", (string)list["Data"].Single()["TeamName"]);
            Assert.Equal("未确认", (string)list["Data"].Single()["Status"]);
            // The new sheet gets one detail row for each of payments 1 and 2.
            Assert.Equal("1,2", Site.ErpDb($"select group_concat(PaymentID) from BRT_CashAccDetail where SheetID={id}"));
            // A range far in the past with no TeamID returns no rows.
            var past = Site.Json("action=getSheetlist", "{\"ModuleType\":\"CashAccDetail\",\"BeginDate\":\"2000-01-01\",\"EndDate\":\"2000-01-02\",\"PosID\":\"1\",\"StatusID\":\"-1\"}", token);
            Assert.Empty(past["Data"]);
        }
    }
}
