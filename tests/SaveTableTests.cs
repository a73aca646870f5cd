/*
 * Covers SaveTable, which chooses by ModuleType to add, edit or delete a master-data record from a
 * TableData object, and checks each change in the ERP tables. A record sent without its key field
 * is added, and the reply's data row gives the new key. As the brand test shows, sending the key
 * back edits that row instead. The delete modules shown set IsDeleted and keep the row, and a
 * record still in use is refused.
 */
using System.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class SaveTableTests
    {
        [Fact]
        public void SaveTableAddsARecordAndEditsIt()
        {
            string token = Site.Login("13700000301");
            // No ID means an add; the new ID comes from data[0] of the reply, and the row starts
            // with IsDeleted 0.
            var added = Site.Json("action=SaveTable", "{\"ModuleType\":\"BrandSave\",\"TableData\":{\"Name\":\"运动系列\"}}", token);
            Assert.Equal(1, (int)added["Status"]);
            string id = (string)added["data"][0]["ID"];
            Assert.Equal("运动系列|0", Site.ErpDb($"select Name, IsDeleted from FGD_Brand where ID={id}"));

            // Sending the ID back edits the same row, and the reply echoes the saved Name.
            var edited = Site.Json("action=SaveTable", "{\"ModuleType\":\"BrandSave\",\"TableData\":{\"ID\":\"" + id + "\",\"Name\":\"户外系列\"}}", token);
            Assert.Equal("户外系列", (string)edited["data"][0]["Name"]);
            Assert.Equal("户外系列", Site.ErpDb($"select Name from FGD_Brand where ID={id}"));
        }

        [Fact]
        public void SupplierIsSavedWithAddressAndContactAndShown()
        {
            string token = Site.Login("13700000304");
            // One save carries the supplier, address and contact fields together.
            // RelatedUnitDetail joins them again, and UnitSubTypeID 1 comes back as its name.
            var saved = Site.Json("action=SaveTable", "{\"ModuleType\":\"RelatedUnitSave\",\"TableData\":{\"RelName\":\"辅料供应商\",\"UnitSubTypeID\":\"1\",\"AddressName\":\"苏州市工业园\",\"ContactName\":\"赵经理\",\"PhoneNumber\":\"13600000001\"}}", token);
            Assert.Equal(1, (int)saved["Status"]);
            string id = (string)saved["data"][0]["RelID"];

            var shown = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"RelatedUnitDetail\",\"key\":\"" + id + "\"}", token)["Data"].Single();
            Assert.Equal("辅料供应商|苏州市工业园|赵经理|13600000001|服装供应商", $"{shown["RelName"]}|{shown["AddressName"]}|{shown["ContactName"]}|{shown["phoneNumber"]}|{shown["UnitSubTypeName"]}");
        }

        [Fact]
        public void SaveTableRefusesAnExistingCode()
        {
            string token = Site.Login("13700000302");
            // The duplicate-code check covers adds and edits alike. Store 2 keeping its name but
            // taking S01 is refused too, and its code stays S02.
            Assert.Equal("仓库编号已存在", (string)Site.Json("action=SaveTable", "{\"ModuleType\":\"StoSave\",\"TableData\":{\"StoCode\":\"S01\",\"StoName\":\"重复\"}}", token)["Msg"]);
            Assert.Equal("仓库编号已存在", (string)Site.Json("action=SaveTable", "{\"ModuleType\":\"StoSave\",\"TableData\":{\"StoID\":\"2\",\"StoCode\":\"S01\",\"StoName\":\"一号店仓\"}}", token)["Msg"]);
            // PosSave has its own check and its own message.
            Assert.Equal("门店编号已存在", (string)Site.Json("action=SaveTable", "{\"ModuleType\":\"PosSave\",\"TableData\":{\"PosCode\":\"P01\",\"PosName\":\"重复\"}}", token)["Msg"]);
            Assert.Equal("S02", Site.ErpDb("select StoCode from FOT_Storage where StoID=2"));
        }

        [Fact]
        public void SaveTableDeletesOnlyARecordNotInUse()
        {
            string token = Site.Login("13700000303");
            // Brand 1 is in use, so its delete is refused and IsDeleted stays 0; brand 2 is not,
            // and its delete sets IsDeleted to 1.
            Assert.Equal("数据已经被使用,不能删除", (string)Site.Json("action=SaveTable", "{\"ModuleType\":\"BrandDel\",\"TableData\":{\"ID\":\"1\"}}", token)["Msg"]);
            Assert.Equal("0", Site.ErpDb("select IsDeleted from FGD_Brand where ID=1"));
            Assert.Equal("删除成功", (string)Site.Json("action=SaveTable", "{\"ModuleType\":\"BrandDel\",\"TableData\":{\"ID\":\"2\"}}", token)["Msg"]);
            Assert.Equal("1", Site.ErpDb("select IsDeleted from FGD_Brand where ID=2"));
        }

        [Fact]
        public void PosTeamSaveAndDelKeepToTheTeamAndPosPaymentDelToThePayment()
        {
            string token = Site.Login("13700000505");
            // The new team's key comes back as data[0].TeamID.
            var saved = Site.Json("action=SaveTable", "{\"ModuleType\":\"PosTeamSave\",\"TableData\":{\"PosID\":\"1\",\"TeamCode\":\"09\",\"TeamName\":\"夜班\"}}", token);
            string team = (string)saved["data"][0]["TeamID"];
            Assert.Equal("09|夜班|1|0", Site.ErpDb($"select TeamCode, TeamName, PosID, IsDeleted from FOT_PosTeam where TeamID={team}"));
            Assert.Equal(1, (int)Site.Json("action=SaveTable", "{\"ModuleType\":\"PosTeamDel\",\"TableData\":{\"PosID\":\"1\",\"TeamID\":\"" + team + "\"}}", token)["Status"]);
            // A payment 7 on till 1 gives the payment delete its own target.
            Site.ErpDb("delete from FOT_PosPayment where PaymentID=7; insert into FOT_PosPayment values (7, 1, '支付宝', 0, 0, 1, 0)");
            Assert.Equal(1, (int)Site.Json("action=SaveTable", "{\"ModuleType\":\"PosPaymentDel\",\"TableData\":{\"PosID\":\"1\",\"PaymentID\":\"7\"}}", token)["Status"]);
            // One query reads both flags plus till 1's name and flag. The expected 1|1|一号店收银台|0
            // shows each delete landed on its own row and left the till untouched. Payment 7 is
            // removed before asserting.
            string deleted = Site.ErpDb($"select (select IsDeleted from FOT_PosTeam where TeamID={team}), (select IsDeleted from FOT_PosPayment where PaymentID=7), PosName, IsDeleted from FOT_Pos where PosID=1");
            Site.ErpDb("delete from FOT_PosPayment where PaymentID=7");
            Assert.Equal("1|1|一号店收银台|0", deleted);
        }
    }
}
