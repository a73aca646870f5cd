/*
 * Saves a record, lists records and loads a single record for HTTP requests. Each action reads a
 * JSON body from the request stream, deserializes it and looks up a SelectModules definition from
 * the request's ModuleType. It then fills that definition's SQL templates by swapping
 * "@PropertyName" tokens for the request object's public property values. The SQL runs through the
 * IRDataAccess that Common returns for server_ip, using user.HostName, and the reply is a
 * hand-assembled JSON string with Status 1 or 0. SaveTable chooses between the update and insert
 * templates by probing for an existing row, getSheetlist wraps its query in a ROW_NUMBER paging
 * window, and getSheetDetail reshapes a multi-table DataSet into nested group, color and size
 * JSON.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
using System.Data;
using RemotingUtility;
using AppWebService.Comm;
using AppWebService.Model;

namespace AppWebService
{
    public partial class AppWebService : IHttpHandler
    {
        /// <summary>
        /// Doubles every single quote so the text can sit inside a '...' literal in the
        /// concatenated SQL, e.g. O'Neil becomes O''Neil; a null argument returns null.
        /// </summary>
        private static string SqlValue(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }
        #region 单据保存
        /// <summary>
        /// Handles save, update and delete for a module. It probes for an existing row to pick the
        /// update or insert template and checks warehouse and store code uniqueness for StoSave and
        /// PosSave. On insert it assigns new IDs, then substitutes property values into the chosen
        /// template and either executes it or, for delete modules, first checks a usage query.
        /// </summary>
        public void SaveTable(HttpContext context)
        {
            // Stays empty when the body is empty, so an empty body gets an empty response from the
            // single write at the end.
            string strret = "";
            DataTable dt;
            var bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                try
                {
                    //转换成json对象
                    Model.SaveTable SaveTableData = JsonConvert.DeserializeObject<Model.SaveTable>(bodyStr);
                    // server_ip and user are instance state shared by all three actions; user
                    // supplies the host name for every data call.
                    IRDataAccess Irda = Common.GetDataAccess(server_ip);
                    // Enum.Parse throws for a ModuleType that is not a SelectPopupType member,
                    // which lands in the catch and produces a Status 0 reply.
                    SelectPopupType providerType = (SelectPopupType)Enum.Parse(typeof(SelectPopupType), SaveTableData.ModuleType);
                    SelectModules sm = SelectModules.GetSelectModulesInfo(providerType, user); 
                    // The location always comes from the logged-in user and overwrites whatever
                    // the client sent, so substituted SQL and read-backs use the server-side
                    // value.
                    SaveTableData.TableData.LocID = user.LocationID;
                    // This one property list is reused for the probe, for ID assignment and for
                    // the final template substitution.
                    PropertyInfo[] ps = SaveTableData.TableData.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    // Builds the existence probe. The table name is the text after the colon in
                    // ShowFields[0], and the key column is the text after the colon in
                    // RetFields[0]. For example, "x:FOT_Storage" and "StoID:StoID" give select top
                    // 1 * from FOT_Storage where StoID='@StoID'.
                    var sql = string.Format("select top 1 * from {0} where {1}='@{1}'", sm.ShowFields[0].ToString().Split(':')[1], sm.RetFields[0].ToString().Split(':')[1]);
                    foreach (var p in ps)
                    {
                        // Substitution is a plain text replace, so if one property name is a
                        // prefix of another, whichever comes first in ps rewrites the start of the
                        // longer token.
                        sql = sql.Replace("@" + p.Name, SqlValue(p.GetValue(SaveTableData.TableData).ToString()));
                    }
                    // A returned row means the key already exists and the update template is used;
                    // no row means insert.
                    dt = Irda.DataSetLoad(user.HostName, "SheetTable", sql).Tables[0];//判断是新增还是修改
                    string datasql = "";
                    if (dt.Rows.Count > 0)
                    {
                        // On update the code check excludes the row's own ID, so saving a
                        // warehouse with its unchanged code does not count as a duplicate.
                        if (SaveTableData.ModuleType == "StoSave")
                        {
                            dt = Irda.DataSetLoad(user.HostName, "SheetTable", "select top 1 * from FOT_Storage where StoCode='" + SqlValue(SaveTableData.TableData.StoCode) + "' and StoID !='" + SqlValue(SaveTableData.TableData.StoID) + "'").Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                context.Response.Write("{\"Status\":0, \"Msg\":\"仓库编号已存在\"}");
                                return;
                            }
                        }
                        if (SaveTableData.ModuleType == "PosSave")
                        {
                            dt = Irda.DataSetLoad(user.HostName, "SheetTable", "select top 1 * from FOT_Pos where PosCode='" + SqlValue(SaveTableData.TableData.PosCode) + "' and PosID !='" + SqlValue(SaveTableData.TableData.PosID) + "'").Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                context.Response.Write("{\"Status\":0, \"Msg\":\"门店编号已存在\"}");
                                return;
                            }
                        }
                        // ChangedSql is the module's update template; its @ tokens are filled in
                        // the loop further down.
                        sql = sm.ChangedSql; //修改
                    }
                    else
                    {
                        // On insert there is no own row to exclude, so any existing row with the
                        // same code blocks the save.
                        if (SaveTableData.ModuleType == "StoSave")
                        {
                            dt = Irda.DataSetLoad(user.HostName, "SheetTable", "select top 1 * from FOT_Storage where StoCode='" + SqlValue(SaveTableData.TableData.StoCode) + "'").Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                context.Response.Write("{\"Status\":0, \"Msg\":\"仓库编号已存在\"}");
                                return;
                            }
                        }
                        if (SaveTableData.ModuleType == "PosSave")
                        {
                            dt = Irda.DataSetLoad(user.HostName, "SheetTable", "select top 1 * from FOT_Pos where PosCode='" + SqlValue(SaveTableData.TableData.PosCode) + "'").Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                context.Response.Write("{\"Status\":0, \"Msg\":\"门店编号已存在\"}");
                                return;
                            }
                        }
                        // RetFields and ShowFields are parallel arrays. A property whose name
                        // equals the part before the colon in RetFields[i] gets a fresh ID for the
                        // table named after the colon in ShowFields[i].
                        foreach (var p in ps)
                        {
                            for (int i = 0; i < sm.RetFields.Length; i++)
                            {
                                if (p.Name == sm.RetFields[i].ToString().Split(':')[0])
                                {
                                    p.SetValue(SaveTableData.TableData, Irda.GetTableID(user.HostName, sm.ShowFields[i].ToString().Split(':')[1]));
                                    // Only the first matching RetFields entry assigns an ID to a
                                    // given property.
                                    break;
                                }
                            }
                        }
                        // The insert template is Sql followed by WhereSql. It runs after ID
                        // assignment, so the new IDs are what gets substituted.
                        sql = sm.Sql + " " + sm.WhereSql;//获取新编号
                    }
                    // datasql is the read-back query returned as data after a save. For delete
                    // modules it is the usage check that blocks the delete when it finds rows.
                    datasql = sm.ChangedWhereSql;
                    foreach (var p in ps)
                    {
                        // HelpCode is transformed by HelpCode.getHelpCode for the executed
                        // statement only; datasql below receives the raw property value.
                        if (p.Name == "HelpCode")
                            sql = sql.Replace("@" + p.Name, SqlValue(HelpCode.getHelpCode(p.GetValue(SaveTableData.TableData).ToString())));
                        else
                            sql = sql.Replace("@" + p.Name, SqlValue(p.GetValue(SaveTableData.TableData).ToString()));
                        datasql = datasql.Replace("@" + p.Name, SqlValue(p.GetValue(SaveTableData.TableData).ToString()));
                    }
                    // Any remaining "@" means a template token had no matching property, so
                    // nothing executes. A substituted value that itself contains "@" also trips
                    // this check.
                    if (sql.IndexOf("@") >= 0)
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"缺少参数，请联系管理员！\"}");
                        return;
                    }
                    // Any ModuleType containing "Del" is treated as a delete. The template chosen
                    // by the probe above still applies.
                    if (SaveTableData.ModuleType.IndexOf("Del") >= 0)
                    {
                        // If the usage query returns a row, the record is reported as in use and
                        // the delete statement is not run.
                        dt = Irda.DataSetLoad(user.HostName, "TableData", datasql).Tables["TableData"];
                        if (dt.Rows.Count > 0)
                        {
                            strret = "{\"Status\":0, \"Msg\":\"数据已经被使用,不能删除\"}";
                        }
                        else
                        {
                            Irda.ExecuteSQL(user.HostName, sql);
                            strret = "{\"Status\":1, \"Msg\":\"删除成功\"}";
                        }
                    }
                    else
                    {
                        // Execution comes first so that the read-back through datasql returns the
                        // saved state, including IDs assigned on insert.
                        Irda.ExecuteSQL(user.HostName, sql);
                        dt = Irda.DataSetLoad(user.HostName, "TableData", datasql).Tables["TableData"];
                        // The DataTableToJson output is wrapped in [ ] to form the data array of
                        // the reply.
                        string data = Common.DataTableToJson(dt);
                        strret = "{\"Status\":1, \"Msg\":\"保存成功\",\"data\":[" + data + "]}";
                    }
                }
                catch (Exception ex)
                {
                    // Line breaks are removed from the message so it stays within one JSON string
                    // value in the reply.
                    Utils.WriteLog("AppWebService", ex.ToString());
                    strret = "{\"Status\":0, \"Msg\":\"系统异常,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}";
                }
            }
            // Early returns above write their own reply; every other path reaches this single
            // write.
            context.Response.Write(strret);
        }
        #endregion
        #region 获取单据列表
        public void getSheetlist(HttpContext context)
        {
            string strdata = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(strdata))
            {
                // Logs the raw request body before parsing, so a failing body is still recorded.
                Utils.WriteLog(strdata, "getSheetlist");
                try
                {
                    //转换成json对象
                    GetsheetHisList GetsheetHisListData = JsonConvert.DeserializeObject<GetsheetHisList>(strdata);
                    //判断是否只读取自己的单据
                    if (GetsheetHisListData.ModuleType == "CashAccList" && GetsheetHisListData.TeamID != 0) SetCashAccSheet(GetsheetHisListData);
                    // The property list is read after the CashAccList call above, so substitution
                    // sees the object as that call leaves it.
                    PropertyInfo[] ps = GetsheetHisListData.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);//获取类属性
                    IRDataAccess Irda = Common.GetDataAccess(server_ip);
                    SelectPopupType providerType = (SelectPopupType)Enum.Parse(typeof(SelectPopupType), GetsheetHisListData.ModuleType);
                    SelectModules sm = SelectModules.GetSelectModulesInfo(providerType, user);
                    string sql = sm.Sql + " " + sm.WhereSql;
                    // The "##" token is replaced by Key before the "@" tokens, so a Key value
                    // containing "@Name" text would itself be substituted in the loop.
                    sql = sql.Replace("##", SqlValue(GetsheetHisListData.Key));
                    foreach (var p in ps)
                    {
                        sql = sql.Replace("@" + p.Name, SqlValue(p.GetValue(GetsheetHisListData, null).ToString()));
                    }
                    //排序
                    int pageIndex = Convert.ToInt32(GetsheetHisListData.pageIndex);
                    // Convert.ToInt32 turns a null page value into 0. pageIndex 0 yields the range
                    // -19 to 0 for a page size of 20, which matches no rows.
                    int pageSize = Convert.ToInt32(GetsheetHisListData.pageSize);
                    // Paging window: rows are numbered in descending order of the field before the
                    // colon in RetFields[0], and COUNT(1) OVER() adds the unpaged total to every
                    // row as TotalCount. pageIndex 3 with pageSize 20 keeps rownumber 41 through
                    // 60.
                    sql = "SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY " + sm.RetFields[0].ToString().Split(':')[0] + " desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(" +
                        sql + ") tablename )a WHERE rownumber between ((" + pageIndex + "-1) * " + pageSize + ")+1 AND ((" +
                        pageIndex + ") * " + pageSize + ")";
                    // Leftover "#" or "@" rejects the request. The wrapped text starts with
                    // SELECT, so the "> 0" test on "@" catches the same cases as ">= 0" would.
                    if (sql.IndexOf("#") >= 0 || sql.IndexOf("@") > 0)
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"缺少参数！\"}");
                        return;
                    }
                    // The result table is named after ModuleType and fetched back by that same
                    // name.
                    DataTable dt = Irda.DataSetLoad(user.HostName, GetsheetHisListData.ModuleType ?? "", sql).Tables[GetsheetHisListData.ModuleType];
                    string data = "";
                    // An empty page produces "Data":[] in the reply.
                    if (dt.Rows.Count > 0)
                        data = Common.DataTableToJson(dt);
                    context.Response.Write("{\"Status\":1, \"Msg\":\"查询内容获取成功\", \"Data\":[" + data + "]}");
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log, while the client receives only the
                    // message with line breaks removed.
                    Utils.WriteLog("getSheetList,异常捕获：" + ex.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"查询内容失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
            else
                context.Response.Write("{\"Status\":0, \"Msg\":\"json参数不能为空\"}");
        }
        #endregion
        #region 获取单据详细信息
        /// <summary>
        /// Returns one record with its lines. ShowFields holds table names and RetFields holds the
        /// matching queries; the loaded DataSet has size definitions at index 0, the header (with
        /// StoID) at index 1 and the lines at index 2. Lines are reshaped either from wide F1..F20
        /// size columns or, for BRT_PosSheetDetail, from one row per size grouped by goods group
        /// and color. The remaining tables are then appended by name.
        /// </summary>
        public void getSheetDetail(HttpContext context)
        {
            string strdata = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(strdata))
            {
                try
                {
                    Utils.WriteLog(strdata, "getSheetDetail获取单据详细信息");
                    //转换成json对象
                    GetsheetHisDetail getsheetHisDetail = JsonConvert.DeserializeObject<GetsheetHisDetail>(strdata);
                    IRDataAccess Irda = Common.GetDataAccess(server_ip);
                    SelectPopupType providerType = (SelectPopupType)Enum.Parse(typeof(SelectPopupType), getsheetHisDetail.ModuleType);
                    SelectModules sm = SelectModules.GetSelectModulesInfo(providerType, user);
                    // Each query in RetFields has its "@" + sm.Sql token replaced by SheetID; here
                    // the module's Sql text serves as the placeholder name.
                    for (int i = 0; i < sm.ShowFields.Count(); i++)
                    {
                        sm.RetFields[i] = sm.RetFields[i].Replace("@" + sm.Sql, SqlValue(getsheetHisDetail.SheetID.ToString()));
                    }
                    // This overload loads one table per ShowFields/RetFields pair, so later code
                    // can index tables by position or by name.
                    DataSet ds = Irda.DataSetLoad(user.HostName,sm.ShowFields,sm.RetFields);
                    string detail = "";
                    // Sign multiplier for amounts. It stays 1 unless the POS branch below sets it
                    // from BusiTypeId.
                    int times = 1;
                    //盘点单据特殊处理-做损溢单时不能超过库存数量
                    if (sm.ShowFields[2] != "BRT_PosSheetDetail")
                    {
                        // Non-POS lines hold quantities in columns F1..F20, one per size position,
                        // and each line becomes one object with a SizeData array.
                        for (int i = 0; i < ds.Tables[2].Rows.Count; i++)
                        {
                            // Per line, loads the stock balance per color and size for this line's
                            // goods group in the header's store. ISNULL gives 0 where no stock row
                            // exists. This query runs once per line.
                            string dtsql = "select a.SizeID GSizeID,a.GSizeGID,a.ColorID,ISNULL(BalQuantity,0) BalQuantity from FGT_GoodsCode gc \r\n                            left join (select ColorID,GSizeGID,SizeID,GoodsID,ggs.ShowOrder,GoodsGroupID from FGT_Goods g cross join FGR_GoodsGroupSize ggs \r\n                            where GSizeGID=GroupID) a on gc.GoodsID=a.GoodsID and a.ShowOrder=gc.ShowOrder left join (select * from BP_JXC_New where StoID='" + ds.Tables[1].Rows[0]["StoID"] + "') new on gc.GCodeID=new.GCodeID where a.GoodsGroupID='" + ds.Tables[2].Rows[i]["GoodsGroupID"] + "'";
                            DataTable bpjxc = Irda.DataSetLoad(user.HostName, "BP_JXC_New", dtsql).Tables["BP_JXC_New"];
                            // Every column of the line is visited; size columns go into SizeData
                            // and the rest become plain fields.
                            int sizetimes = ds.Tables[2].Columns.Count;
                            detail = detail + "{";
                            string strSizeData = "";
                            for (int j = 0; j < sizetimes; j++)
                            {
                                string sizedata = "";
                                // A column named F1 to F20 is a size slot whose number k is
                                // matched against ShowOrder in the size table.
                                for (int k = 1; k < 21; k++)
                                {
                                    if ("F" + k == ds.Tables[2].Columns[j].ToString())
                                    {
                                        // Blank or zero size cells are left out of SizeData.
                                        if (ds.Tables[2].Rows[i][j].ToString() != "" && ds.Tables[2].Rows[i][j].ToString() != "0")
                                        {
                                            // Finds the size definition for this line's size group
                                            // at position k; the first match is used.
                                            DataRow[] sizerows = ds.Tables[0].Select("GroupID=" + ds.Tables[2].Rows[i]["SizeGroupID"] + "and ShowOrder='" + k + "'");
                                            sizedata = sizedata + "{\"SizeID\":\"" + sizerows[0]["SizeID"].ToString() + "\",";
                                            sizedata = sizedata + "\"SizeCode\":\"" + sizerows[0]["SizeCode"].ToString() + "\",";
                                            sizedata = sizedata + "\"SizeName\":\"" + sizerows[0]["SizeName"].ToString() + "\",";
                                            sizedata = sizedata + "\"ShowOrder\":\"F" + sizerows[0]["ShowOrder"].ToString() + "\",";

                                            // BalQuantity is the stock for this line's color and
                                            // size, or "0" when none is found.
                                            if (bpjxc.Rows.Count > 0)
                                            {
                                                DataRow[] bpjxcrow = bpjxc.Select("ColorID=" + ds.Tables[2].Rows[i]["ColorID"] + " and GSizeID=" + sizerows[0]["SizeID"]);
                                                if (bpjxcrow.Length > 0)
                                                {
                                                    DataRow bpjxcdr = bpjxcrow[0];
                                                    sizedata = sizedata + "\"BalQuantity\":\"" + Convert.ToInt32(bpjxcdr["BalQuantity"]) + "\",";
                                                }
                                                else
                                                    sizedata += "\"BalQuantity\":\"0\",";
                                            }
                                            else
                                                sizedata += "\"BalQuantity\":\"0\",";
                                            // The trailing comma after each size object is trimmed
                                            // when the array is closed.
                                            sizedata = sizedata + "\"Quantity\":\"" + ds.Tables[2].Rows[i][j] + "\"},";
                                            break;
                                        }
                                    }
                                }
                                // A non-size column with a non-blank, non-zero value becomes a
                                // plain field. Price is written after discount: Price 200 with
                                // Discount 80 gives 160.
                                if (sizedata == "" && ds.Tables[2].Rows[i][j].ToString() != "0" && ds.Tables[2].Rows[i][j].ToString()!= "")
                                {
                                    if (ds.Tables[2].Columns[j].ToString() == "Price")
                                        detail = detail + "\"" + ds.Tables[2].Columns[j] + "\":\"" + (Convert.ToDecimal(ds.Tables[2].Rows[i][j]) * Convert.ToDecimal(ds.Tables[2].Rows[i]["Discount"])/100) + "\",";
                                    else
                                        detail = detail + "\"" + ds.Tables[2].Columns[j] + "\":\"" + ds.Tables[2].Rows[i][j] + "\",";
                                }
                                else
                                {

                                    // Size columns, including skipped zero ones that contribute an
                                    // empty string, build up the SizeData text.
                                    strSizeData = strSizeData + sizedata;
                                }
                            }
                            // The last character dropped from detail is the comma after the line's
                            // last plain field, so each line is expected to write at least one
                            // plain field.
                            if (strSizeData.Length > 0)
                            {
                                strSizeData = "\"SizeData\":[" + strSizeData;
                                detail = detail.Substring(0, detail.Length - 1) + "," + strSizeData.Substring(0, strSizeData.Length - 1) + "]},";
                            }
                            else
                                detail = detail.Substring(0, detail.Length - 1) + ",\"SizeData\":[]},";
                        }
                        // Drops the comma after the last line object and wraps the lines as the
                        // Detail array.
                        if (detail.Length > 0)
                            detail = "\"Detail\":[" + detail.Substring(0, detail.Length - 1) + "]";
                        else
                            detail = "\"Detail\":[]";
                    }
                    else {
                        // A ",id," list records goods groups already written, so each group
                        // appears once even though its rows are spread through the table.
                        string checkedGroup = "";//已存在的商品组
                        DataTable dsDetail = ds.Tables[2];
                        string resultDetail = "\"Detail\":[";
                        // BusiTypeId "1" on the first line keeps signs as stored, and any other
                        // value flips them. Copying this into times flips header and payment
                        // amounts later too, so Quantity 2 with BusiTypeId 2 is returned as -2.
                        int resultDataisopen = dsDetail.Rows[0]["BusiTypeId"].ToString() == "1" ? 1 : -1;
                        times = resultDataisopen;
                        for (int i = 0; i < dsDetail.Rows.Count; i++)
                        {
                            string groupID = dsDetail.Rows[i]["GoodsGroupID"].ToString();
                            if (!checkedGroup.Contains("," + groupID + ","))
                            {
                                // Stock per goods code for this group in the header's store,
                                // loaded once per group.
                                string bpjxcSql = "select gc.GCodeID,new.BalQuantity from BP_JXC_New new left join FGT_GoodsCode gc on gc.GCodeID=new.GCodeID left join FGT_Goods g on g.GoodsID=gc.GoodsID where g.GoodsGroupID = '" + dsDetail.Rows[i]["GoodsGroupID"].ToString() + "' and StoID = '" + ds.Tables[1].Rows[0]["StoID"] + "'";
                                DataTable bPJXC = Irda.DataSetLoad(user.HostName, "BP_JXC_New", bpjxcSql).Tables["BP_JXC_New"];
                                checkedGroup = checkedGroup + "," + dsDetail.Rows[i]["GoodsGroupID"].ToString() + ",";
                                DataRow[] checkedRows = dsDetail.Select("GoodsGroupID="+ groupID);
                                // The group's rows are copied into their own table so that the
                                // color filter below only searches this group.
                                DataTable checkedTB = Common.RowsToTable(checkedRows);
                                resultDetail += "{\"GoodsGroupID\":\"" + groupID + "\",\"GoodsGroupName\":\"" + dsDetail.Rows[i]["GoodsGroupName"] + "\",\"SizeGroupID\":\""+dsDetail.Rows[i]["SizeGroupID"]+"\",\"MsgName1\":\"" + dsDetail.Rows[i]["MsgName1"] + "\",\"MsgName2\":\"" + dsDetail.Rows[i]["MsgName2"] + "\",\"MsgName3\":\"" + dsDetail.Rows[i]["MsgName3"] + "\",\"MsgName4\":\"" + dsDetail.Rows[i]["MsgName4"] + "\",\"MsgName5\":\"" + dsDetail.Rows[i]["MsgName5"] + "\"";
                                resultDetail = resultDetail + ",\"ColorData\":[";
                                string checkedcolor = "";
                                foreach (DataRow dr in checkedRows)
                                {
                                    // The same ",id," check makes each color appear once within
                                    // the group.
                                    if (!checkedcolor.Contains(","+ dr["ColorID"] + ","))
                                    {
                                        resultDetail += "{\"ColorID\":\"" + dr["ColorID"].ToString() + "\",\"ColorName\":\"" + dr["ColorName"].ToString() + "\"";

                                        checkedcolor = checkedcolor + "," + dr["ColorID"].ToString() + ",";
                                        DataRow[] sizesRow = checkedTB.Select("ColorID=" + dr["ColorID"].ToString());
                                        resultDetail += ",\"SizeData\":[";
                                        foreach (DataRow row in sizesRow)
                                        {
                                            DataRow[] bPJXCRow = bPJXC.Select("GCodeID=" + row["GCodeID"].ToString());
                                            // Size details come from the size table by GSizeID,
                                            // and the first match is used.
                                            DataRow sizerow = ds.Tables[0].Select("SizeID='" + row["GSizeID"] + "'")[0];
                                            // Without a stock row, BalQuantity is 0 and the
                                            // BalCost fields are quoted strings. With one, those
                                            // fields are written unquoted as numbers.
                                            if (bPJXCRow.Count() == 0) {
                                                resultDetail += "{\"SizeID\":" + sizerow["SizeID"].ToString() + ",\"SizeCode\":\"" + sizerow["SizeCode"].ToString() + "\",\"SizeName\":\"" + sizerow["SizeName"].ToString() + "\",\"ShowOrder\":\"F" + sizerow["ShowOrder"].ToString()+ "\",\"GCodeID\":" + row["GCodeID"].ToString() + ",\"Discount\":" + row["Discount"].ToString() + ",\"BalQuantity\":" + 0 + ",\"BalCostQuantity\":\"" + row["BalCostQuantity"].ToString() + "\",\"BalCostPrice\":\"" + row["BalCostPrice"].ToString() + "\",\"BalCostAmount\":\"" + row["BalCostAmount"].ToString() + "\",\"Quantity\":" + (Convert.ToDecimal(row["Quantity"])*resultDataisopen).ToString() + ",\"Amount\":" + (Convert.ToDecimal(row["Amount"]) * resultDataisopen).ToString() + ",\"Price\":" + row["Price"].ToString() + "},";
                                            }
                                            else {
                                                resultDetail += "{\"SizeID\":" + sizerow["SizeID"].ToString() + ",\"SizeCode\":\"" + sizerow["SizeCode"].ToString() + "\",\"SizeName\":\"" + sizerow["SizeName"].ToString() + "\",\"ShowOrder\":\"F" + sizerow["ShowOrder"].ToString() + "\",\"GCodeID\":" + row["GCodeID"].ToString() + ",\"Discount\":" + row["Discount"].ToString() + ",\"BalQuantity\":" + Convert.ToInt32(bPJXCRow[0]["BalQuantity"]) + ",\"BalCostQuantity\":" + row["BalCostQuantity"].ToString() + ",\"BalCostPrice\":" + row["BalCostPrice"].ToString() + ",\"BalCostAmount\":" + row["BalCostAmount"].ToString() + ",\"Quantity\":" + (Convert.ToDecimal(row["Quantity"]) * resultDataisopen).ToString() + ",\"Amount\":" + (Convert.ToDecimal(row["Amount"]) * resultDataisopen).ToString() + ",\"Price\":" + row["Price"].ToString() + "},";
                                            }

                                        }
                                        // Drops the trailing comma, then closes the SizeData array
                                        // and the color object.
                                        resultDetail = resultDetail.Substring(0, resultDetail.Length - 1) + "]},";
                                    }
                                }
                                // Drops the trailing comma, then closes the ColorData array and
                                // the group object.
                                resultDetail = resultDetail.Substring(0, resultDetail.Length - 1) + "]},";
                            }
                        }
                        // Drops the comma after the last group and closes the Detail array.
                        resultDetail = resultDetail.Substring(0, resultDetail.Length - 1) + "]";
                        detail = resultDetail;
                    }
                    // Table 0 is only used to look up sizes, and table 2 has already been rendered
                    // as Detail, so the loop starts at 1 and skips 2.
                    for (int i = 1; i < sm.ShowFields.Count(); i++)
                    {
                        if (i != 2)
                        {
                            // Only the first header row is written, and its amount fields are
                            // multiplied by times.
                            if (sm.ShowFields[i] == "BRT_PosSheet")
                            {
                                DataTable BRT_PosSheet = ds.Tables["BRT_PosSheet"];
                                detail = detail + ",\"" + sm.ShowFields[i] + "\":[{\"PosID\":\"" + BRT_PosSheet.Rows[0]["PosID"].ToString() + "\",\"PosName\":\"" + BRT_PosSheet.Rows[0]["PosName"].ToString() + "\",\"TeamID\":\"" + BRT_PosSheet.Rows[0]["TeamID"].ToString() + "\",\"TeamName\":\"" + BRT_PosSheet.Rows[0]["TeamName"].ToString() + "\",\"SheetCode\":\"" + BRT_PosSheet.Rows[0]["SheetCode"].ToString() + "\",\"StatusID\":\"" + BRT_PosSheet.Rows[0]["StatusID"].ToString() + "\",\"PosWorkID\":\"" + BRT_PosSheet.Rows[0]["PosWorkID"].ToString() + "\",\"StatusName\":\"" + BRT_PosSheet.Rows[0]["StatusName"].ToString() + "\",\"GuideUserID\":\"" + BRT_PosSheet.Rows[0]["GuideUserID"].ToString() + "\",\"GuideUserName\":\"" + BRT_PosSheet.Rows[0]["GuideUserName"].ToString() + "\",\"MakerID\":\"" + BRT_PosSheet.Rows[0]["MakerID"].ToString() + "\",\"maker\":\"" + BRT_PosSheet.Rows[0]["maker"].ToString() + "\",\"AuditorID\":\"" + BRT_PosSheet.Rows[0]["AuditorID"].ToString() + "\",\"auditor\":\"" + BRT_PosSheet.Rows[0]["auditor"].ToString() + "\",\"SheetDate\":\"" + BRT_PosSheet.Rows[0]["SheetDate"].ToString() + "\",\"SheetType\":\""+ BRT_PosSheet.Rows[0]["SheetType"].ToString() + "\",\"BusiTypeId\":\"" + BRT_PosSheet.Rows[0]["BusiTypeId"].ToString() + "\",\"Quantity\":\"" + (Convert.ToDecimal(BRT_PosSheet.Rows[0]["Quantity"])*times).ToString() + "\",\"RefAmount\":\"" + (Convert.ToDecimal(BRT_PosSheet.Rows[0]["RefAmount"]) * times).ToString() + "\",\"DiscAmount\":\"" + (Convert.ToDecimal(BRT_PosSheet.Rows[0]["DiscAmount"]) * times).ToString() + "\",\"Amount\":\"" + (Convert.ToDecimal(BRT_PosSheet.Rows[0]["Amount"]) * times).ToString() + "\",\"VIPID\":\"" + BRT_PosSheet.Rows[0]["VIPID"].ToString() + "\",\"CardID\":\"" + BRT_PosSheet.Rows[0]["CardID"].ToString() + "\",\"VIPCode\":\"" + BRT_PosSheet.Rows[0]["VIPCode"].ToString() + "\",\"VIPName\":\"" + BRT_PosSheet.Rows[0]["VIPName"].ToString() + "\",\"Rate\":\"" + BRT_PosSheet.Rows[0]["Rate"].ToString() + "\",\"PointsSum\":\"" + BRT_PosSheet.Rows[0]["PointsSum"].ToString() + "\",\"Point\":\"" + BRT_PosSheet.Rows[0]["Point"].ToString() + "\",\"VCID\":\"" + BRT_PosSheet.Rows[0]["VCID"].ToString() + "\",\"VCCode\":\"" + BRT_PosSheet.Rows[0]["VCCode"].ToString() + "\",\"SerialNum\":\"" + BRT_PosSheet.Rows[0]["SerialNum"].ToString() + "\",\"ClientName\":\"" + BRT_PosSheet.Rows[0]["ClientName"].ToString() + "\",\"AddBalance\":\"" + BRT_PosSheet.Rows[0]["AddBalance"].ToString() + "\",\"Balance\":\"" + BRT_PosSheet.Rows[0]["Balance"].ToString() + "\",\"StoID\":\"" + BRT_PosSheet.Rows[0]["StoID"].ToString() + "\",\"SheetID\":\"" + BRT_PosSheet.Rows[0]["SheetID"].ToString() + "\",\"AccDate\":\"" + BRT_PosSheet.Rows[0]["AccDate"].ToString() + "\",\"Remark\":\"" + BRT_PosSheet.Rows[0]["Remark"].ToString() + "\"}]";
                            }
                            else if (sm.ShowFields[i] == "BRT_PosSheetPay")
                            {
                                // Every payment row is written, and its money and points fields
                                // are multiplied by times.
                                DataTable BRT_PosSheetPay = ds.Tables["BRT_PosSheetPay"];
                                detail = detail + ",\"" + sm.ShowFields[i] +"\":[";
                                if (BRT_PosSheetPay.Rows.Count > 0)
                                {
                                    for (int j = 0; j < BRT_PosSheetPay.Rows.Count; j++)
                                    {
                                        detail =detail+ "{\"PaymentID\":\"" + BRT_PosSheetPay.Rows[j]["PaymentID"].ToString() + "\",\"PaymentName\":\"" + BRT_PosSheetPay.Rows[j]["PaymentName"].ToString() + "\",\"IsCredit\":\"" + BRT_PosSheetPay.Rows[j]["IsCredit"].ToString() + "\",\"PayAmount\":\"" + (Convert.ToDecimal(BRT_PosSheetPay.Rows[j]["PayAmount"]) * times).ToString() + "\",\"ISNoChange\":\"" + BRT_PosSheetPay.Rows[j]["ISNoChange"].ToString() + "\",\"ChangeAmount\":\"" + (Convert.ToDecimal(BRT_PosSheetPay.Rows[j]["ChangeAmount"]) * times).ToString() + "\",\"NoChangeAmount\":\"" + (Convert.ToDecimal(BRT_PosSheetPay.Rows[j]["NoChangeAmount"]) * times).ToString() + "\",\"ShowOrder\":\"" +BRT_PosSheetPay.Rows[j]["ShowOrder"].ToString() + "\",\"Points\":\"" + (Convert.ToDecimal(BRT_PosSheetPay.Rows[j]["Points"]) * times).ToString() + "\",\"VCSerialNum\":\"" + BRT_PosSheetPay.Rows[j]["VCSerialNum"].ToString() + "\",\"PaymentType\":\"" + BRT_PosSheetPay.Rows[j]["PaymentType"].ToString() + "\",\"Param1\":\"" + BRT_PosSheetPay.Rows[j]["Param1"].ToString() + "\",\"Param2\":\"" + BRT_PosSheetPay.Rows[j]["Param2"].ToString() + "\"},";
                                    }
                                    detail = detail.Substring(0, detail.Length - 1) + "]";
                                }
                                else {
                                    // No payment rows yields an empty array.
                                    detail = detail + "]";
                                }
                            } 
                            else
                            {
                                DataTable dtResult = ds.Tables[sm.ShowFields[i]];
                                // When nothing has been written yet, the table is added without a
                                // leading comma or extra brackets; otherwise the DataTableToJson
                                // output is wrapped in [ ].
                                if(detail =="")
                                    detail = detail + "\"" + sm.ShowFields[i] + "\":" + Common.DataTableToJson(ds.Tables[sm.ShowFields[i]]);
                                else
                                    detail = detail + ",\"" + sm.ShowFields[i] + "\":[" + Common.DataTableToJson(ds.Tables[sm.ShowFields[i]]) + "]";
                            }
                        }
                    }
                    // The accumulated name-value pairs are wrapped in the Data object of the
                    // reply.
                    context.Response.Write("{\"Status\":1, \"Msg\":\"单据详细信息获取结果\",\"Data\":{" + detail + "}}");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("getSheetDetail,异常捕获：" + ex.ToString(), "异常处理");
                    // As in the other actions, line breaks are removed so the message fits one
                    // JSON string.
                    context.Response.Write("{\"Status\":0, \"Msg\":\"查询内容失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n","") + "\"}");
                }
            }
            else
                context.Response.Write("{\"Status\":0, \"Msg\":\"json参数不能为空\"}");
        }
        #endregion
    }
}
