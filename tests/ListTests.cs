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
            var json = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"WeatherList\",\"pageIndex\":1,\"pageSize\":1}", token);
            Assert.Equal(1, (int)json["Status"]);
            var row = json["Data"].Single();
            Assert.Equal("2", (string)row["TotalCount"]);
            Assert.Equal("雨", (string)row["Name"]);

            var brands = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"BrandList\",\"key\":\"ZYPP\"}", token)["Data"];
            Assert.Equal("自有品牌", (string)brands.Single()["Name"]);
        }

        [Fact]
        public void GetSelectModulesExDataMapsValueTypeByKey()
        {
            string token = Site.Login("13700000102");
            var data = Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"ValueType\",\"key\":\"2\"}", token)["Data"];
            Assert.Contains("B01", data.Select(r => (string)r["Code"]));
        }

        [Fact]
        public void GetSelectModulesExDataAnswersMissingParameterForALeftoverPlaceholder()
        {
            string token = Site.Login("13700000103");
            Assert.Equal("缺少参数！", (string)Site.Json("action=GetSelectModulesExData", "{\"ModuleType\":\"BrandList\",\"key\":\"#\"}", token)["Msg"]);
        }
    }
}
