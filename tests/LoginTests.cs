/*
 * Covers the account flow end to end. A mobile number and password give a token. Choosing a
 * company unlocks the menu actions, and the menus themselves come from App_FuncUser rows seeded by
 * AddMenus. The tests also cover saving menu choices, changing passwords in both databases, and
 * keeping a token alive in Redis or ending it. Replies are checked against rows read back through
 * Site.AppUserDb and Site.ErpDb. A few tests seed data such as passwords and reset it themselves.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class LoginTests
    {
        [Fact]
        public void UserLoginAnswersTokenAndTheUsersCompanies()
        {
            Site.AddAppUser("13700000001");
            var json = Site.Json("action=UserLogin", "{\"Moblie\":\"13700000001\",\"password\":\"123\"}");
            Assert.Equal(1, (int)json["Status"]);
            Assert.False(string.IsNullOrEmpty((string)json["Data"]["Token"]));
            Assert.Equal("店长", (string)json["Data"]["UserName"]);
            // Companies come back in LocID order, 1 then 2, and the second carries store code S02.
            Assert.Equal(new[] { "1", "2" }, json["Data"]["Company"].Select(c => (string)c["LocID"]));
            Assert.Equal("S02", (string)json["Data"]["Company"][1]["StoCode"]);
        }

        [Fact]
        public void UserLoginRefusesUnknownNumberWrongPasswordAndLockedUser()
        {
            // This refusal runs before any user is added, so it does not depend on the users
            // created below.
            Assert.Equal(0, (int)Site.Json("action=UserLogin", "{\"Moblie\":\"13700000099\",\"password\":\"123\"}")["Status"]);
            Site.AddAppUser("13700000002");
            // The user added with "locked" is refused with a message that must contain 锁定, not
            // just a status of 0.
            Site.AddAppUser("13700000003", "locked");
            var wrong = Site.Json("action=UserLogin", "{\"Moblie\":\"13700000002\",\"password\":\"999\"}");
            Assert.Equal(0, (int)wrong["Status"]);
            var locked = Site.Json("action=UserLogin", "{\"Moblie\":\"13700000003\",\"password\":\"123\"}");
            Assert.Equal(0, (int)locked["Status"]);
            Assert.Contains("锁定", (string)locked["Msg"]);
        }

        [Fact]
        public void SetCompanyBuildsTheMenusAndUnlocksTheToken()
        {
            string token = Site.UserLogin("13700000004");
            // Right after this login the token cannot use GetMoreFunc yet; set_company below
            // unlocks it, as the last assertion shows.
            Assert.Equal("操作超时,请重新登录", (string)Site.Json("action=GetMoreFunc", null, token)["Msg"]);
            AddMenus("13700000004");

            // The reply still has Status 1 while carrying the notice that the maintenance fee has
            // expired.
            var json = Site.Json("action=set_company", Site.Company, token);
            Assert.Equal(1, (int)json["Status"]);
            Assert.Equal("您的软件维护费已经到期，请及时续费！", (string)json["Msg"]);
            // Of the rows AddMenus seeds, only function 21 (零售管理) has type '1', so the TypeID 1
            // group holds just that entry.
            var quick = json["AppFunc"]["Data"].First(m => (string)m["TypeID"] == "1")["Data"];
            Assert.Equal("零售管理", (string)quick.Single()["FuncName"]);
            var func = json["Func"].Single();
            Assert.Equal("100010", (string)func["FuncID"]);
            Assert.Equal(new[] { "100011", "100012" }, func["Children"].Select(c => (string)c["FuncID"]));
            var parameter = json["FOD_Parameter"].Single();
            Assert.Equal("AllowNegativeStock", (string)parameter["ParaName"]);
            // The same call that was refused before set_company now succeeds.
            Assert.Equal(1, (int)Site.Json("action=GetMoreFunc", null, token)["Status"]);
        }

        [Fact]
        public void GetMoreFuncAndGetSRListAnswerTheMenus()
        {
            // getSRList finds the ERP user by FOT_User.APPUserPhone: the demo admin's number.
            string token = Site.Login("13800000000");
            // The menus are added after login and still appear, so GetMoreFunc reads them at
            // request time.
            AddMenus("13800000000");
            var more = Site.Json("action=GetMoreFunc", null, token)["MoreFunc"];
            Assert.Equal("零售", (string)more["TopFuncList"].Single()["FuncName"]);
            // The entries of group '2_12' come back by ShowOrder, 零售单 (2) before 采购单 (3); 零售 (1)
            // is the only top function.
            Assert.Equal(new[] { "零售单", "采购单" }, more["FuncDetail"][0]["FuncInfo"].Select(f => (string)f["FuncName"]));

            var sheets = Site.Json("action=getSRList", "{\"ModuleType\":\"sheet\"}", token)["ResSheetList"]["Sheet"].Single();
            Assert.Equal(1, (int)sheets["FuncID"]);
            Assert.Equal("100011", (string)sheets["Data"][0]["TypeCode"]);
            // Function 100011 comes through, but the second entry's TypeCode is expected blank,
            // matching the AddMenus note that the user lacks 100030.
            Assert.Equal("", (string)sheets["Data"][1]["TypeCode"]);
        }

        [Fact]
        public void SavePowerSetsTheCommonAndQuickEntryMenus()
        {
            string token = Site.Login("13700000009");
            AddMenus("13700000009");
            // A fifth row, function 68, with empty code fields, shows what SavePower does to a row
            // outside the posted list.
            Site.AppUserDb("insert into App_FuncUser select id,68,'','快捷单据',0,'1',9,0,0,1,'','' from AppUser where Moblie='13700000009'");
            var saved = Site.Json("action=SavePower", "[{\"FuncID\":12,\"Common\":true,\"Quick_Entry\":true,\"SheetOrReport\":\"D\"}]", token);
            Assert.Equal(1, (int)saved["Status"]);
            // Each row reads FuncID:CommonQuick_Entry:ShowOrder:FuncCode:TypeCode. After posting
            // only function 12, that row becomes 11 with ShowOrder 1 (seeded as 3). Every other
            // row reads 00 and keeps its ShowOrder. Row 68 ends up with function 12's codes, buy
            // and 100030.
            string rows = Site.AppUserDb("select group_concat(FuncID || ':' || Common || Quick_Entry || ':' || ShowOrder || ':' || FuncCode || ':' || TypeCode, ' ') from " +
                "(select f.* from App_FuncUser f join AppUser u on u.id=f.UserID where u.Moblie='13700000009' order by FuncID)");
            Assert.Equal("1:00:1:sale: 11:00:2:pos:100011 12:11:1:buy:100030 21:00:4:q1:100010 68:00:9:buy:100030", rows);
        }

        [Fact]
        public void AppUserEditChangesBothPasswordsForTheRightOldOne()
        {
            // Sets a known ERP password so the old-password check has a fixed value; the last line
            // restores it.
            Site.ErpDb("update FOT_User set Password='123' where UserID=3");
            string token = Site.Login("13700000006", "clerk");
            Assert.Equal("原密码错误！", (string)Site.Json("action=AppUser_Edit", "{\"oldPassword\":\"bad\",\"password\":\"456\"}", token)["Msg"]);
            // A wrong old password changes neither store; the ERP value stays 123.
            Assert.Equal("123", Site.ErpDb("select Password from FOT_User where UserID=3"));

            Assert.Equal(1, (int)Site.Json("action=AppUser_Edit", "{\"oldPassword\":\"123\",\"password\":\"456\"}", token)["Status"]);
            // AppUser must not hold the new password as plain text, while FOT_User holds it as
            // typed.
            Assert.NotEqual("456", Site.AppUserDb("select UserPwd from AppUser where Moblie='13700000006'"));
            Assert.Equal("456", Site.ErpDb("select Password from FOT_User where UserID=3"));
            // A login with the new password proves the AppUser side changed too.
            Assert.Equal(1, (int)Site.Json("action=UserLogin", "{\"Moblie\":\"13700000006\",\"password\":\"456\"}")["Status"]);
            Site.ErpDb("update FOT_User set Password='123' where UserID=3");
        }

        [Fact]
        public void IsAliveRenewsTheKeyOnlyWhenRedisHoldsTheToken()
        {
            string token = Site.Login("13700000007");
            // isAlive answers 0 before the key exists in Redis.
            Assert.Equal(0, (int)Site.Json("action=isAlive", null, token)["Status"]);
            // Stores the token with a 30-second expiry. After isAlive the TTL must exceed 500, so
            // the call reset the expiry while keeping the stored server_ip.
            Site.Run("redis-cli", "set", token, "{\"server_ip\":\"127.0.0.1:8085\"}", "EX", "30");
            Assert.Equal(1, (int)Site.Json("action=isAlive", null, token)["Status"]);
            Assert.True(int.Parse(Site.Run("redis-cli", "ttl", token)) > 500);
            Assert.Contains("127.0.0.1:8085", Site.Run("redis-cli", "get", token));
        }

        [Fact]
        public void LoginOutEndsTheToken()
        {
            string token = Site.Login("13700000008");
            Assert.Equal(1, (int)Site.Json("action=Login_out", null, token)["Status"]);
            // After logout, isAlive gives the same timeout message as a token that never chose a
            // company.
            Assert.Equal("操作超时,请重新登录", (string)Site.Json("action=isAlive", null, token)["Msg"]);
        }

        /// <summary>App_FuncUser rows for the number's AppUser: a quick menu for ERP function 100010,
        /// a group 1 with two entries, the second for a function the user lacks (100030).</summary>
        private static void AddMenus(string mobile)
        {
            // Each insert looks up the AppUser id by mobile number, so the user must already
            // exist. The seventh value is the ShowOrder read back by the SavePower test. Rows 1,
            // 11 and 12 share type '2_12', while 21 has '1'.
            Site.AppUserDb($@"insert into App_FuncUser select id,1,'sale','零售',0,'2_12',1,0,1,1,'a.png','' from AppUser where Moblie='{mobile}';
                insert into App_FuncUser select id,11,'pos','零售单',1,'2_12',2,1,1,1,'b.png','100011' from AppUser where Moblie='{mobile}';
                insert into App_FuncUser select id,12,'buy','采购单',1,'2_12',3,0,0,1,'c.png','100030' from AppUser where Moblie='{mobile}';
                insert into App_FuncUser select id,21,'q1','零售管理',0,'1',4,1,0,1,'d.png','100010' from AppUser where Moblie='{mobile}'");
        }
    }
}
