/*
 * Serves a handheld scanning client through one entry point: it reads a JSON body, picks an action
 * by ModuleType and writes a JSON reply built by string concatenation. The actions cover a
 * per-user barcode list, lookups for sheet types, storages and range filters, and the life of an
 * inventory adjustment sheet: find or create it, scan into it, read its lines, submit, revoke,
 * post, reverse and cancel. Each action builds SQL text and runs it through one data access object
 * against the current user's host. EscapeSql shapes quoted string values and SqlNumber shapes
 * integer values before they go into that text.
 */
using AppWebService.Comm;
using AppWebService.Model;
using Newtonsoft.Json;
using RemotingUtility;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web;

namespace AppWebService
{
    public partial class AppWebService : IHttpHandler
    {
        /// <summary>
        /// ScanSaveSearch 手持 扫描保存搜索模块
        /// </summary>
        /// <param name="context"></param>
        public void ScanSaveSearch(HttpContext context)
        {
            // Reads the whole request body as text. An empty body skips every action, and because
            // the emptiness check below has no else branch, the response is then left empty.
            string postData = new StreamReader(context.Request.InputStream).ReadToEnd();
            Utils.WriteLog(postData, "ScanSaveSearch");
            // The data access object is created before the body is checked. Every query below
            // passes user.HostName to it, so all actions run against the current user's host.
            IRDataAccess dac = Common.GetDataAccess(server_ip);
            if (!string.IsNullOrEmpty(postData))
            {
                // Any exception in deserializing or in an action is caught at the bottom and
                // becomes a Status 0 reply. This includes FormatException or OverflowException
                // from SqlNumber on bad numeric input, and index errors on missing rows.
                try
                {
                    // sql starts empty and only some actions fill it.
                    string sql = "";
                    // The same model fields carry different meanings per action. For most
                    // inventory actions RangeID holds the sheet id. SheetType holds a date pair in
                    // SearchBST_InventoryAdjustSheet and a mode flag in the getInventoryData
                    // cases. StoID is a lookup selector in GetRangeInfo.
                    ScanInfo model = JsonConvert.DeserializeObject<ScanInfo>(postData);
                    // A ModuleType that matches no case writes no reply at all.
                    switch (model.ModuleType)
                    {
                        #region  扫描保存搜索
                        case "DelBarCode"://删除扫描条码
                            // Only this user's uncommitted rows (IsCommit=0) are deleted, so a
                            // barcode already committed stays. The boolean from ExecuteSQL picks
                            // the reply.
                            sql = string.Format("delete ScanBarCodeInfo where UserId='{0}' and BarCode='{1}' and IsCommit=0", user.UserID, EscapeSql(model.BarCode));
                            if (dac.ExecuteSQL(user.HostName, sql))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"删除成功\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"删除失败\"}");
                            break;
                        case "SaveBarCode"://保存扫描条码
                            // Parameter names and values are two parallel lists matched by
                            // position and passed to sp_SaveBarCode. The barcode goes in as a
                            // parameter value, not through EscapeSql.
                            ArrayList parNames = new ArrayList();
                            ArrayList parValues = new ArrayList();
                            parNames.Add("UserID");
                            parValues.Add(user.UserID);
                            parNames.Add("BarCode");
                            parValues.Add(model.BarCode);
                            DataTable saved = dac.LoadSP(user.HostName, "ScanBarCodeInfo", "sp_SaveBarCode", parNames, parValues);
                            // The first row the procedure returns is echoed back to the client. No
                            // row means failure.
                            if (saved.Rows.Count > 0)
                            {
                                DataRow savedRow = saved.Rows[0];
                                context.Response.Write("{\"Status\":1, \"Msg\":\"条码保存成功\", \"GoodsGroupName\":\"" + savedRow["GoodsGroupName"].ToString() + "\", \"BarCode\":\"" + savedRow["BarCode"].ToString() + "\", \"Num\":\"" + savedRow["Num"].ToString() + "\", \"ColorName\":\"" + savedRow["ColorName"].ToString() + "\", \"SizeName\":\"" + savedRow["SizeName"].ToString() + "\", \"ID\":\"" + savedRow["ID"].ToString() + "\"}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"条码保存失败\"}");
                            break;
                        case "ClearBarCode"://清除扫描条码
                            // Clears this user's whole uncommitted list in one statement;
                            // committed rows are kept.
                            sql = "delete ScanBarCodeInfo where UserId='" + user.UserID + "' and IsCommit=0";
                            if (dac.ExecuteSQL(user.HostName, sql))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"清除成功\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"清除失败\"}");
                            break;
                        case "UpdateBarCodeNum"://变更扫描条码数量
                            // Sets Num to the given value rather than adding to it, and refreshes
                            // CreateDate. Num's ToString text is placed unquoted as {2}.
                            sql = string.Format("update ScanBarCodeInfo set Num={2},CreateDate=GETDATE() where UserId='{0}' and BarCode='{1}' and IsCommit=0", user.UserID, EscapeSql(model.BarCode), model.Num.ToString());
                            if (dac.ExecuteSQL(user.HostName, sql))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"变更成功\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"变更失败\"}");
                            break;
                        case "CommitBarCode"://提交扫描条码
                            // Moves every uncommitted row of this user to committed in one
                            // statement and stamps the chosen sheet type, storage and remark on
                            // all of them. After this, DelBarCode, ClearBarCode and
                            // UpdateBarCodeNum no longer touch those rows.
                            sql = string.Format("update ScanBarCodeInfo set IsCommit=1,SheetType='{1}',StoID='{2}',CreateDate=GETDATE(),Remark='{3}' where UserId='{0}' and IsCommit=0", user.UserID, EscapeSql(model.SheetType), EscapeSql(model.StoID), EscapeSql(model.Remark));
                            if (dac.ExecuteSQL(user.HostName, sql))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"提交成功\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"提交失败\"}");
                            break;
                        case "GetSheetAndSto"://获取单据类型和库区类型
                            // Runs two queries in one call, loaded into tables SheetType and
                            // StoInfo in that order. Sheet types are app-enabled BD_SheetType rows
                            // the user may use through a role or directly. The function id is '11'
                            // followed by the type ID, so ID 5 matches FuncID '115'. DISTINCT over
                            // the UNION ALL drops types granted both ways. Storages must be
                            // assigned to the user and belong to the user's location; here {0} is
                            // LocationID and {1} is UserID.
                            DataSet sheetAndSto = dac.DataSetLoad(user.HostName, new string[] { "SheetType", "StoInfo" }, new string[]{ string.Format(@"select distinct * from (select ID,Name,ismultSto from BD_SheetType a inner join FOR_RoleFunction b on '11'+convert(varchar(20), ID) = b.FuncID
                                    inner join FOR_UserRole c on c.RoleID=b.RoleID where appusing=1 and (c.UserID='{0}') union all select ID,Name,ismultSto from 
                                    BD_SheetType a inner join FOR_UserFunction b on '11'+convert(varchar(20), ID) = b.FuncID where appusing=1 and (b.UserID='{0}'))a", user.UserID),
                                string.Format("select StoID,StoCode+'—'+StoName AS StoName from FOT_Storage where StoID in (select StoID from FOR_UserStorage where UserID='{1}') and StoID in (select StoID from FOR_LocationStorage where LocID ='{0}')", user.LocationID, user.UserID)});
                            // Each list is built as comma-joined JSON objects and then wrapped in
                            // brackets, so a query with no rows yields "[]".
                            string sheetList = "";
                            string stoList = "";
                            if (sheetAndSto.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr1 in sheetAndSto.Tables[0].Rows)
                                {
                                    sheetList = sheetList + (sheetList.Length > 0 ? "," : "") + "{\"name\":\"" + dr1["Name"].ToString() + "\",\"value\":\"" + dr1["ID"].ToString() + "\",\"ismultSto\":\"" + dr1["ismultSto"].ToString()+ "\"}";
                                }
                            }
                            if (sheetAndSto.Tables[1].Rows.Count > 0)
                            {
                                foreach (DataRow dr1 in sheetAndSto.Tables[1].Rows)
                                {
                                    // Every storage is sent with isselect 0.
                                    stoList = stoList + (stoList.Length > 0 ? "," : "") + "{\"name\":\"" + dr1["StoName"].ToString() + "\",\"value\":\"" + dr1["StoID"].ToString() + "\",\"isselect\":0}";
                                }
                            }
                            sheetList = "[" + sheetList + "]";
                            stoList = "[" + stoList + "]";
                            if (sql == "" || dac.ExecuteSQL(user.HostName, sql))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"信息获取成功\",\"SheetList\":" + sheetList + ",\"StoList\":" + stoList + "}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"信息获取失败\"}");
                            break;
                        case "SearchBST_InventoryAdjustSheet"://根据日期查询BST_InventoryAdjustSheet
                            // SheetType carries the start and end dates separated by a comma. A
                            // value with no comma makes dates[1] throw, and the catch then replies
                            // with Status 0.
                            var dates = model.SheetType.Split(',');
                            // One batch returns three result sets. The first is a page of sheets
                            // in the user's storages, newest SheetID first. The second is a page
                            // of distinct sheet and status pairs this user has in ScanContext. The
                            // third is the total count of matching sheets. Paging keeps rows
                            // PageSize*(PageIndex-1)+1 through PageIndex*PageSize; for example,
                            // PageIndex 2 and PageSize 10 give rows 11 to 20.
                            string sql1 = string.Format(@"SELECT * FROM (Select ROW_NUMBER() OVER(ORDER BY SheetID desc) AS RowNum,* from (SELECT * FROM V_SearchBST_InventoryAdjustSheet WHERE SheetDate 
                            between '{0}' and '{1}' AND StoID IN (SELECT StoID FROM FOR_UserStorage WHERE UserID={4}))a) AS t WHERE RowNum BETWEEN({3} * ({2} - 1)) + 1 AND {2} * {3};
                            SELECT * FROM (Select ROW_NUMBER() OVER(ORDER BY SheetID desc) AS RowNum,* from (SELECT distinct SheetID,a.StatusID FROM ScanContext a inner join V_SearchBST_InventoryAdjustSheet b 
                            on a.TZSheetID=b.SheetID WHERE SheetDate between '{0}' and '{1}' and a.MakerID={4} AND StoID IN (SELECT StoID FROM FOR_UserStorage WHERE UserID={4}))a) AS t WHERE 
                            RowNum BETWEEN({3} * ({2} - 1)) + 1 AND {2} * {3};
                            SELECT count(1) a FROM V_SearchBST_InventoryAdjustSheet WHERE SheetDate between '{0}' and '{1}' AND StoID IN (SELECT StoID FROM FOR_UserStorage WHERE UserID={4})", EscapeSql(dates[0]), EscapeSql(dates[1]),
                            model.PageIndex, model.PageSize, user.UserID);
                            DataSet ds = dac.DataSetLoad(user.HostName, "ScanContext", sql1);
                            string sheets = "";
                            foreach (DataRow sheet in ds.Tables[0].Rows)
                            {
                                string statusName = sheet["StatusName"].ToString();
                                string statusID = sheet["StatusID"].ToString();
                                // A sheet whose status name is "活动" is shown as "已提交" with status
                                // id 8 when the user's ScanContext pairs include that SheetID with
                                // StatusID 1. All other statuses pass through unchanged.
                                if (statusName == "活动")
                                {
                                    foreach(DataRow scanned in ds.Tables[1].Rows)
                                    {
                                        if (scanned["StatusID"].ToString() == "1" && sheet["SheetID"].ToString() == scanned["SheetID"].ToString())
                                        {
                                            statusName = "已提交";
                                            statusID = "8";
                                        }
                                    }
                                }
                                // An empty AppType is sent as "0".
                                sheets = sheets + (sheets.Length > 0 ? "," : "") + "{\"SheetID\":\"" + sheet["SheetID"].ToString() + "\",\"MakerName\":\"" + sheet["MakerName"].ToString() + "\",\"SheetCode\":\"" + sheet["SheetCode"].ToString() + "\",\"RT1\":\"" + sheet["RT1"].ToString() + "\",\"RT2\":\"" + sheet["RT2"].ToString() + "\",\"RangeType\":\"" + sheet["RangeType"].ToString() + "\",\"LockDate\":\"" + sheet["LockDate"].ToString() + "\",\"StoID\":\"" + sheet["StoID"].ToString() + "\",\"StoName\":\"" + sheet["StoName"].ToString() + "\",\"SheetDate\":\"" + sheet["SheetDate"].ToString() + "\",\"StatusName\":\"" + statusName + "\",\"StatusID\":\"" + statusID + "\",\"AppType\":\"" + (sheet["AppType"].ToString() == "" ? "0" : sheet["AppType"].ToString()) + "\"}";
                            }
                            // total is read from the third result set only when the page has rows.
                            // An empty page reports total 0 without reading it.
                            if (ds.Tables[0].Rows.Count > 0)
                                context.Response.Write("{\"Status\":1, \"Msg\":\"信息获取成功\",\"Data\":[" + sheets + "],\"total\":" + ds.Tables[2].Rows[0][0] + "}");
                            else
                                context.Response.Write("{\"Status\":1, \"Msg\":\"信息获取成功\",\"Data\":[],\"total\":0}");
                            break;
                        case "GetRangeInfo":
                            string range = "";
                            // The search text arrives in BarCode. It is escaped once here because
                            // it is pasted into every LIKE pattern below.
                            model.BarCode = EscapeSql(model.BarCode);
                            // StoID picks which lookup table to search, "1" through "14". Each
                            // query returns ID, Code, Name and HelpCode for rows not deleted whose
                            // HelpCode, name or code contains the text. Any other StoID leaves
                            // range empty and gets the failure reply.
                            switch (model.StoID)
                            {
                                case "1":
                                    // Brands are limited to those assigned to this user through
                                    // FOR_UserBrand.
                                    range = "Select ID,Code,Name,HelpCode,IsDeleted from FGD_Brand where  ID in (select braid from FOR_UserBrand where UserID='" + user.UserID + "') and IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "2":
                                    // Related units of CSTypeID 2 or 3, unlocked and not deleted,
                                    // that belong to the user's location or are shared by any
                                    // location in the user's organization.
                                    range = "Select RelID ID, RelCode Code, RelName Name, HelpCode,0 IsDeleted from FOT_RelatedUnit where IsLocked = 0 and IsDeleted = 0 and(CSTypeID = 2 or CSTypeID = 3) and(LocID = '" + user.LocationID + "' or(IsShare = 1 and LocID in (select LocID from FOT_Location where OrgID = " + user.OrganizationID + "))) and (HelpCode like '%" + model.BarCode + "%' or RelName like '%" + model.BarCode + "%' or RelCode like '%" + model.BarCode + "%')";
                                    break;
                                case "3":
                                    range = "Select ID,Code,Name,HelpCode,IsDeleted from FGD_BrandBigType where IsDeleted = 0  and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "4":
                                    range = "Select ID,Code,Name,HelpCode,IsDeleted from FGD_BrandMidType where IsDeleted = 0  and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "5":
                                    range = "Select ID,Code,Name,HelpCode,IsDeleted from FGD_BrandSmallType where IsDeleted = 0  and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "6":
                                    range = "Select ID,Code,Name,HelpCode,0 IsDeleted from FGD_SeriesType where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "7":
                                    range = "Select ID,Code,Name,HelpCode,0 IsDeleted from FGD_GoodsProperty3 where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "8":
                                    range = "Select ID,Code,Name,HelpCode,0 IsDeleted from FGD_GoodsProperty1 where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "9":
                                    range = "Select ID,Code,Name,HelpCode,0 IsDeleted from FGD_GoodsProperty2 where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "10":
                                    range = "select ID,Code,Name,StoID,HelpCode,0 IsDeleted from FOD_Warehouse where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "11":
                                    range = "Select ID,Code,Name,HelpCode from FGT_Fabric where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "12":
                                    range = "Select ID,Code,Name,HelpCode from FGD_DecadeType where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "13":
                                    range = "Select ID,Code,Name,HelpCode from FGD_SeasonType where IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                                case "14":
                                    range = "select ID,Code,Name,HelpCode from BD_Dict where TypeCode = '5080002' and IsDeleted = 0 and (HelpCode like '%" + model.BarCode + "%' or Name like '%" + model.BarCode + "%' or Code like '%" + model.BarCode + "%')";
                                    break;
                            }
                            if (range != "")
                            {
                                // The count runs over the unpaged query, so total reflects all
                                // matches, not just this page.
                                int Count = (int)dac.GetFieldValue(user.HostName, string.Format("select count(1) from (" + range + ")a"));
                                // The same query is wrapped in ROW_NUMBER ordered by ID and paged.
                                // PageIndex 1 and PageSize 15 give rows 1 to 15.
                                range = "SELECT * FROM (Select ROW_NUMBER() OVER(ORDER BY ID) AS RowNum,* from (" + range + ")a) AS t WHERE RowNum BETWEEN(" + model.PageSize + " * (" + model.PageIndex + " - 1)) + 1 AND " + model.PageSize + " *" + model.PageIndex;
                                DataSet ds2 = dac.DataSetLoad(user.HostName, "StoInfo", range);
                                string rangeList = "";
                                if (ds2.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr1 in ds2.Tables[0].Rows)
                                    {
                                        // Every match is sent with isselected 0.
                                        rangeList = rangeList + (rangeList.Length > 0 ? "," : "") + "{\"name\":\"" + dr1["Name"].ToString() + "\",\"value\":\"" + dr1["ID"].ToString() + "\",\"isselected\":0}";
                                    }
                                }
                                rangeList = "[" + rangeList + "]";
                                if (sql == "" || dac.ExecuteSQL(user.HostName, sql))
                                    context.Response.Write("{\"Status\":1, \"Msg\":\"信息获取成功\",\"Data\":" + rangeList + ",\"total\":" + Count + "}");
                                else
                                    context.Response.Write("{\"Status\":0, \"Msg\":\"信息获取失败\"}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"信息获取失败\"}");
                            break;
                        case "getInventorySheet": 
                            string range1 = "";
                            // Builds a comma list of range type ids, each passed through SqlNumber
                            // so a non-integer throws. For example, TypeIDs 3 and 7 give "3,7".
                            foreach (RangeInfo rang in model.RangeData)
                            {
                                range1 += range1 == "" ? SqlNumber(rang.TypeID) : "," + SqlNumber(rang.TypeID);
                            }
                            // An empty list becomes "0" so the IN clause below stays valid SQL.
                            range1 = range1 !=""? range1:"0";
                            // Looks for the newest sheet (largest SheetID) for this storage that
                            // meets four conditions. It is not cancelled (StatusID 2, which
                            // ClearSheet sets). It is dated after the storage's latest stock lock.
                            // Its RangeType text is "RangeID,0", the form SaveInventory writes.
                            // And either RangeID is 0, which skips the type filter, or the sheet
                            // has a BST_InventoryAdjustRange1 row for one of the listed types.
                            string sql3 = @"select MAX(SheetID) SheetID from BST_InventoryAdjustSheet a join (select StoID,MAX(LockDate) LockDate from FOT_LockStock group by StoID) b on a.DefaultStoID = b.StoID and a.SheetDate > b.LockDate where a.StatusID != 2 and a.RangeType = '" + SqlNumber(model.RangeID) + @",0' and a.DefaultStoID = " + SqlNumber(model.StoID) + @" and(" + SqlNumber(model.RangeID) + @"=0 OR SheetID in (select SheetID from BST_InventoryAdjustRange1 where TypeID in ("+ range1 +")))";
                            DataTable dt1 = dac.DataSetLoad(user.HostName, "InventorySheet", sql3).Tables["InventorySheet"];
                            if (dt1.Rows.Count > 0)
                            {
                                // Reloads display fields for the found sheet from the view.
                                // LockInfo joins the lock date and storage name with '-'.
                                dt1 = dac.DataSetLoad(user.HostName, "InventoryDetail", "select SheetID,SheetCode,SheetDate,LockDate+'-'+StoName LockInfo,RangeType,StatusID,StatusName,AppType from V_SearchBST_InventoryAdjustSheet where SheetID= " + dt1.Rows[0]["SheetID"].ToString()).Tables["InventoryDetail"];
                                context.Response.Write("{\"Status\":1, \"Msg\":\"查询盘点调整单成功\",\"existsed\":1,\"SheetID\":" + dt1.Rows[0]["SheetID"].ToString() + ",\"SheetCode\":\"" + dt1.Rows[0]["SheetCode"].ToString() + "\",\"SheetDate\":\"" + dt1.Rows[0]["SheetDate"].ToString() + "\",\"LockInfo\":\"" + dt1.Rows[0]["LockInfo"].ToString() + "\",\"RangeType\":\"" + dt1.Rows[0]["RangeType"].ToString() + "\",\"StatusID\":\"" + dt1.Rows[0]["StatusID"].ToString() + "\",\"StatusName\":\"" + dt1.Rows[0]["StatusName"].ToString() + "\",\"AppType\":\"" + dt1.Rows[0]["AppType"].ToString() + "\"}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"查询盘点调整单失败\",\"SheetID\":0,\"existsed\":0}");
                            break;
                        case "SaveInventory":
                            // GetSerialNumber's result is read as comma-separated text: the first
                            // part becomes the new SheetID and the second the SheetCode.
                            var serial = dac.GetSerialNumber(user.HostName, Convert.ToInt32(user.LocationID), "BST_InventoryAdjustSheet").ToString();
                            string[] ids = serial.Split(',');
                            string sheetId = ids[0], sheetCode = ids[1];
                            // Fetches the storage's latest lock date, formatted with style 120,
                            // and its latest lock sheet id.
                            DataTable lockInfo = dac.DataSetLoad(user.HostName, "LockInfo", "select CONVERT(varchar(100), MAX(LockDate), 120) LockDate,MAX(SheetID) SheetID from FOT_LockSheet where StoID=" + SqlNumber(model.StoID)).Tables["LockInfo"];
                            // An aggregate without GROUP BY always returns one row. A storage with
                            // no lock sheet therefore shows up as a null SheetID, not an empty
                            // table, and that case asks the user to do the stock lock first.
                            if (lockInfo.Rows.Count > 0 && lockInfo.Rows[0]["SheetID"] != DBNull.Value)
                            {
                                DateTime sheetDate = DateTime.Now;
                                // The new sheet gets status 0 and AppType 1. It stores RangeType
                                // as "RangeID,0", the text getInventorySheet matches, and links to
                                // the lock sheet found above. SheetDate is written as a date only.
                                sql = string.Format(@"insert into BST_InventoryAdjustSheet(SheetID, SheetCode, SheetDate, MakerID, SheetLocID, DefaultStoID, StatusID, RangeType,LockSheetID,AppType)
                                values({0},'{1}','{2}' ,{3},{4},{5},0 ,'{6},0',{7},1)", sheetId, sheetCode, sheetDate.ToString("yyyy-MM-dd"), user.UserID, user.LocationID, SqlNumber(model.StoID), SqlNumber(model.RangeID), lockInfo.Rows[0]["SheetID"].ToString());
                                string details = "";
                                foreach (RangeInfo rang in model.RangeData)
                                {
                                    // Builds one multi-row insert. The first type adds the
                                    // ";insert ... values" prefix, and later types add a comma.
                                    // Sheet 900 with types 3 and 7 gives ";insert
                                    // ...values(900,3),(900,7)". An empty RangeData adds no
                                    // insert.
                                    details = details + (details == "" ? ";insert into BST_InventoryAdjustRange1(SheetID,TypeID)values" : ",") + "(" + sheetId + "," + SqlNumber(rang.TypeID) + ")";
                                }
                                // BST_InventoryAdjustDetailAuto is then called with the sheet,
                                // storage and user. The header insert, range rows and procedure
                                // call go to the server as one ExecuteSQL batch.
                                details += string.Format(";exec BST_InventoryAdjustDetailAuto '{0}','{1}','{2}'", sheetId, SqlNumber(model.StoID) ,user.UserID);

                                if (dac.ExecuteSQL(user.HostName, sql + details))
                                    context.Response.Write("{\"Status\":1, \"Msg\":\"新增盘点调整单成功\",\"SheetID\":\"" + sheetId + "\",\"SheetCode\":\"" + sheetCode + "\",\"SheetDate\":\"" + sheetDate.ToString("yyyy-MM-dd") + "\",\"LockInfo\":\"" + lockInfo.Rows[0]["LockDate"].ToString() + "\"}");
                                else
                                    context.Response.Write("{\"Status\":0, \"Msg\":\"新增盘点调整单失败\"}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"请先盘点抄库\"}");
                            break;
                        case "getInventoryDetail":
                            // The first query seeds ScanContext: if the sheet has no ScanContext
                            // rows yet, each detail line is copied in with its NewQuantity and
                            // DiffQuantity under the sheet maker's id. It then returns a page of
                            // this user's nonzero lines ordered by ShowOrder descending, with
                            // TotalCount from COUNT(1) OVER(). The second query sums quantity and
                            // counts this user's lines.
                            string[] detailSqls = new string[] {
                                string.Format(@"IF NOT EXISTS(select 1 from ScanContext a left join View_GoodsCode b on A.GCodeID=b.GCodeID where TZSheetID={0}) 
                                    BEGIN 
                                        INSERT INTO ScanContext(TZSheetID, GCodeID, Quantity, DiffQuantity, makerID) 
                                        SELECT a.SheetID, a.GCodeID, a.NewQuantity, a.DiffQuantity, C.MakerID FROM BST_InventoryAdjustDetail A 
                                        LEFT JOIN BST_InventoryAdjustSheet C ON A.SheetID = C.SheetID WHERE A.SheetID = {0} 
                                    END 
                                         SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY ShowOrder desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(SELECT TZSheetID SheetID,a.GCodeID,b.BarCode,
                                        isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,B.GSName,a.ShowOrder FROM 
                                        ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID WHERE A.TZSheetID = {0} AND A.MakerID = {1} AND A.Quantity!=0) tablename )a WHERE a.rownumber 
                                        between (({2}-1) * {3})+1 AND {2} * {3}", SqlNumber(model.RangeID), user.UserID, model.PageIndex, model.PageSize),
                                string.Format("select SUM(Quantity) TotalNum,Count(1) Count from ScanContext where TZSheetID={0} and MakerID={1}", SqlNumber(model.RangeID), user.UserID)
                            };
                            // Table names map by position onto the queries above.
                            string[] tables = new string[] { "InventoryDetail", "InventoryNum" };
                            DataSet inventoryData = dac.DataSetLoad(user.HostName, tables, detailSqls);
                            // An empty page still replies Status 1, with Count 0 and no TotalNum.
                            if (inventoryData.Tables["InventoryDetail"].Rows.Count > 0)
                            {
                                string detailJson = "";
                                foreach (DataRow r in inventoryData.Tables["InventoryDetail"].Rows)
                                {
                                    // Numeric columns are written unquoted and text columns
                                    // quoted. A null numeric column would therefore produce an
                                    // empty JSON value.
                                    detailJson = detailJson + (detailJson == "" ? "" : ",") + "{\"SheetID\":" + r["SheetID"].ToString() + ",\"GCodeID\":" + r["GCodeID"].ToString() + ",\"BarCode\":\"" + r["BarCode"].ToString() + "\",\"NewQuantity\":" + r["NewQuantity"].ToString() + ",\"DiffQuantity\":" + r["DiffQuantity"].ToString() + ",\"GoodsGroupID\":" + r["GoodsGroupID"].ToString() + ",\"GoodsGroupName\":\"" + r["GoodsGroupName"].ToString() + "\",\"ColorID\":" + r["ColorID"].ToString() + ",\"Color\":\"" + r["Color"].ToString() + "\",\"SizeID\":" + r["GSizeID"].ToString() + ",\"SizeName\":\"" + r["GSName"].ToString() + "\"}"; 
                                }
                                context.Response.Write("{\"Status\":1, \"Msg\":\"查询盘点调整单明细\",\"Count\":" + inventoryData.Tables["InventoryNum"].Rows[0]["Count"] + ",\"TotalNum\":" + inventoryData.Tables["InventoryNum"].Rows[0]["TotalNum"] + ",\"Data\":[" + detailJson + "]}");
                            }
                            else
                                context.Response.Write("{\"Status\":1, \"Msg\":\"查询盘点调整单明细\",\"Count\":0,\"Data\":[]}");
                            break;
                        case "getInventoryData": 
                            // Five queries map by position onto the five table names below.
                            // SheetType "1" reads scanned data: summary counts from
                            // GetInventoryAdjustData, lines from ScanContext, and a count of this
                            // user's ScanContext lines. Any other SheetType reads the sheet's own
                            // detail lines, with all summary counts 0 except PYKNUM, the sum of
                            // DiffQuantity. The last two queries check for this user's unsubmitted
                            // ScanContext rows and whether the user holds function {1}, through a
                            // role or directly, excluding FuncGrade 1.
                            string[] dataSqls = new string[] {
                                model.SheetType == "1"? string.Format("exec GetInventoryAdjustData  {0},{1}", SqlNumber(model.RangeID), user.UserID):
                                string.Format(@"select 0 CKNUM,0 LPNUM,0 SPNUM,0 GRNUM,0 PYNUM,0 PKNUM,0 FWWNUM,SUM(DiffQuantity) PYKNUM from BST_InventoryAdjustDetail where SheetID={0}", SqlNumber(model.RangeID)),
                                model.SheetType == "1"? string.Format(@"declare @countNum int SELECT @countNum=COUNT(1) FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID 
                                WHERE A.TZSheetID = {0} AND A.MakerID = {1} and Quantity<>0 
                                if @countNum>={2}*{3} set @countNum={2}*{3}
                                SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY NewQuantity desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(SELECT TZSheetID SheetID,a.GCodeID,b.BarCode,
                                isnull(LockQuantity,0) LockQuantity,isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,
                                B.GSName,a.ShowOrder FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID left join BST_InventoryAdjustDetail c on a.TZSheetID=c.SheetID and 
                                a.GCodeID=c.GCodeID WHERE A.TZSheetID = {0} AND A.MakerID = {1} and Quantity<>0) tablename )a WHERE a.rownumber between (({2} -1) * {3})+1 AND @countNum 
                                union
                                SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY NewQuantity desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(SELECT TZSheetID SheetID,a.GCodeID,b.BarCode,
                                isnull(LockQuantity,0) LockQuantity,isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,
                                B.GSName,a.ShowOrder FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID left join BST_InventoryAdjustDetail c on a.TZSheetID=c.SheetID and 
                                a.GCodeID=c.GCodeID WHERE A.TZSheetID = {0} AND A.MakerID = {1}) tablename )a WHERE a.rownumber between @countNum+1 AND {2}*{3}", SqlNumber(model.RangeID), user.UserID, model.PageIndex, model.PageSize):
                                string.Format(@"SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY DetailID) rownumber, COUNT(1) OVER() AS TotalCount,
                                * FROM(SELECT SheetID ,DetailID ,a.GCodeID,b.BarCode, isnull(LockQuantity,0) LockQuantity,isnull(A.NewQuantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,
                                B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,B.GSName,a.ShowOrder FROM BST_InventoryAdjustDetail A LEFT JOIN VIEW_GOODSCODE B ON A.GCodeID=B.GCodeID 
                                WHERE A.SheetID={0}) tablename )a WHERE a.rownumber between (({1}-1) * {2})+1 AND {1} * {2}", SqlNumber(model.RangeID), model.PageIndex, model.PageSize),
                                model.SheetType == "1"? string.Format(@"select count(1) from (SELECT TZSheetID SheetID,a.GCodeID,b.BarCode,isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,
                                B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,B.GSName, a.ShowOrder FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID WHERE A.TZSheetID = {0} 
                                AND A.MakerID = {1}) A", SqlNumber(model.RangeID), user.UserID):
                                string.Format(@"select count(1) from (SELECT SheetID TZSheetID FROM BST_InventoryAdjustDetail WHERE SheetID={0})a", SqlNumber(model.RangeID)),
                                string.Format("select * from ScanContext where StatusID=0 and TZSheetID={0} and MakerID={1}",SqlNumber(model.RangeID), user.UserID),
                                string.Format(@"SELECT DISTINCT * FROM (SELECT FOT_Function.FuncID from FOR_UserRole INNER JOIN FOR_RoleFunction ON FOR_UserRole.RoleID = FOR_RoleFunction.RoleID 
                                INNER JOIN FOT_Function ON FOR_RoleFunction.FuncID = FOT_Function.FuncID Where FuncGrade<>1 and FOR_UserRole.UserID = {0} and FOT_Function.FuncID={1} union all 
                                SELECT FOT_Function.FuncID from FOR_UserFunction INNER JOIN FOT_Function ON FOR_UserFunction.FuncID = FOT_Function.FuncID Where FuncGrade<>1 and 
                                FOR_UserFunction.UserID = {0} and FOT_Function.FuncID={1})a", user.UserID,"20020022")
                            };
                            // Only the second query text, the detail page, is written to the log.
                            Utils.WriteLog(dataSqls[1], "ScanSaveSearch");
                            string[] tables1 = new string[] { "InventoryNum" ,"InventoryDetail", "Num", "ExistsStatus", "UserFunction" };
                            DataSet inventoryData1 = dac.DataSetLoad(user.HostName, tables1, dataSqls);
                            // Success depends on the summary table having a row, not on the detail
                            // page having lines.
                            if (inventoryData1.Tables["InventoryNum"].Rows.Count > 0)
                            {
                                string detailJson = "";
                                foreach (DataRow r in inventoryData1.Tables["InventoryDetail"].Rows)
                                {
                                    // Each line is sent with IsChange 0 and BeforeChange equal to
                                    // its current NewQuantity.
                                    detailJson = detailJson + (detailJson == "" ? "" : ",") + "{\"SheetID\":" + r["SheetID"].ToString() + ",\"GCodeID\":" + r["GCodeID"].ToString() + ",\"BarCode\":\"" + r["BarCode"].ToString() + "\",\"NewQuantity\":" + r["NewQuantity"].ToString() + ",\"DiffQuantity\":" + r["DiffQuantity"].ToString() + ",\"GoodsGroupID\":" + r["GoodsGroupID"].ToString() + ",\"GoodsGroupName\":\"" + r["GoodsGroupName"].ToString() + "\",\"ColorID\":" + r["ColorID"].ToString() + ",\"Color\":\"" + r["Color"].ToString() + "\",\"SizeID\":" + r["GSizeID"].ToString() + ",\"SizeName\":\"" + r["GSName"].ToString() + "\",\"LockQuantity\":" + r["LockQuantity"].ToString() + ",\"IsChange\":0,\"BeforeChange\":" + r["NewQuantity"].ToString()+"}"; 
                                }
                                // ExistsStatus is the bool text "True" when this user still has
                                // ScanContext rows with StatusID 0, otherwise "False".
                                // UserFunction is "1" or "0".
                                context.Response.Write("{\"Status\":1, \"Msg\":\"查询盘点调整单明细\",\"CKNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["CKNUM"] + ",\"LPNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["LPNUM"] + ",\"SPNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["SPNUM"] + ",\"GRNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["GRNUM"] + ",\"PYNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["PYNUM"] + ",\"PKNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["PKNUM"] + ",\"FWWNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["FWWNUM"] + ",\"PYKNUM\":" + inventoryData1.Tables["InventoryNum"].Rows[0]["PYKNUM"] + ",\"Data\":[" +detailJson+ "],\"Count\":" + inventoryData1.Tables["Num"].Rows[0][0] + ",\"ExistsStatus\":\""+ (inventoryData1.Tables["ExistsStatus"].Rows.Count > 0).ToString() + "\",\"UserFunction\":\""+(inventoryData1.Tables["UserFunction"].Rows.Count>0 ? "1":"0")+"\"}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"查询盘点调整单明细\",\"CKNUM\":0,\"LPNUM\":0,\"SPNUM\":0,\"GRNUM\":0,\"PYNUM\":0,\"PKNUM\":0,\"FWWNUM\":0,\"PYKNUM\":0,\"Data\":[],\"Count\":0}");
                            break;
                        case "getInventoryData1":
                            // In scanned mode, lines with nonzero quantity fill the page first.
                            // @countNum is the number of such lines, capped at PageIndex*PageSize.
                            // The first SELECT takes nonzero rows from the page start up to
                            // @countNum, and the second takes rows after @countNum up to the page
                            // end from all lines. With 5 nonzero lines, page 1 and size 20, that
                            // is nonzero rows 1-5, then rows 6-20 of the full list. Other modes
                            // page the sheet's detail lines by DetailID.
                            string getInventoryDetail = model.SheetType == "1" ? 
                                string.Format(@"declare @countNum int SELECT @countNum=COUNT(1) FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID 
                                WHERE A.TZSheetID = {0} AND A.MakerID = {1} and Quantity<>0 
                                if @countNum>{2}*{3} set @countNum={2}*{3}
                                SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY NewQuantity desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(SELECT TZSheetID SheetID,a.GCodeID,b.BarCode,
                                isnull(LockQuantity,0) LockQuantity,isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,
                                B.GSName,a.ShowOrder FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID left join BST_InventoryAdjustDetail c on a.TZSheetID=c.SheetID and 
                                a.GCodeID=c.GCodeID  WHERE A.TZSheetID = {0} AND A.MakerID = {1} and Quantity<>0) tablename )a WHERE a.rownumber between (({2} -1) * {3})+1 AND @countNum 
                                union
                                SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY NewQuantity desc) rownumber, COUNT(1) OVER() AS TotalCount,* FROM(SELECT TZSheetID SheetID, a.GCodeID,b.BarCode,
                                isnull(LockQuantity,0) LockQuantity,isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,
                                B.GSName,a.ShowOrder FROM ScanContext A LEFT JOIN View_GoodsCode B ON A.GCodeID = B.GCodeID left join BST_InventoryAdjustDetail c on a.TZSheetID=c.SheetID and 
                                a.GCodeID=c.GCodeID  WHERE A.TZSheetID = {0} AND A.MakerID = {1}) tablename )a WHERE a.rownumber between @countNum+1 AND {2}*{3}", SqlNumber(model.RangeID), user.UserID, model.PageIndex, model.PageSize) :
                                string.Format(@"SELECT * FROM(SELECT ROW_NUMBER() OVER(ORDER BY DetailID) rownumber, COUNT(1) OVER() AS TotalCount,
                                * FROM(SELECT SheetID ,DetailID ,a.GCodeID,b.BarCode, isnull(LockQuantity,0) LockQuantity,isnull(A.NewQuantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,
                                B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,B.GSName,a.ShowOrder FROM BST_InventoryAdjustDetail A LEFT JOIN VIEW_GOODSCODE B ON A.GCodeID=B.GCodeID 
                                WHERE A.SheetID={0} ) tablename )a WHERE a.rownumber between (({1}-1) * {2})+1 AND {1} * {2}", SqlNumber(model.RangeID), model.PageIndex, model.PageSize);
                            // Only the line page is loaded here, without the summary, count or
                            // permission tables that getInventoryData returns.
                            DataSet inventoryData2 = dac.DataSetLoad(user.HostName, "InventoryDetail", getInventoryDetail);
                            if (inventoryData2.Tables["InventoryDetail"].Rows.Count > 0)
                            {
                                string detailJson = "";
                                foreach (DataRow r in inventoryData2.Tables["InventoryDetail"].Rows)
                                {
                                    detailJson =detailJson+(detailJson == "" ? "" : ",") + "{\"SheetID\":" + r["SheetID"].ToString() + ",\"GCodeID\":" + r["GCodeID"].ToString() + ",\"BarCode\":\"" + r["BarCode"].ToString() + "\",\"NewQuantity\":" + r["NewQuantity"].ToString() + ",\"DiffQuantity\":" + r["DiffQuantity"].ToString() + ",\"GoodsGroupID\":" + r["GoodsGroupID"].ToString() + ",\"GoodsGroupName\":\"" + r["GoodsGroupName"].ToString() + "\",\"ColorID\":" + r["ColorID"].ToString() + ",\"Color\":\"" + r["Color"].ToString() + "\",\"SizeID\":" + r["GSizeID"].ToString() + ",\"SizeName\":\"" + r["GSName"].ToString() + "\",\"LockQuantity\":" + r["LockQuantity"].ToString() + ",\"IsChange\":0,\"BeforeChange\":" + r["NewQuantity"].ToString() +"}";
                                }
                                context.Response.Write("{\"Status\":1, \"Msg\":\"查询盘点调整单明细\",\"Data\":[" + detailJson + "]}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"查询盘点调整单明细\",\"Data\":[]}");
                            break;
                        case "scanData":
                            // Escaped once, because the barcode is pasted into many places in the
                            // batch below.
                            model.BarCode = EscapeSql(model.BarCode);
                            // If this user has no ScanContext row for the barcode's goods code on
                            // this sheet, the batch does three things. It inserts one row with Num
                            // and the difference from dbo.getdiff, then recomputes DiffQuantity on
                            // every row for that code. It then either adds a detail line, with
                            // DetailID and ShowOrder one past the sheet's current maximum and lock
                            // quantity taken from the lock sheet, or adds Num to the existing
                            // line's NewQuantity. If the user's row already exists, Num is added
                            // to that row and to the detail line instead. The final SELECT returns
                            // the user's row for the barcode.
                            string insertGoodsCode = string.Format(@"if NOT EXISTS(select 1 from ScanContext where TZSheetID={0} AND GCodeid in (select gcodeid from fgt_goodscode where barcode='{2}') AND MakerID={3}) 
                             BEGIN 
                                 INSERT INTO ScanContext(TZSheetID, GCodeID, Quantity, DiffQuantity, makerID) select {0} SheetID,c.GCodeID,{1} num,dbo.getdiff({0},c.GCodeID, {1}) DiffQuantity,
                                 {3} MakerID from View_GoodsCode c where c.barcode = '{2}';
                                 update ScanContext set DiffQuantity=dbo.getdiff({0},GCodeID, {1}) where TZSheetID={0} and gcodeid in (select gcodeid from fgt_goodscode where barcode='{2}');
                                 if not exists(select * from BST_InventoryAdjustDetail where gcodeid in (select gcodeid from fgt_goodscode where barcode='{2}') and sheetid={0}) 
                                 begin 
                                    insert into BST_InventoryAdjustDetail(DetailID, SheetID, GCodeID, Price, OldQuantity, NewQuantity, StoID, ShowOrder, LockQuantity, DiffQuantity, BalCostPrice, 
                                    BalCostQuantity, BalCostAmount, BalPrice, WarehouseID)
                                    select A.DetailID,{0} SheetID,b.GCodeID,B.Price,isnull(d.Quantity, 0),{1},c.DefaultStoID ,A.DetailID,isnull(d.Quantity, 0),dbo.getdiff({0}, b.GCodeID, {1}),
                                    B.CostPrice,isnull(d.Quantity, 0),isnull(d.Quantity, 0) * b.CostPrice,b.CostPrice,null from(select isnull(max(DetailID), 0) + 1 DetailID FROM BST_InventoryAdjustDetail 
                                    WHERE SheetID = {0}) a CROSS JOIN view_goodscode b CROSS JOIN BST_InventoryAdjustSheet c left join FOT_LockDetail d on c.LockSheetID = d.SheetID and b.GCodeID = d.GCodeID 
                                    WHERE b.BarCode = '{2}' and c.SheetID = {0}
                                 end
                                 else
                                 begin
                                     update BST_InventoryAdjustDetail set NewQuantity=NewQuantity+{1},DiffQuantity=dbo.getdiff({0}, GCodeID, {1}) where SheetID={0} and GCodeID in (select GCodeID from View_GoodsCode 
                                     where BarCode = '{2}')
                                 end 
                             END 
                             ELSE 
                             BEGIN 
                                update a set Quantity=Quantity+{1} from ScanContext a left join View_GoodsCode b on a.GCodeID = b.GCodeID where b.BarCode = '{2}' and a.TZSheetID = {0} and a.MakerID = {3};
                                update a set DiffQuantity=dbo.getdiff({0}, b.GCodeID, {1}) from ScanContext a left join View_GoodsCode b on a.GCodeID = b.GCodeID where b.BarCode = '{2}' and a.TZSheetID = {0};
                                update BST_InventoryAdjustDetail set NewQuantity=NewQuantity+{1},DiffQuantity=dbo.getdiff({0}, GCodeID, {1}) 
                                where SheetID={0} and GCodeID in (select GCodeID from View_GoodsCode where BarCode = '{2}')
                             END; SELECT TZSheetID SheetID,a.GCodeID,b.BarCode,isnull(Quantity,0) NewQuantity,isnull(a.DiffQuantity,0) DiffQuantity,B.GoodsGroupName,B.GoodsGroupID,B.ColorID,B.Color,B.GSizeID,B.GSName,a.ShowOrder  from scancontext a 
                             left join view_goodscode b on a.gcodeid=b.gcodeid where barcode='{2}' and makerid={3} and tzsheetid={0}", SqlNumber(model.RangeID), model.Num, model.BarCode, user.UserID);
                            DataTable inventoryData4 = dac.DataSetLoad(user.HostName, "InventoryDetail", insertGoodsCode).Tables["InventoryDetail"];
                            // A barcode missing from View_GoodsCode inserts nothing and returns no
                            // rows, which gives the failure reply.
                            if (inventoryData4.Rows.Count > 0)
                            {
                                string detailJson = "";
                                foreach (DataRow r in inventoryData4.Rows)
                                {
                                    detailJson = detailJson + (detailJson == "" ? "" : ",") + "{\"SheetID\":" + r["SheetID"].ToString() + ",\"GCodeID\":" + r["GCodeID"].ToString() + ",\"BarCode\":\"" + r["BarCode"].ToString() + "\",\"NewQuantity\":" + r["NewQuantity"].ToString() + ",\"DiffQuantity\":" + r["DiffQuantity"].ToString() + ",\"GoodsGroupID\":" + r["GoodsGroupID"].ToString() + ",\"GoodsGroupName\":\"" + r["GoodsGroupName"].ToString() + "\",\"ColorID\":" + r["ColorID"].ToString() + ",\"Color\":\"" + r["Color"].ToString() + "\",\"SizeID\":" + r["GSizeID"].ToString() + ",\"SizeName\":\"" + r["GSName"].ToString() + "\"}"; 
                                }
                                context.Response.Write("{\"Status\":1, \"Msg\":\"新增条码信息成功！\",\"Data\":[" + detailJson + "]}");
                            }
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"新增条码信息失败！\"}");
                            break;
                        case "RevokeInventory":
                            // Setting this user's rows back to StatusID 0 makes postInventory
                            // refuse the sheet again and makes ExistsStatus report "True".
                            string revoke1 = string.Format("update ScanContext set StatusID=0 where TZSheetID={0} and MakerID={1}", SqlNumber(model.RangeID), user.UserID);
                            if (dac.ExecuteSQL(user.HostName, revoke1))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"快速盘点撤销提交成功！\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"快速盘点撤销提交失败！\"}");
                            break;
                        case "submitInventory":
                            // Starts true and stays true only if every line update below succeeds;
                            // an empty GCodeData leaves it true.
                            bool linesSaved = true;
                            foreach (GCodeInfo gc in model.GCodeData)
                            {
                                // Updates one goods code at a time. It sets this user's quantity
                                // to gc.Num, not adding to it. It then sets the detail line's
                                // NewQuantity to the sum over all makers and DiffQuantity to that
                                // sum minus LockQuantity, and copies the same difference onto
                                // every ScanContext row for the code. For example, users at 4 and
                                // 6 with lock 12 give NewQuantity 10 and DiffQuantity -2.
                                string submitInventoryUpdateData = string.Format(@"update ScanContext set Quantity= {3} where TZSheetID={0} and MakerID={1} and GCodeID={2}; 
                                  update b set b.DiffQuantity= a.NewQuantity-b.LockQuantity,b.NewQuantity=a.NewQuantity from (select TZSheetID,GCodeID,SUM(Quantity) NewQuantity from ScanContext 
                                    where TZSheetID={0} and GCodeID={2} group by TZSheetID,GCodeID) a left join BST_InventoryAdjustDetail b on a.GCodeID=b.GCodeID and a.TZSheetID=b.SheetID;
                                update c set c.DiffQuantity= a.NewQuantity-b.LockQuantity from (select TZSheetID,GCodeID,SUM(Quantity) NewQuantity from ScanContext where TZSheetID={0} and GCodeID={2} 
                                group by TZSheetID,GCodeID) a left join BST_InventoryAdjustDetail b on a.GCodeID=b.GCodeID and a.TZSheetID=b.SheetID left join ScanContext c on a.TZSheetID=c.TZSheetID 
                                and a.GCodeID=c.GCodeID", SqlNumber(model.RangeID), user.UserID, SqlNumber(gc.GCodeID), gc.Num);
                                // ExecuteSQL comes before && so every line is still attempted
                                // after an earlier failure. Any one failure keeps linesSaved
                                // false.
                                linesSaved = dac.ExecuteSQL(user.HostName, submitInventoryUpdateData) && linesSaved;
                            }
                            string submitInventory = string.Format("update ScanContext set StatusID=1 where TZSheetID={0} and MakerID={1}", SqlNumber(model.RangeID), user.UserID);
                            // The && short-circuits, so the StatusID=1 update runs only when every
                            // line was saved.
                            if (linesSaved && dac.ExecuteSQL(user.HostName, submitInventory))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"快速盘点提交成功！\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"快速盘点提交失败！\"}");
                            break;
                        case "postInventory":
                            // Counts unsubmitted ScanContext rows from every maker, not only the
                            // caller. One open row from anyone blocks posting.
                            string postInventory = string.Format("select * from ScanContext where StatusID=0 and TZSheetID={0}", SqlNumber(model.RangeID));
                            DataTable exist = dac.DataSetLoad(user.HostName, "exist", postInventory).Tables["exist"];
                            if (exist.Rows.Count > 0)
                            {
                                context.Response.Write("{\"Status\":0, \"Msg\":\"单据还有内容未提交，不可过账！\"}");
                            }
                            else
                            {
                                // Posting sets sheet status 4, the accounting date and the
                                // auditor, and stamps the auditor on the sheet's scan rows in the
                                // same batch.
                                postInventory = string.Format(@"update BST_InventoryAdjustSheet set StatusID=4,AccDate=GETDATE(),AuditorID={1} where SheetID={0};
                                    update ScanContext set AuditorID={1} where TZSheetID={0}", SqlNumber(model.RangeID), user.UserID);
                                if (dac.ExecuteSQL(user.HostName, postInventory))
                                    context.Response.Write("{\"Status\":1, \"Msg\":\"快速盘点过账成功！\"}");
                                else
                                    context.Response.Write("{\"Status\":0, \"Msg\":\"快速盘点过账失败！\"}");
                            }
                            break;
                        case "getInventoryData2":
                            // Sheet id and SheetType are passed as escaped quoted text, and the
                            // page values are quoted as well.
                            string invents = "exec GetInventoryAdjustDetail '" + EscapeSql(model.RangeID) + "','" + EscapeSql(model.SheetType) + "','" + model.PageIndex + "','" + model.PageSize + "'";
                            DataSet inventoryData3 = dac.DataSetLoad(user.HostName, "Invent", invents);
                            string adjustJson = "";
                            // The first result table holds the count and the second the rows. Rows
                            // are listed only when the first table has a row.
                            if (inventoryData3.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow r in inventoryData3.Tables[1].Rows)
                                {
                                    adjustJson = adjustJson + (adjustJson == "" ? "" : ",") + "{\"SheetID\":" + r["SheetID"].ToString() + ",\"GCodeID\":" + r["GCodeID"].ToString() + ",\"LockQuantity\":" + r["LockQuantity"].ToString() + ",\"NewQuantity\":" + r["NewQuantity"].ToString() + ",\"DiffQuantity\":" + r["DiffQuantity"].ToString() + ",\"GoodsGroupID\":" + r["GoodsGroupID"].ToString() + ",\"GoodsGroupName\":\"" + r["GoodsGroupName"].ToString() + "\",\"ColorID\":" + r["ColorID"].ToString() + ",\"Color\":\"" + r["Color"].ToString() + "\",\"SizeID\":" + r["GSizeID"].ToString() + ",\"SizeName\":\"" + r["GSName"].ToString() + "\"}"; 
                                }
                            }
                            context.Response.Write("{\"Status\":1, \"Msg\":\"信息获取成功\",\"Count\":" + inventoryData3.Tables[0].Rows[0][0] + ",\"Data\":[" + adjustJson + "]}");
                            break;
                        case "ClearSheet":
                            // Cancels the sheet in one batch. It sets status 2, which
                            // getInventorySheet then skips, with the date and auditor. It then
                            // deletes the detail lines, scan rows and both range tables for the
                            // sheet.
                            string submitInventory1 = string.Format(@"UPDATE BST_InventoryAdjustSheet SET StatusID=2,AccDate=GETDATE(),AuditorID={1} WHERE SheetID={0}; 
                            DELETE BST_InventoryAdjustDetail WHERE SheetID={0};DELETE ScanContext WHERE TZSheetID={0};DELETE BST_InventoryAdjustRange1 WHERE SheetID={0};
                            DELETE BST_InventoryAdjustRange2 WHERE SheetID={0};", SqlNumber(model.RangeID), user.UserID);
                            if (dac.ExecuteSQL(user.HostName, submitInventory1))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"取消单据成功！\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"取消单据失败！\"}");
                            break;
                        case "CXSubmit":
                            // Sets the sheet to status 5 and stamps the auditor, like
                            // postInventory, but without checking for unsubmitted scan rows first.
                            string cx = string.Format(@"update BST_InventoryAdjustSheet set StatusID=5,AccDate=GETDATE(),AuditorID={1} where SheetID={0};
                                    update ScanContext set AuditorID={1} where TZSheetID={0}", SqlNumber(model.RangeID), user.UserID);
                            if (dac.ExecuteSQL(user.HostName, cx))
                                context.Response.Write("{\"Status\":1, \"Msg\":\"撤销过账成功！\"}");
                            else
                                context.Response.Write("{\"Status\":0, \"Msg\":\"撤销过账失败！\"}");
                            break;
                            #endregion
                    }
                }
                catch (Exception ex)
                {
                    // CR and LF are stripped from the exception message so that the JSON string
                    // value contains no raw line breaks.
                    context.Response.Write("{\"Status\":0, \"Msg\":\"扫描相关事件失败,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Doubles each single quote so the value stays inside one quoted SQL literal, for
            // example O'Neil becomes O''Neil. The caller supplies the surrounding quotes, and null
            // becomes an empty string.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 将数值参数规范化为整数文本
        /// </summary>
        private static string SqlNumber(object value)
        {
            // Renders the value as invariant text, parses it as a long and returns the canonical
            // digits. " 42 " becomes "42", "007" becomes "7" and "+5" becomes "5". Null turns into
            // empty text and throws FormatException, as do "4.5" and "1e3". Values outside the
            // long range throw OverflowException.
            return long.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
