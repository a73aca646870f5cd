/*
 * Serves one page of a lookup list for the session user. The module type picks a SQL template from
 * Model.SelectModules. Its ## and @Property placeholders are filled from the request with quotes
 * doubled. The query is then wrapped in ROW_NUMBER paging and run on the session's remote server
 * through DataSetLoad.
 */
using System;

namespace AppWebService
{
    public partial class AppWebService : System.Web.IHttpHandler
    {
        /// <summary>
        /// 获取自定义参照列表数据
        /// </summary>
        /// <param name="context"></param>
        public void GetSelectModulesExData(System.Web.HttpContext context)
        {
            String bodyStr = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                Comm.Utils.WriteLog(bodyStr, "GetSelectModulesExData");
                try
                {
                    var moduleData = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GetSelectModule>(bodyStr);
                    moduleData = Comm.Common.GetModule(moduleData);
                    // Zero means unset, so the defaults are page 1 and 10 rows per page.
                    if (moduleData.pageIndex == 0)
                        moduleData.pageIndex = 1;
                    if (moduleData.pageSize == 0)
                        moduleData.pageSize = 10;
                    // Every public instance property of the request model can fill a matching
                    // @Name placeholder.
                    System.Reflection.PropertyInfo[] pis = moduleData.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    RemotingUtility.IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    // Enum.Parse throws for a ModuleType that is not a SelectPopupType name, and
                    // the catch reports it.
                    var conModule = (Model.SelectPopupType)Enum.Parse(typeof(Model.SelectPopupType), moduleData.ModuleType);
                    var module = Model.SelectModules.GetSelectModulesInfo(conModule, user);

                    string sql = module.Sql + " " + module.WhereSql;
                    // ## takes the search key. Each @Property takes that property's value as text,
                    // and a null property value throws on ToString.
                    sql = sql.Replace("##", SqlText(moduleData.key));
                    foreach (var pi in pis)
                    {
                        sql = sql.Replace("@" + pi.Name, SqlText(pi.GetValue(moduleData, null).ToString()));
                    }

                    // Rows are ordered by the part before ':' of the first RetFields entry,
                    // ascending for PriceTypeList and RangeList and descending for all others.
                    // TotalCount repeats the unpaged count in each row. With pageIndex 2 and
                    // pageSize 10, rows 11 through 20 are kept.
                    if(moduleData.ModuleType == "PriceTypeList" || moduleData.ModuleType == "RangeList")
                        sql = "SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY " + module.RetFields[0].ToString().Split(':')[0] + " asc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(" + sql + ") tablename )a WHERE a.rownumber between ((" + moduleData.pageIndex + "-1) * " + moduleData.pageSize + ")+1 AND ((" + moduleData.pageIndex + ") * " + moduleData.pageSize + ")";
                    else
                        sql = "SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY " + module.RetFields[0].ToString().Split(':')[0] + " desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(" + sql + ") tablename )a WHERE a.rownumber between ((" + moduleData.pageIndex + "-1) * " + moduleData.pageSize + ")+1 AND ((" + moduleData.pageIndex + ") * " + moduleData.pageSize + ")";


                    // Any '#' still present after substitution is answered as a missing parameter,
                    // and the query is not run.
                    if (sql.IndexOf("#") >= 0)
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"缺少参数！\"}");
                        return;
                    }
                    // The result table is read back under the ModuleType name, which is passed to
                    // DataSetLoad as the table name.
                    var table = dataAccess.DataSetLoad(user.HostName, moduleData.ModuleType ?? "", sql).Tables[moduleData.ModuleType];
                    string json = "";
                    // An empty page still answers Status 1, with an empty Data array.
                    if (table.Rows.Count > 0)
                        json = Comm.Common.DataTableToJson(table);
                    context.Response.Write("{\"Status\":1, \"Msg\":\"查询内容获取成功\", \"Data\":[" + json + "]}");
                }
                catch (Exception e)
                {
                    Comm.Utils.WriteLog("GetSelectModulesExData,异常捕获：" + e.ToString(), "异常处理");
                    // Here the error text is escaped with JsonConvert.ToString before it goes into
                    // the reply.
                    context.Response.Write("{\"Status\":0, \"Msg\":" + Newtonsoft.Json.JsonConvert.ToString("查询内容失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "")) + "}");
                }
            }
            else
                context.Response.Write("{\"Status\":0, \"Msg\":\"json参数不能为空\"}");
        }
    }
}
