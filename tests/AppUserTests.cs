/*
 * Tests the app-user and notice actions by calling each action with query parameters through
 * Site.Text or Site.Json, then checking the answer code and reading the AppUser or VersionNotice
 * rows back. Each test seeds or clears its own rows first, under its own mobile number or version
 * IDs, so the tests don't touch each other's data.
 */
using Xunit;

namespace AppWebService.Tests
{
    public class AppUserTests
    {
        [Fact]
        public void AppUserAddStoresANewNumberAndTellsServersApart()
        {
            // Clearing the number first means the select at 393 sees only the row this add makes,
            // even after an earlier run.
            Site.AppUserDb("delete from AppUser where Moblie='13900000001'");
            Assert.Equal("1", Site.Text("action=AppUser_Add&Moblie=13900000001&UserCode=u1&UserPwd=p1&ServerIP=10.0.0.1:8085&DatabaseName=ERP"));
            // The expected text is the four selected columns in select order, separated by '|'.
            Assert.Equal("13900000001|u1|10.0.0.1:8085|ERP", Site.AppUserDb("select Moblie,UserCode,ServerIP,DatabaseName from AppUser where Moblie='13900000001'"));
            // Only checks that the stored password is not the plain p1; how it is stored is left
            // open.
            Assert.NotEqual("p1", Site.AppUserDb("select UserPwd from AppUser where Moblie='13900000001'"));
            // Adding the same number with the same server answers 1 again, while a different
            // ServerIP answers 2.
            Assert.Equal("1", Site.Text("action=AppUser_Add&Moblie=13900000001&UserCode=u1&UserPwd=p1&ServerIP=10.0.0.1:8085&DatabaseName=ERP"));
            Assert.Equal("2", Site.Text("action=AppUser_Add&Moblie=13900000001&UserCode=u1&UserPwd=p1&ServerIP=10.0.0.2:8085&DatabaseName=ERP"));
            // Neither repeat add made a second row for the number.
            Assert.Equal("1", Site.AppUserDb("select count(*) from AppUser where Moblie='13900000001'"));
        }

        [Fact]
        public void AppUserPwdEditChangesThePassword()
        {
            Site.AddAppUser("13900000002", "admin", "old");
            Assert.Equal("1", Site.Text("action=AppUser_PwdEdit&Moblie=13900000002&UserPwd=123"));
            Assert.NotEqual("123", Site.AppUserDb("select UserPwd from AppUser where Moblie='13900000002'"));
            // Logging in with the new password gives Status 1, so the stored value still matches
            // 123 though it is not the plain text.
            Assert.Equal(1, (int)Site.Json("action=UserLogin", "{\"Moblie\":\"13900000002\",\"password\":\"123\"}")["Status"]);
        }

        [Fact]
        public void AppUserDelRemovesOnlyForItsServer()
        {
            Site.AddAppUser("13900000003", "u3", "p", "s1");
            // The row belongs to server s1, so deleting it for s2 answers 2 and leaves it in
            // place, as the count at 414 shows.
            Assert.Equal("2", Site.Text("action=AppUser_Del&Moblie=13900000003&ServerIP=s2"));
            Assert.Equal("1", Site.AppUserDb("select count(*) from AppUser where Moblie='13900000003'"));
            // With the matching server the delete answers 1 and removes the row.
            Assert.Equal("1", Site.Text("action=AppUser_Del&Moblie=13900000003&ServerIP=s1"));
            Assert.Equal("0", Site.AppUserDb("select count(*) from AppUser where Moblie='13900000003'"));
            // Once no row is left for the number, the delete answers 0.
            Assert.Equal("0", Site.Text("action=AppUser_Del&Moblie=13900000003&ServerIP=s1"));
        }

        [Fact]
        public void GetNoticeListsTheVersionsNoticesInUse()
        {
            // Seeds version 901 with one notice in use and one with isUsing 0, plus one in-use
            // notice for version 902; deleting first lets the seed run again.
            Site.AppUserDb("delete from VersionNotice where versionID in (901,902); insert into VersionNotice(versionID,notice,isUsing) values(901,'in use',1),(901,'retired',0),(902,'other version',1)");
            var json = Site.Json("action=getNotice&Version=901");
            Assert.Equal("1", (string)json["Status"]);
            var list = (Newtonsoft.Json.Linq.JArray)json["List"];
            // Only 901's in-use notice should come back: the retired one and version 902's are
            // left out.
            Assert.Single(list);
            Assert.Equal("in use", (string)list[0]["notice"]);
        }
    }
}
