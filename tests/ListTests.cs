/*
 * Exercises GetSelectModulesExData, which answers paged or key-filtered reference lists chosen by
 * ModuleType, against the seeded ERP data. Each test logs in with its own number and reads the
 * Data array of the JSON reply. The customer test seeds its own rows and deletes the customers
 * again before asserting.
 */
using System.Linq;
using Xunit;

namespace AppWebService.Tests
{
    public class ListTests
    {
        [Fact]
        public void GetSelectModulesExDataPagesAReferenceListFilteredByKey()
        {
            string token = Site.Login("13700000101");
            // With a page size of 1 a single row comes back, yet its TotalCount still reports the
            // full list of 2.
            var json = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"WeatherList\",\"pageIndex\":1,\"pageSize\":1}", token);
            Assert.Equal(1, (int)json["Status"]);
            var row = json["Data"].Single();
            Assert.Equal("2", (string)row["TotalCount"]);
            Assert.Equal("雨", (string)row["Name"]);

            // A key narrows BrandList to exactly one brand.
            var brands = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"BrandList\",\"key\":\"ZYPP\"}", token)["Data"];
            Assert.Equal("自有品牌", (string)brands.Single()["Name"]);
        }

        [Fact]
        public void GetSelectModulesExDataMapsValueTypeByKey()
        {
            string token = Site.Login("13700000102");
            // For ValueType the key picks which codes come back; key 2 must include B01.
            var data = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"ValueType\",\"key\":\"2\"}", token)["Data"];
            Assert.Contains("B01", data.Select(r => (string)r["Code"]));
        }

        [Fact]
        public void GetSelectModulesExDataAnswersMissingParameterForALeftoverPlaceholder()
        {
            string token = Site.Login("13700000103");
            // A key of # counts as an unfilled placeholder, so the reply is the missing-parameter
            // message instead of data.
            Assert.Equal("缺少参数！", (string)Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"BrandList\",\"key\":\"#\"}", token)["Msg"]);
        }

        [Fact]
        public void CustomListGivesEachCustomerItsOwnAddressAndLeavesOutDeletedSharedOnes()
        {
            string token = Site.Login("13700000104");
            // Deletes before inserting so reruns start clean, then seeds two customers matching
            // the key: an active one with its own address and contact, and a shared one flagged
            // IsDeleted=1 that must not appear.
            Site.ErpDb("delete from FOT_RelatedUnit where RelID in (9201, 9202); insert into FOT_RelatedUnit(RelID, RelCode, RelName, HelpCode, LocID, CSTypeID, IsShare, IsLocked, IsDeleted, UnitTypeID) " +
                "values (9201, 'R91', '测试客户', 'CSKH', 2, 1, 0, 0, 0, 1), (9202, 'R92', '测试共享客户', 'CSGX', 1, 1, 1, 0, 1, 1); delete from FOT_RelatedUnitAddress where AddressID=9201; " +
                "insert into FOT_RelatedUnitAddress(AddressID, RelID, AddressName) values (9201, 9201, '测试路1号'); delete from FOT_RelatedUnitContact where ContactID=9201; insert into FOT_RelatedUnitContact(ContactID, RelID, ContactName) values (9201, 9201, '测试经理')");
            var data = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"CustomList\",\"key\":\"测试\",\"pageIndex\":1,\"pageSize\":10}", token)["Data"];
            // The customers are removed before any assertion, so a failing assertion cannot leave
            // them for other tests.
            Site.ErpDb("delete from FOT_RelatedUnit where RelID in (9201, 9202)");
            // Single fails if the deleted shared customer came back or if a second address or
            // contact row was joined in.
            var row = data.Single();
            Assert.Equal("测试客户|测试路1号|测试经理", $"{row["RelName"]}|{row["AddressName"]}|{row["ContactName"]}");
        }
    }
}
