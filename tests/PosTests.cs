/*
 * Follows a till shift through the POS actions. LoginPos opens a shift recorded in BRT_PosWorkLog,
 * and TokenExistTeam reports that open shift. A second user is kept out of a shift that is still
 * open. SaveCashAcc settles the takings and ends the shift, and AuditCashAcc then posts the
 * settlement. Tests that pick a team first clear its work log, so a shift left open by an earlier
 * run cannot change the outcome.
 */
using Xunit;

namespace AppWebService.Tests
{
    public class PosTests
    {
        [Fact]
        public void LoginPosOpensAShiftThatTokenExistTeamAnswers()
        {
            string token = Site.Login("13700000601");
            // Before LoginPos the token has no open shift, so the reply is the not-logged-in
            // message.
            Assert.Equal("门店还未登录", (string)Site.Json("action=TokenExistTeam", null, token)["Msg"]);

            var login = Site.LoginPos(token);
            Assert.Equal(1, (int)login["Status"]);
            string workID = (string)login["PosData"][0]["PosWorkID"];
            // The work log row must name team 1 and user 1, with IsEnd 0 while the shift is open.
            Assert.Equal("1|1|0", Site.ErpDb($"select TeamID, UserID, IsEnd from BRT_PosWorkLog where PosWorkID={workID}"));

            var exist = Site.Json("action=TokenExistTeam", null, token);
            Assert.Equal("门店已登录", (string)exist["Msg"]);
            Assert.Equal(workID, (string)exist["PosData"][0]["PosWorkID"]);
            // Besides the shift, the reply carries the minimum discount, 50 in the seeded data.
            Assert.Equal("50", (string)exist["MinDiscount"]);
        }

        [Fact]
        public void LoginPosRefusesAShiftAnotherUserHolds()
        {
            Site.ErpDb("delete from BRT_PosWorkLog where TeamID=3");
            // The clerk opens team 3 first; another user's LoginPos on the same team is refused
            // while that shift has not ended.
            Assert.Equal(1, (int)Site.LoginPos(Site.Login("13700000602", "clerk"), "3")["Status"]);
            var refused = Site.LoginPos(Site.Login("13700000603"), "3");
            Assert.Equal(0, (int)refused["Status"]);
            Assert.Equal("当前班次已由收银员登录，且未下班，不能登录！", (string)refused["Msg"]);
        }

        [Fact]
        public void SaveCashAccBooksTheTakingsEndsTheShiftAndAuditCashAccPostsIt()
        {
            string token = Site.Login("13700000604");
            // Seeds one sale of 150 for till 1, team 2: 100 paid with payment 1 and 50 with
            // payment 2, giving the settlement known booked amounts.
            Site.ErpDb($"delete from BRT_PosWorkLog where TeamID=2; delete from BRT_PosSheet where SheetID=7001; delete from BRT_PosSheetPay where SheetID=7001; " +
                $"insert into BRT_PosSheet(SheetID, SheetDate, SheetLocID, StatusID, PosID, TeamID, Amount) values(7001, '{Site.Today}', 2, 1, 1, 2, 150); " +
                "insert into BRT_PosSheetPay(SheetID, DetailID, PaymentID, PayAmount, CurrencyAmount, PaymentType) values(7001, 1, 1, 100, 100, 0), (7001, 2, 2, 50, 50, 1)");
            Assert.Equal(1, (int)Site.LoginPos(token, "2")["Status"]);
            Site.Json("action=getSheetlist", "{\"ModuleType\":\"CashAccList\",\"TeamID\":2,\"BeginDate\":\"" + Site.Today + "\",\"EndDate\":\"" + Site.Today + "\",\"PosID\":\"1\",\"StatusID\":\"-1\"}", token);
            // The test does not insert the settlement sheet itself; its ID is read after the
            // CashAccList call.
            string id = Site.ErpDb($"select SheetID from BRT_CashAccSheet where TeamID=2 and SheetDate='{Site.Today}'");

            // Counted 100 and 40 against booked 100 and 50 give OKAmount 140, AccAmount 150 and
            // DiffAmount 140 - 150 = -10, all of it on payment 2.
            var saved = Site.Json("action=SaveCashAcc", "{\"SheetData\":{\"SheetID\":" + id + ",\"TeamID\":2,\"SheetDate\":\"" + Site.Today + "\",\"IsSaveAmount\":1}," +
                "\"DetailData\":[{\"PaymentID\":1,\"OKAmount\":100},{\"PaymentID\":2,\"OKAmount\":40}]}", token);
            Assert.Equal(1, (int)saved["Status"]);
            var sheet = saved["PosData"][0]["BRT_CashAccSheet"][0];
            Assert.Equal(new[] { 140m, 150m, -10m }, new[] { (decimal)sheet["OKAmount"], (decimal)sheet["AccAmount"], (decimal)sheet["DiffAmount"] });
            Assert.Equal("储值卡|40|50|-10", Site.ErpDb($"select PaymentName, OKAmount, AccAmount, DiffAmount from V_CashAccDetail where SheetID={id} and PaymentID=2"));
            // Saving with IsSaveAmount 1 ended the shift, so team 2 now refuses LoginPos with the
            // off-duty message.
            Assert.Equal("当前班次已下班，不能登录！", (string)Site.LoginPos(token, "2")["Msg"]);

            // IsAcc 1 posts the sheet, and the column is read back to confirm it.
            Assert.Equal(1, (int)Site.Json("action=AuditCashAcc", "{\"SheetData\":{\"SheetID\":" + id + ",\"IsAcc\":\"1\"}}", token)["Status"]);
            Assert.Equal("1", Site.ErpDb($"select IsAcc from BRT_CashAccSheet where SheetID={id}"));
        }
    }
}
