/*
 * Serves JSON endpoints over HTTP for a goods and sales back office. Each handler reads the raw
 * request body as JSON, runs SQL or a stored procedure through the IRDataAccess object obtained
 * for server_ip, and writes a hand-assembled JSON reply carrying a Status of 1 or 0 and a Msg.
 * Query text mostly comes from SelectModules, which is chosen by parsing the request's ModuleType
 * into SelectPopupType; its @Name placeholders are filled by reflecting over the request object's
 * public properties. GetGoodsGroupInfoData nests one goods group's colors and sizes from three
 * result tables, Scan and the GetReportData handlers return rows or delegate to Comm.Common, and
 * getReportByProc runs only procedures listed in configuration. SaveSheet builds one batch of
 * insert, or update-delete-insert, statements across up to three comma-listed tables and runs it
 * in a single ExecuteSQL call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.IO;
using RemotingUtility;
using AppWebService.Model;
using Newtonsoft.Json;
using System.Text;
using AppWebService.Comm;
using System.Diagnostics;

namespace AppWebService
{
    /// <summary>
    /// AppWebService 的摘要说明
    /// </summary>
    public partial class AppWebService : IHttpHandler
    {
        /// <summary>
        /// 获取选择商品详细信息
        /// </summary>
        /// <param name="context"></param>
        public void GetGoodsGroupInfoData(HttpContext context)
        {
            // The whole body is read as one string and must be the JSON of reqGoodsGroupInfo; an
            // empty body skips parsing and gets the 参数为空 reply.
            string strPara = new StreamReader(context.Request.InputStream).ReadToEnd();
            Comm.Utils.WriteLog(strPara, "获取选择商品详细信息请求内容");
            if (!string.IsNullOrEmpty(strPara))
            {
                try
                {
                    reqGoodsGroupInfo reqGgInfo = JsonConvert.DeserializeObject<reqGoodsGroupInfo>(strPara);
                    IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    // Enum.Parse throws for a null ModuleType or one that is not a SelectPopupType
                    // name, and the catch turns that into a Status 0 reply.
                    SelectPopupType selectPopupType = (SelectPopupType)Enum.Parse(typeof(SelectPopupType), reqGgInfo.ModuleType);
                    SelectModules selectModules = SelectModules.GetSelectModulesInfo(selectPopupType, user);
                    string sql = selectModules.Sql + " " + selectModules.WhereSql;
                    // Each public property of the request replaces the text @PropertyName in the
                    // query, with single quotes doubled so the value stays inside a SQL string
                    // literal. The replacement is plain text, so a property named Code also
                    // rewrites the start of a longer placeholder such as @CodeType. A null
                    // property value makes ToString throw, which ends in the catch.
                    PropertyInfo[] props = reqGgInfo.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (var info in props)
                    {
                        sql = sql.Replace("@" + info.Name, info.GetValue(reqGgInfo, null).ToString().Replace("'", "''"));
                    }
                    // Any # or @ still in the text after substitution is treated as an unfilled
                    // parameter, so the reply is Status 0 and no query runs; this also rejects
                    // request values that themselves contain either character.
                    if (sql.IndexOf("#") >= 0 || sql.IndexOf("@") >= 0)
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"缺少参数！\"}");

                        return;
                    }
                    // The result is read as three tables: table 0 holds the goods-group header
                    // row, table 1 one row per color and table 2 the size rows of all colors. An
                    // empty table 0 makes Rows[0] throw, which ends in the catch.
                    DataSet dsData = dataAccess.DataSetLoad(user.HostName, reqGgInfo.ModuleType ?? "", sql);
                    ResGoodsGroupInfo goodsGroupInfo = new ResGoodsGroupInfo();
                    goodsGroupInfo.GoodsGroupID = dsData.Tables[0].Rows[0]["GoodsGroupID"].ToString();
                    goodsGroupInfo.GoodsGroupCode = dsData.Tables[0].Rows[0]["GoodsGroupCode"].ToString();
                    goodsGroupInfo.GoodsGroupName = dsData.Tables[0].Rows[0]["GoodsGroupName"].ToString();
                    goodsGroupInfo.ColorGroupID = dsData.Tables[0].Rows[0]["ColorGroupID"].ToString();
                    goodsGroupInfo.FactoryCode = dsData.Tables[0].Rows[0]["FactoryCode"].ToString();
                    goodsGroupInfo.Price = dsData.Tables[0].Rows[0]["Price"].ToString();
                    goodsGroupInfo.MsgName1 = dsData.Tables[0].Rows[0]["MsgName1"].ToString();
                    goodsGroupInfo.GSizeGID = dsData.Tables[0].Rows[0]["GSizeGID"].ToString();

                    // ColorData grows by one per color: the current array is copied into a list,
                    // the new color is inserted at index i and the list becomes the array again,
                    // so after n rows ColorData holds n colors in table-1 order. With no color
                    // rows ColorData is never assigned.
                    for (int i = 0; i < dsData.Tables[1].Rows.Count; i++)
                    {
                        List<Color> colorList = null;
                        if (goodsGroupInfo.ColorData == null)
                            colorList = new List<Color>(i + 1);
                        else
                            colorList = new List<Color>(goodsGroupInfo.ColorData);
                        Color color = new Color();
                        // Sizes are matched by comparing table 2's ColorID column with table 1's
                        // ID column, not its ColorID, through a DataTable.Select filter built from
                        // that value.
                        DataRow[] rows = dsData.Tables[2].Select("ColorID=" + dsData.Tables[1].Rows[i]["ID"]);
                        for (int j = 0; j < rows.Length; j++)
                        {
                            List<Size> sizeList = null;
                            // SizeData is rebuilt the same way, ending with the matching rows in
                            // the order Select returns them; a color with no matching size rows
                            // keeps the SizeData of a new Color.
                            if (color.SizeData == null)
                                sizeList = new List<Size>(j + 1);
                            else
                                sizeList = new List<Size>(color.SizeData);
                            Size size = new Size();
                            // The direct (int) casts require these columns to come back as int;
                            // any other numeric type throws InvalidCastException, unlike the
                            // Convert.ToInt32 calls below.
                            size.SizeID = (int)rows[j]["SizeID"];
                            size.SizeCode = rows[j]["SizeCode"].ToString();
                            size.SizeName = rows[j]["SizeName"].ToString();
                            // ShowOrder is sent as the letter F followed by the database value,
                            // e.g. 3 becomes F3.
                            size.ShowOrder = "F" + rows[j]["ShowOrder"];
                            size.Quantity = Convert.ToInt32(rows[j]["Quantity"]);
                            size.GCodeID = Convert.ToInt32(rows[j]["GCodeID"]);
                            // Only the POS detail module reads per-size Price and BalQuantity and
                            // fixes Discount at 100; other modules leave those Size fields unset,
                            // so their size table need not have those columns.
                            if (reqGgInfo.ModuleType == "PosGoodsGroupDetail")
                            {
                                size.Price = Convert.ToDecimal(rows[j]["Price"]);
                                size.BalQuantity = Convert.ToInt32(rows[j]["BalQuantity"]);
                                size.Discount = "100";
                            }
                            sizeList.Insert(j, size);
                            color.SizeData = sizeList.ToArray();
                        }
                        color.ID = (int)dsData.Tables[1].Rows[i]["ID"];
                        color.Code = dsData.Tables[1].Rows[i]["Code"].ToString();
                        color.Name = dsData.Tables[1].Rows[i]["Name"].ToString();
                        color.ColorID = (int)dsData.Tables[1].Rows[i]["ColorID"];
                        color.ColorCode = dsData.Tables[1].Rows[i]["ColorCode"].ToString();
                        color.ColorName = dsData.Tables[1].Rows[i]["ColorName"].ToString();
                        color.HelpCode = dsData.Tables[1].Rows[i]["HelpCode"].ToString();
                        color.Price = dsData.Tables[1].Rows[i]["Price"].ToString();
                        color.Discount = dsData.Tables[1].Rows[i]["Discount"].ToString();
                        color.BalPrice = dsData.Tables[1].Rows[i]["BalPrice"].ToString();
                        color.BalQuantity = dsData.Tables[1].Rows[i]["BalQuantity"].ToString();
                        color.STPrice = dsData.Tables[1].Rows[i]["STPrice"].ToString();
                        color.BuyPrice = dsData.Tables[1].Rows[i]["BuyPrice"].ToString();
                        colorList.Insert(i, color);
                        goodsGroupInfo.ColorData = colorList.ToArray();
                    }
                    var json = JsonConvert.SerializeObject(goodsGroupInfo);
                    // The serialized object goes under a key named after ModuleType, e.g. a
                    // ModuleType of PosGoodsGroupDetail gives
                    // {"Status":1,"Msg":"请求成功","PosGoodsGroupDetail":{...}}.
                    context.Response.Write("{\"Status\":1, \"Msg\":\"请求成功\",\"" + reqGgInfo.ModuleType + "\":" + json + "}");

                }
                catch (Exception ex)
                {
                    Comm.Utils.WriteLog("GetGoodsGroupInfoData,异常捕获：" + ex.Message, "异常处理");
                    // Carriage returns and line feeds are stripped so the message stays on one
                    // line inside the JSON string.
                    context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }

            }

            else
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"参数为空\"}");
            }

        }
        /// <summary>
        /// Runs the module query built from the scan request and returns the resulting rows as a
        /// JSON array under Data. Placeholders are filled as in GetGoodsGroupInfoData, but there is
        /// no check for leftover @ or # markers, so an unfilled placeholder reaches the database
        /// and any error comes back through the catch.
        /// </summary>
        public void Scan(HttpContext context)
        {
            string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                try
                {
                    ScanParas scanParas = JsonConvert.DeserializeObject<ScanParas>(bodyStr);
                    IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    SelectPopupType selectPopupType = (SelectPopupType)Enum.Parse(typeof(SelectPopupType), scanParas.ModuleType);
                    SelectModules selectModules = SelectModules.GetSelectModulesInfo(selectPopupType, user);
                    string sql = selectModules.Sql + " " + selectModules.WhereSql;
                    PropertyInfo[] props = scanParas.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (PropertyInfo info in props)
                    {
                        sql = sql.Replace("@" + info.Name, info.GetValue(scanParas, null).ToString().Replace("'", "''"));
                    }
                    // The query's first result table is named TableData and only that table is
                    // serialized; a query returning no rows gives Data:[].
                    DataTable dtData = dataAccess.DataSetLoad(user.HostName, "TableData", sql).Tables["TableData"];
                    var json = JsonConvert.SerializeObject(dtData);
                    context.Response.Write("{\"Status\":1, \"Msg\":\"请求成功\",\"Data\":" + json + "}");
                }
                catch (Exception ex)
                {
                    Comm.Utils.WriteLog("扫码失败，异常原因：" + ex.Message, "Scan");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"扫码失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }

            }

            else
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"缺少参数\"}");
            }
        }

        /// <summary>
        /// Passes the raw JSON body and the current user to Comm.Common.QueryData and writes back
        /// the returned string unchanged, so the reply format is decided there.
        /// </summary>
        private void GetReportData(HttpContext context)
        {
            string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                Comm.Utils.WriteLog(bodyStr, "GetReportData");
                try
                {
                    string rtStr = Comm.Common.QueryData(user, bodyStr);
                    context.Response.Write(rtStr);
                }
                catch (Exception ex)
                {
                    Comm.Utils.WriteLog("GetReportData,异常捕获：" + ex.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }

            else
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"参数为空\"}");
            }
        }

        /// <summary>
        /// Same flow as GetReportData but through Comm.Common.QueryData1, with the elapsed time
        /// logged.
        /// </summary>
        private void GetReportData1(HttpContext context)
        {
            Stopwatch sw = Stopwatch.StartNew();

            // The outer try has only a finally, so the timing line is logged on every exit. That
            // includes the empty-body reply and an exception while reading the body, which still
            // propagates to the caller after logging.
            try
            {
                string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();

                if (!string.IsNullOrEmpty(bodyStr))
                {
                    Comm.Utils.WriteLog(bodyStr, "GetReportData1");
                    try
                    {
                        string rtStr = Comm.Common.QueryData1(user, bodyStr);
                        context.Response.Write(rtStr);
                    }
                    catch (Exception ex)
                    {
                        Comm.Utils.WriteLog("GetReportData,异常捕获：" + ex.ToString(), "异常处理");
                        context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                    }
                }

                else
                {
                    context.Response.Write("{\"Status\":0, \"Msg\":\"参数为空\"}");
                }
            }
            finally
            {
                sw.Stop();
                Comm.Utils.WriteLog($"耗时：{sw.ElapsedMilliseconds} 毫秒", "异常处理");
            }
        }
        /// <summary>
        /// Runs a paged report: the module's Sql is wrapped in a ROW_NUMBER page window and run
        /// together with its WhereSql as a second query.
        /// </summary>
        private void GetReportData2(HttpContext context)
        {
            string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                Comm.Utils.WriteLog(bodyStr, "GetReportData2");
                try
                {
                    GetReportData rpData = JsonConvert.DeserializeObject<GetReportData>(bodyStr);
                    SelectModules selectModules = SelectModules.GetSelectModulesInfo((SelectPopupType)Enum.Parse(typeof(SelectPopupType), rpData.ModuleType), user);
                    IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    // Placeholders come from ReportParaData rather than the outer request object
                    // and are filled into both Sql and WhereSql; a null ReportParaData throws on
                    // GetType and ends in the catch.
                    PropertyInfo[] props = rpData.ReportParaData.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    string sql = selectModules.Sql;
                    string whsql = selectModules.WhereSql;
                    foreach (PropertyInfo info in props)
                    {
                        sql = sql.Replace("@" + info.Name, info.GetValue(rpData.ReportParaData, null).ToString().Replace("'", "''"));
                        whsql = whsql.Replace("@" + info.Name, info.GetValue(rpData.ReportParaData, null).ToString().Replace("'", "''"));
                    }
                    // pageIndex is 1-based in the row window built below.
                    int pageIndex = Convert.ToInt32(rpData.pageIndex);
                    int pageSize = Convert.ToInt32(rpData.pageSize);
                    // Rows are numbered in descending order of the first RetFields entry, using
                    // the text before its first colon as the column name, and COUNT(1) OVER() adds
                    // the full unpaged row count to every row as TotalCount. The window keeps rows
                    // (pageIndex-1)*pageSize+1 through pageIndex*pageSize, e.g. pageIndex 3 and
                    // pageSize 20 give rows 41 to 60; a pageIndex of 0 or less selects nothing.
                    sql = "SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY " + selectModules.RetFields[0].ToString().Split(':')[0] + " desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(" + sql + ") tablename )a WHERE a.rownumber between ((" + pageIndex + "-1) * " + pageSize + ")+1 AND ((" + pageIndex + ") * " + pageSize + ")";
                    // Both queries run in one DataSetLoad call: WhereSql fills TopQueryData as
                    // table 0 and the paged query fills QueryData as table 1.
                    DataSet ds = dataAccess.DataSetLoad(user.HostName, new string[] { "TopQueryData", "QueryData" }, new string[] { whsql, sql });
                    string rtnJson = "";
                    // Only the page table decides success: an empty page replies Status 0 even
                    // when TopQueryData has rows, and otherwise both tables go out through
                    // Common.DataSetToJson.
                    if (ds.Tables[1].Rows.Count > 0)
                    {
                        rtnJson = Common.DataSetToJson(ds);
                        context.Response.Write("{\"Status\":1, \"Msg\":\"查询内容获取成功\",\"Data\":" + rtnJson + "}");
                    }
                    else
                        context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据为空\"}");
                }
                catch (Exception ex)
                {
                    Comm.Utils.WriteLog("GetReportData2,异常捕获：" + ex.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }

            else
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"参数为空\"}");
            }
        }
        /// <summary>
        /// Runs a named stored procedure with caller-supplied parameters plus parameters taken from
        /// the current user, and returns its first result table.
        /// </summary>
        private void getReportByProc(HttpContext context)
        {
            string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                Comm.Utils.WriteLog(bodyStr, "getReportByProc");
                try
                {
                    ReportParam rpData = JsonConvert.DeserializeObject<ReportParam>(bodyStr);
                    // The procedure name must exactly equal one entry of the comma-separated
                    // ReportProcedures app setting. Entries are not trimmed, so a space after a
                    // comma in the setting leaves that name unmatched, and a missing setting
                    // throws on Split and ends in the catch.
                    if (!System.Configuration.ConfigurationManager.AppSettings["ReportProcedures"].Split(',').Contains(rpData.ProcName))
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据失败,报表过程不可用\"}");
                        return;
                    }
                    ArrayList arrPS = new ArrayList();
                    ArrayList arrPV = new ArrayList();
                    // ParName and ParValue are paired by index and each name gets an @ prefix; a
                    // ParValue array shorter than ParName throws IndexOutOfRangeException.
                    for (int i = 0; i < rpData.ParName.Length; i++)
                    {
                        arrPS.Add("@" + rpData.ParName[i]);
                        arrPV.Add(rpData.ParValue[i]);
                    }
                    // These four parameters are always appended after the caller's, with values
                    // from the session user and an empty ProjectID, so every listed procedure must
                    // accept them.
                    arrPS.Add("@UserID");
                    arrPV.Add(user.UserID);
                    arrPS.Add("@LocID");
                    arrPV.Add(user.LocationID);
                    arrPS.Add("@IsSys");
                    arrPV.Add(user.IsSys);
                    arrPS.Add("@ProjectID");
                    arrPV.Add("");
                    IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    DataSet ds = dataAccess.LoadDS(user.HostName, rpData.ProcName, arrPS, arrPV);
                    string rtnJson = "";
                    // A null DataSet or an empty first table is not treated as an error: the reply
                    // is Status 1 with an empty QueryData array. A non-empty result wraps
                    // DataTableToJson's output in square brackets.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        rtnJson = Comm.Common.DataTableToJson(ds.Tables[0]);
                        context.Response.Write("{\"Status\":1, \"Msg\":\"查询内容获取成功\",\"QueryData\":[" + rtnJson + "]}");

                    }
                    else
                        context.Response.Write("{\"Status\":1, \"Msg\":\"查询数据为空\",\"QueryData\":[]}");

                }
                catch (Exception ex)
                {
                    Comm.Utils.WriteLog("getReportByProc,异常捕获：" + ex.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"查询数据失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }

            else
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"参数为空\"}");
            }
        }
        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="context"></param>
        public void SaveSheet(HttpContext context)
        {
            // Starts empty so that a new sheet, which never loads it, reaches the insert branch
            // below through Rows.Count being 0.
            DataTable dtSheetDetail = new DataTable();
            try
            {
                string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();
                if (!string.IsNullOrEmpty(bodyStr))
                {
                    Comm.Utils.WriteLog(bodyStr, "SaveSheet单据保存");
                    Sheet sdata = JsonConvert.DeserializeObject<Sheet>(bodyStr);
                    IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    SelectModules selectModules = SelectModules.GetSelectModulesInfo((SelectPopupType)Enum.Parse(typeof(SelectPopupType), sdata.ModuleType), user);
                    // props holds SheetData's public properties for the main-table columns; it is
                    // later reassigned to the detail and payment types, so the main-table loops
                    // must run before those reassignments, as they do in both branches.
                    PropertyInfo[] props = sdata.SheetData.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    Dictionary<string, object> column = new Dictionary<string, object>();

                    // Any SheetID other than the string "0" is treated as an edit and loads the
                    // existing row from the first table in the comma-separated TableName. If no
                    // row matches, Rows.Count stays 0 and the sheet is inserted as new with a
                    // fresh serial number, and in that case MakerID is not set from the user.
                    if (sdata.SheetData.SheetID != "0")//编辑
                        dtSheetDetail = dataAccess.DataSetLoad(user.HostName, "SheetTable", string.Format("SELECT * FROM {0} WHERE SHEETID='{1}'", selectModules.TableName.Split(',')[0], (sdata.SheetData.SheetID ?? "").Replace("'", "''"))).Tables["SheetTable"];
                    else
                    {
                        sdata.SheetData.MakerID = user.UserID;
                       
                    }
                    // POS sales recompute line discounts and, for returns, flip signs before any
                    // SQL is built, so the stored values are the adjusted ones.
                    if (sdata.ModuleType == "PosSheetSave")
                    {
                        for (int i = 0; i < sdata.DetailData.Count; i++)
                        {
                            // The test compares strings, so only the exact text "0" skips a line;
                            // a price sent as "0.00" is recalculated.
                            if (sdata.DetailData[i].Price != "0")
                            {
                                // Discount is the paid share of the undiscounted amount as a
                                // percentage: Amount 80 and DiscountAmount 20 give 80/100*100 =
                                // 80.0000, and with Price 50 DiscountPrice is 50*80/100 = 40.0000.
                                // Amount plus DiscountAmount of 0 throws DivideByZeroException,
                                // which aborts the whole save.
                                sdata.DetailData[i].Discount = (Convert.ToDecimal(sdata.DetailData[i].Amount) / (Convert.ToDecimal(sdata.DetailData[i].Amount) + Convert.ToDecimal(sdata.DetailData[i].DiscountAmount)) * 100).ToString("#0.0000");
                                sdata.DetailData[i].DiscountPrice = (Convert.ToDecimal(sdata.DetailData[i].Price) * Convert.ToDecimal(sdata.DetailData[i].Discount) / 100).ToString("#0.0000");
                                sdata.DetailData[i].RefPrice = sdata.DetailData[i].Price;
                            }

                        }
                        if (sdata.DetailData.Count > 0)
                        {
                            // BusiTypeId of the first detail line alone decides for the whole
                            // sheet: "2" negates the header totals, each line's Quantity and
                            // Amount, and every payment's amounts and points, e.g. Amount "80" is
                            // stored as "-80". Prices and discounts keep their sign.
                            if (sdata.DetailData[0].BusiTypeId == "2")
                            {
                                sdata.SheetData.Quantity = (Convert.ToDecimal(sdata.SheetData.Quantity) * -1).ToString();
                                sdata.SheetData.DiscAmount = (Convert.ToDecimal(sdata.SheetData.DiscAmount) * -1).ToString();
                                sdata.SheetData.Amount = (Convert.ToDecimal(sdata.SheetData.Amount) * -1).ToString();
                                sdata.SheetData.RemoveCoin = (Convert.ToDecimal(sdata.SheetData.RemoveCoin) * -1).ToString();
                                sdata.SheetData.PayAmount = (Convert.ToDecimal(sdata.SheetData.PayAmount) * -1).ToString();
                                sdata.SheetData.ChangeAmount = (Convert.ToDecimal(sdata.SheetData.ChangeAmount) * -1).ToString();
                                sdata.SheetData.NoChangeAmount = (Convert.ToDecimal(sdata.SheetData.NoChangeAmount) * -1).ToString();
                                sdata.SheetData.CurrencyAmount = (Convert.ToDecimal(sdata.SheetData.CurrencyAmount) * -1).ToString();
                                sdata.SheetData.PointsSum = (Convert.ToDecimal(sdata.SheetData.PointsSum) * -1).ToString();
                                foreach (DetailInfo d in sdata.DetailData)
                                {
                                    d.Quantity = (Convert.ToDecimal(d.Quantity) * -1).ToString();
                                    d.Amount = (Convert.ToDecimal(d.Amount) * -1).ToString();

                                }
                                foreach (PaymentInfo d in sdata.PaymentData)
                                {
                                    d.PayAmount = (Convert.ToDecimal(d.PayAmount) * -1).ToString();
                                    d.ChangeAmount = (Convert.ToDecimal(d.ChangeAmount) * -1).ToString();
                                    d.NoChangeAmount = (Convert.ToDecimal(d.NoChangeAmount) * -1).ToString();
                                    d.CurrencyAmount = (Convert.ToDecimal(d.CurrencyAmount) * -1).ToString();
                                    d.Points = (Convert.ToDecimal(d.Points) * -1).ToString();
                                }
                            }
                        }
                    }
                    // A SheetLocID of "1" is replaced by the user's location before either branch
                    // reads it.
                    if (sdata.SheetData.SheetLocID == "1")
                        sdata.SheetData.SheetLocID = user.LocationID;
                    StringBuilder sqlSb = new StringBuilder();
                    // Edit branch: an existing row was found, so the main row is updated and the
                    // detail and payment tables, when listed, are cleared for this SheetID and
                    // refilled.
                    if (dtSheetDetail.Rows.Count > 0)
                    {
                        foreach (var info in props)
                        {
                            // Properties whose value is the text "-1" stay out of the SET list,
                            // leaving those columns unchanged, and MakerID is never updated; only
                            // properties named in ShowFields are written. A null property value
                            // makes ToString throw.
                            if (info.Name != "MakerID" && info.GetValue(sdata.SheetData).ToString() != "-1")
                            {
                                string[] fields = selectModules.ShowFields;
                                foreach (string field in fields)
                                {
                                    if (field == info.Name)
                                    {
                                        if (sqlSb.ToString() == string.Empty)
                                            sqlSb.Append(string.Format("{0}='{1}'", info.Name, info.GetValue(sdata.SheetData).ToString().Replace("'", "''")));
                                        else
                                            sqlSb.Append(string.Format(",{0}='{1}'", info.Name, info.GetValue(sdata.SheetData).ToString().Replace("'", "''")));
                                        break;
                                    }

                                }
                            }
                        }
                        string sql = sqlSb.ToString();
                        sqlSb.Clear();
                        // The main table is the first name in TableName; a second name, if
                        // present, holds detail lines and a third holds payments.
                        sqlSb.Append(string.Format("update {0} set {1} where sheetid='{2}';", selectModules.TableName.Split(',')[0], sql, (sdata.SheetData.SheetID ?? "").Replace("'", "''")));
                        if (selectModules.TableName.Split(',').Length > 1)
                        {
                            sqlSb.Append(string.Format("delete {0} where sheetid='{1}';", selectModules.TableName.Split(',')[1], (sdata.SheetData.SheetID ?? "").Replace("'", "''")));
                            // Detail lines are written again from scratch with DetailID and
                            // ShowOrder renumbered 1, 2, 3 in request order, so any IDs sent by
                            // the client are overwritten.
                            for (int i = 0; i < sdata.DetailData.Count(); i++)
                            {

                                column = new Dictionary<string, object>();

                                DetailInfo d = sdata.DetailData[i];
                                d.SheetID = sdata.SheetData.SheetID;
                                d.DetailID = (i + 1).ToString();
                                d.ShowOrder = (i + 1).ToString();
                                props = d.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (var info in props)
                                {
                                    foreach (string field in selectModules.RetFields)
                                    {
                                        // A property whose name starts with F and whose value is
                                        // "0" is not inserted, e.g. a property F3 holding "0";
                                        // other properties are inserted only when their name
                                        // appears in RetFields. Every value goes in as a quoted
                                        // string literal.
                                        if (info.Name.Substring(0, 1) == "F" && info.GetValue(d).ToString() == "0")
                                        {
                                            break;
                                        }
                                        if (field == info.Name)
                                        {
                                            column.Add(info.Name, "'" + info.GetValue(d).ToString().Replace("'", "''") + "'");
                                            break;
                                        }
                                    }
                                }
                                // Dictionary Keys and Values enumerate in the same order, so each
                                // column name lines up with its value in the insert.
                                sqlSb.Append(string.Format("insert into {0}({1}) values({2});", selectModules.TableName.Split(',')[1], string.Join(", ", column.Keys), string.Join(", ", column.Values)));
                            }
                        }
                        if (selectModules.TableName.Split(',').Length > 2)
                        {
                            sqlSb.Append(string.Format("delete {0} where sheetid='{1}';", selectModules.TableName.Split(',')[2], (sdata.SheetData.SheetID ?? "").Replace("'", "''")));
                            // In this branch every public property of PaymentInfo becomes a
                            // column, with no field list applied.
                            for (int i = 0; i < sdata.PaymentData.Count(); i++)
                            {
                                column = new Dictionary<string, object>();
                                PaymentInfo d = sdata.PaymentData[i];
                                d.SheetID = sdata.SheetData.SheetID;
                                d.DetailID = (i + 1).ToString();
                                d.ShowOrder = (i + 1).ToString();
                                props = d.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (var info in props)
                                {
                                    column.Add(info.Name, "'" + info.GetValue(d).ToString().Replace("'", "''") + "'");
                                }
                                sqlSb.Append(string.Format("insert into {0}({1}) values({2});", selectModules.TableName.Split(',')[2], string.Join(", ", column.Keys), string.Join(", ", column.Values)));
                            }
                        }
                    }
                    else
                    {
                        // New-sheet branch: a serial number is fetched and split on the comma into
                        // SheetID and SheetCode.
                        string[] dtgetserial = { "", "" };

                        if (sdata.ModuleType == "PosSheetSave")
                        {
                            // POS sheets ask for the serial with the POS login date and POS ID,
                            // and the code part gets the POS code and a dash in front, e.g. a
                            // result "123,0005" with PosCode P01 gives SheetID 123 and SheetCode
                            // P01-0005. A result without a comma makes index 1 throw.
                            dtgetserial = dataAccess.GetSerialNumber(user.HostName, Convert.ToInt32(user.LocationID), selectModules.TableName.Split(',')[0], user.PosLoginUser.NowDate, Convert.ToInt32(user.PosLoginUser.PosID)).ToString().Split(',');
                            dtgetserial[1] = user.PosLoginUser.PosCode + "-" + dtgetserial[1];
                        }
                        else
                            dtgetserial = dataAccess.GetSerialNumber(user.HostName, Convert.ToInt32(user.LocationID), selectModules.TableName.Split(',')[0]).ToString().Split(',');

                        sdata.SheetData.SheetID = dtgetserial[0];
                        sdata.SheetData.SheetCode = dtgetserial[1];
                        column = new Dictionary<string, object>();
                        // Every SheetData property named in ShowFields is inserted, including
                        // MakerID and values of "-1", unlike the update branch; a name listed
                        // twice in ShowFields makes Dictionary.Add throw.
                        foreach (var info in props)
                        {
                            string[] fields = selectModules.ShowFields;
                            foreach (string field in fields)
                            {
                                if (field == info.Name)
                                {
                                    column.Add(info.Name, "'" + info.GetValue(sdata.SheetData).ToString().Replace("'", "''") + "'");
                                }
                            }
                        }
                        sqlSb.Append(string.Format("insert into {0}({1}) values({2});", selectModules.TableName.Split(',')[0], string.Join(", ", column.Keys), string.Join(", ", column.Values)));
                        if (selectModules.TableName.Split(',').Length > 1)
                        {
                            for (int i = 0; i < sdata.DetailData.Count(); i++)
                            {

                                column = new Dictionary<string, object>();

                                DetailInfo d = sdata.DetailData[i];
                                d.SheetID = sdata.SheetData.SheetID;
                                d.DetailID = (i + 1).ToString();
                                d.ShowOrder = (i + 1).ToString();
                                props = d.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (var info in props)
                                {
                                    foreach (string field in selectModules.RetFields)
                                    {
                                        if (field == info.Name)
                                        {
                                            // Here the F-and-"0" test runs only after the name
                                            // matched a RetFields entry, which keeps the same
                                            // columns as the update branch.
                                            if (info.Name.Substring(0, 1) == "F" && info.GetValue(d).ToString() == "0")
                                            {
                                                break;
                                            }
                                            column.Add(info.Name, "'" + info.GetValue(d).ToString().Replace("'", "''") + "'");
                                            break;
                                        }

                                    }
                                }
                                sqlSb.Append(string.Format("insert into {0}({1}) values({2});", selectModules.TableName.Split(',')[1], string.Join(", ", column.Keys), string.Join(", ", column.Values)));
                            }
                        }
                        if (selectModules.TableName.Split(',').Length > 2)
                        {
                            for (int i = 0; i < sdata.PaymentData.Count(); i++)
                            {
                                column = new Dictionary<string, object>();
                                PaymentInfo d = sdata.PaymentData[i];
                                d.SheetID = sdata.SheetData.SheetID;
                                d.DetailID = (i + 1).ToString();
                                d.ShowOrder = (i + 1).ToString();
                                props = d.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (var info in props)
                                {
                                    // Payment columns in this branch are matched against the
                                    // comma-separated pieces of selectModules.Sql rather than
                                    // RetFields or ShowFields, so a column is written only when
                                    // its name appears there exactly, with no surrounding spaces.
                                    foreach (string field in selectModules.Sql.Split(','))
                                    {
                                        if (field == info.Name)
                                        {
                                            column.Add(info.Name, "'" + info.GetValue(d).ToString().Replace("'", "''") + "'");
                                            break;
                                        }
                                    }
                                }
                                sqlSb.Append(string.Format("insert into {0}({1}) values({2});", selectModules.TableName.Split(',')[2], string.Join(", ", column.Keys), string.Join(", ", column.Values)));
                            }
                        }
                    }
                    // All statements go as one text batch in a single ExecuteSQL call; only a true
                    // result produces Status 1 with the SheetID, which for a new sheet is the
                    // serial fetched above.
                    Comm.Utils.WriteLog(sqlSb.ToString(), "SaveSheet");
                    if (dataAccess.ExecuteSQL(user.HostName, sqlSb.ToString()))
                    {
                        context.Response.Write("{\"Status\":1, \"Msg\":\"单据保存成功\",\"SheetID\":\"" + sdata.SheetData.SheetID + "\"}");
                    }
                    else
                        context.Response.Write("{\"Status\":0, \"Msg\":\"单据保存失败\"}");

                }
                else
                    context.Response.Write("{\"Status\":0, \"Msg\":\"参数不能为空\"}");
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, conversions, serial fetching or execution all end here
                // with Status 0; the full exception goes to the log and only its message to the
                // client.
                Comm.Utils.WriteLog("SaveSheet,异常捕获：" + ex.ToString(), "异常处理");
                context.Response.Write("{\"Status\":0, \"Msg\":\"数据保存异常,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }
    }
}
