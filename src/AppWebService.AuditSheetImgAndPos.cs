/*
 * Serves HTTP endpoints for a point-of-sale back end, and every endpoint writes a hand-built JSON
 * reply with Status 1 or 0. AuditSheet changes a sheet's status and, for retail sheets reaching
 * status 4, moves stored-value card balances. Img uploads, fetches and deletes goods images
 * through a remote image service and records each action in ImgLog. loginPos stores a
 * register-shift session in Redis, keyed by a token built from the user's Moblie, server_ip,
 * HostName and "POS", and TokenExistTeam and LoginOutPos read that entry back. SetCashAccSheet
 * creates the reconciliation rows that SaveCashAcc fills in and AuditCashAcc marks as posted;
 * SaveCashAcc also ends the shift, which makes later logins to that shift fail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using RemotingUtility;
using Newtonsoft.Json;
using AppWebService.Model;
using MidService;
using System.IO;
using System.Net;
using AppWebService.Comm;
using System.Net.Http;
using System.Data.SqlClient;

namespace AppWebService
{
    public partial class AppWebService : IHttpHandler
    {
        #region 保存单据
        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="context"></param>
        public void AuditSheet(HttpContext context)
        {
            // The whole request body is read as text. An empty body skips everything, and no
            // response is written at all.
            string dataTxt = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(dataTxt))
            {
                try
                {
                    // The posted JSON supplies ModuleType, SheetID and StatusID. They drive the
                    // table lookup, the update and the card branch below.
                    GetsheetHisDetail detailModel = JsonConvert.DeserializeObject<GetsheetHisDetail>(dataTxt);
                    IRDataAccess da = Common.GetDataAccess(server_ip);
                    // Enum.Parse throws if ModuleType is not a SelectPopupType member name. The
                    // catch below turns that into a Status 0 reply.
                    SelectPopupType moduleType = (SelectPopupType)Enum.Parse(typeof(SelectPopupType), detailModel.ModuleType);
                    // sm.TableName may list several comma-separated tables. Only the first, the
                    // sheet header table, is read and updated here.
                    SelectModules sm = SelectModules.GetSelectModulesInfo(moduleType, user);
                    // The old status is read before the update so the card logic can tell a first
                    // posting to status 4 from a repeat. Whatever comes back is compared as a
                    // string.
                    object oldStatusID = da.GetFieldValue(user.HostName, string.Format("select StatusID from {0} where SheetID='{1}'", sm.TableName.Split(',')[0], SqlText(detailModel.SheetID)));
                    // StatusID goes into the statement unquoted as a number, and AuditorID is set
                    // to the current user.
                    string sql = string.Format("update {0} set StatusID={1},AuditorID='{2}' where SheetID='{3}' ", sm.TableName.Split(',')[0], detailModel.StatusID, user.UserID, SqlText(detailModel.SheetID));
                    // Card handling runs only when this header update reports success; otherwise
                    // the reply is Status 0.
                    bool execRes = da.ExecuteSQL(user.HostName, sql);
                    if (execRes)
                    {
                        //保存成功，零售单处理储值卡收款
                        if (detailModel.ModuleType == "PosSheetSave")
                        {
                            // Payment rows of type 1 and 2 are loaded with the sheet's CardID and
                            // SheetCode, but the loop acts only on type 1.
                            sql = string.Format("select ps.CardID,ps.SheetCode,psp.* from BRT_PosSheetPay psp left join BRT_PosSheet ps on ps.SheetID=psp.SheetID where psp.PaymentType in (1,2) and ps.SheetID='{0}'", SqlText(detailModel.SheetID));
                            DataTable tb = da.DataSetLoad(user.HostName, "BRT_PosSheetPay", sql).Tables[0];//取储值卡收款或赊销收款明细
                            #region 回收储值卡收款
                            for (int i = 0; i < tb.Rows.Count; i++)
                            {
                                // The balance moves only when the new status is 4 and the old one
                                // was not. Saving a sheet that is already at 4 again leaves card
                                // balances untouched.
                                if (detailModel.StatusID == 4 && Convert.ToString(oldStatusID) != "4")//已过账的单据不再扣卡
                                {
                                    if (tb.Rows[i]["PaymentType"].ToString() == "1")
                                    {//是储值卡收款
                                        // The direct cast requires PayAmount to come back as a
                                        // decimal column value; any other type throws
                                        // InvalidCastException.
                                        decimal payAmount = (decimal)tb.Rows[i]["PayAmount"];
                                        string updateStr = "";
                                        // The sign of the amount picks the direction. A sale of 30
                                        // makes Balance -30 and DecreaseBalance +30; a return of
                                        // -30 makes Balance +30 and DecreaseBalance -30, using
                                        // Math.Abs. An amount of zero takes the second branch and
                                        // adds nothing.
                                        if (payAmount > 0) updateStr = string.Format("update VC_ValueCard set Balance=Balance-{1}, DecreaseBalance=isnull(DecreaseBalance, 0)+{1} where SerialNum='{0}'", SqlText(tb.Rows[i]["VCSerialNum"].ToString()), payAmount);//sheet是零售退货单或零售单
                                        else updateStr = string.Format("update VC_ValueCard set Balance=Balance+{1}, DecreaseBalance=isnull(DecreaseBalance, 0)-{1} where SerialNum='{0}'", SqlText(tb.Rows[i]["VCSerialNum"].ToString()), Math.Abs(payAmount));
                                        da.ExecuteSQL(user.HostName, updateStr);
                                        // The insert-select runs after the balance update, so it
                                        // copies the card's new Balance. AddBalance is the negated
                                        // amount, so a payment of 30 logs -30. SheetTypeID is
                                        // always PosSheetSave50010.
                                        updateStr = string.Format("INSERT INTO [VC_ValueCardFundChange]([AccDate],[LocID],[UserID],[SheetTypeID],[SheetID],[DetailID],[SheetCode],[EventName],[VCID],[Balance],[AddBalance])select '{0}' [AccDate], {1} [LocID], {2} [UserID], {3} [SheetTypeID],'{4}' [SheetID], {5} [DetailID], '{6}' [SheetCode],'零售刷卡' [EventName],[VCID],[Balance], {7} [AddBalance] from VC_ValueCard where SerialNum='{8}'", DateTime.Now, user.LocationID, user.UserID, (int)SheetType.PosSheetSave50010, SqlText(detailModel.SheetID), tb.Rows[i]["DetailID"].ToString(), SqlText(tb.Rows[i]["SheetCode"].ToString()), payAmount * -1, SqlText(tb.Rows[i]["VCSerialNum"].ToString()));
                                        da.ExecuteSQL(user.HostName, updateStr);
                                    }
                                }
                                #endregion
                            }
                        }
                        // The success reply depends only on the header update. The results of the
                        // card statements above are not read.
                        context.Response.Write("{\"Status\":1, \"Msg\":\"修改成功\"}");
                    }
                    else
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"修改失败\"}");
                    }
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log. The reply carries only the message with
                    // CR and LF removed, so the hand-built JSON string stays on one line.
                    Utils.WriteLog("SaveSheet,异常捕获：" + ex.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
        }
        #endregion

        #region 商品主图详情图上传下载删除
        /// <summary>
        /// 商品主图详情图上传下载删除
        /// </summary>
        /// <param name="context"></param>
        public void Img(HttpContext context)
        {
            try
            {
                // ModuleType picks one of five branches. Any value other than the first four names
                // falls through to the delete branch.
                string strModType = context.Request.Form["ModuleType"];
                IRDataAccess da = Common.GetDataAccess(server_ip);
                if (strModType == "GoodsUpload")
                {
                    if (context.Request.Files.Count > 0)
                    {
                        // MsgIndex picks one of five image slots in GoodsMsgDetail. Values other
                        // than "1" to "4" all map to slot 5.
                        string goodsGroupID = context.Request.Form["GoodsGroupID"];
                        string msgIndex = context.Request.Form["MsgIndex"];
                        Dictionary<string, string> filePaths = new Dictionary<string, string>();
                        for (int i = 0; i < context.Request.Files.Count; i++)
                        {
                            var file = context.Request.Files[i];
                            // The name is the group ID, "@", a millisecond timestamp, the loop
                            // index and msgIndex. With i=1 and msgIndex "2" the suffix reads
                            // "12.jpg". The index keeps names distinct within one request.
                            string fileName = goodsGroupID + "@" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + i + msgIndex + ".jpg";
                            //保存路径：应用程序目录\UploadImage\文件名
                            string filepath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "/UploadImage", System.IO.Path.GetFileName(fileName.Replace("\\", "/")));
                            // The file is saved into UploadImage under the application base
                            // directory. Nothing here creates that directory.
                            file.SaveAs(filepath);
                            // Keys file0, file1 and so on pair each upload slot with its saved
                            // local path for the Upload call.
                            filePaths.Add($"file{i}", filepath);
                        }
                        // All saved files are sent to the image service in one call before any
                        // database row is written.
                        string retMsg = HttpUpAndDownloadFile.Upload(new UploadOptions
                        {
                            Url = "http://images.example:9985/Home/PostImg",
                            FileAbsPaths = filePaths,
                        });
                        string retImgName = "";
                        foreach (var path in filePaths)
                        {
                            // The size is read before the delete just below, because the local
                            // copy is gone afterwards.
                            long size = new FileInfo(path.Value).Length;
                            File.Delete(path.Value);
                            string ImgName = System.IO.Path.GetFileName(path.Value);
                            string imgNameText = SqlText(ImgName);
                            string groupIdText = SqlText(goodsGroupID);
                            string msgColumns = "";
                            // The name and the MD5 column of the chosen slot both receive the file
                            // name.
                            if (msgIndex == "1") msgColumns = "MsgName1='" + imgNameText + "',Msg1MD5='" + imgNameText + "'";
                            else if (msgIndex == "2") msgColumns = "MsgName2='" + imgNameText + "',Msg2MD5='" + imgNameText + "'";
                            else if (msgIndex == "3") msgColumns = "MsgName3='" + imgNameText + "',Msg3MD5='" + imgNameText + "'";
                            else if (msgIndex == "4") msgColumns = "MsgName4='" + imgNameText + "',Msg4MD5='" + imgNameText + "'";
                            else msgColumns = "MsgName5='" + imgNameText + "',Msg5MD5='" + imgNameText + "'";
                            // This is an upsert. If the group already has a row, only the chosen
                            // slot is set; otherwise a new row is inserted with the image in slot
                            // 1, whatever msgIndex was.
                            string sql = string.Format(@"if (exists(select * from GoodsMsgDetail where GoodsGroupID='{0}')) begin update GoodsMsgDetail set {1} ",
        groupIdText, msgColumns);
                            // The {1} argument is not referenced in this format string; only the
                            // group ID and image name are used. When several files share one
                            // request, each pass rewrites the same slot, so the last file's name
                            // stays.
                            sql += string.Format(@"where GoodsGroupID ='{0}' end else begin insert into GoodsMsgDetail(GoodsGroupID, MsgName1,Msg1MD5)values('{0}', '{2}', '{2}')end ", groupIdText, msgColumns, imgNameText);
                            da.ExecuteSQL(user.HostName, sql);
                            //下日志
                            WriteImgLog("图片上传,图片名称" + ImgName, size);

                            // JsonConvert.ToString quotes and escapes the name as a JSON string
                            // literal.
                            retImgName += "{\"url\":" + JsonConvert.ToString(ImgName) + "},";
                        }
                        // The trailing comma is trimmed. The string is never empty here because
                        // this branch needs at least one file.
                        retImgName = retImgName.Substring(0, retImgName.Length - 1);
                        context.Response.Write("{\"Status\":1, \"Msg\":\"图片上传成功\",\"ImgName\":[" + retImgName + "]}");
                        return;
                    }
                    else
                    {
                        // A GoodsUpload request without files is answered with Status 0.
                        context.Response.Write("{\"Status\":0, \"Msg\":\"图片上传失败\"}");
                        return;
                    }
                }
                else if (strModType == "getImg")
                {
                    string imgName = context.Request.Form["ImgName"];
                    // The image name from the form is appended to the service's static-image path.
                    // Download returns a local file path, which is sized, logged and streamed
                    // back.
                    string urlPath = HttpUpAndDownloadFile.Download(new DownloadOptions
                    {
                        Url = "http://images.example:9985/StaticImages/" + imgName,
                        HttpMethod = HttpMethod.Get,
                    });
                    //下日志
                    long size = new FileInfo(urlPath).Length;
                    WriteImgLog("详情图查询操作,图片名称" + imgName, size);
                    // The content type is always image/jpeg, whatever the stored file is.
                    context.Response.ContentType = "image/jpeg";
                    context.Response.WriteFile(urlPath);
                    return;
                }
                else if (strModType == "getThumbnailImg")
                {
                    string imgName = context.Request.Form["ImgName"];
                    // This works like getImg but reads from the thumbnail folder of the image
                    // service.
                    string urlPath = HttpUpAndDownloadFile.Download(new DownloadOptions
                    {
                        Url = "http://images.example:9985/ThumbnailStaticImages/" + imgName,
                        HttpMethod = HttpMethod.Get,
                    });
                    //下日志
                    long size = new FileInfo(urlPath).Length;
                    WriteImgLog("缩略图查询操作,图片名称" + imgName, size);
                    context.Response.ContentType = "image/jpeg";
                    context.Response.WriteFile(urlPath);
                    return;
                }
                //图片日志上传
                else if (strModType == "SetImgLog")
                {
                    // ImgSize is passed to the log as the raw form string, not parsed as a number.
                    string down = context.Request.Form["ImgSize"];
                    var imgName = context.Request.Form["ImgName"];
                    WriteImgLog("图片请求操作记录,图片名称：" + imgName, down);
                    // This branch replies with Status 0 while its message text reports success.
                    context.Response.Write("{\"Status\":0, \"Msg\":\"" + "图片请求日志设置成功" + "\"}");
                    return;
                }
                else//删除多张图片
                {
                    // ImgName holds one or more names separated by "[&&]". A missing field gives
                    // null, and the Split below then throws into the catch.
                    var imgName = context.Request.Form["ImgName"];
                    var GoodsGroupID = context.Request.Form["GoodsGroupID"];
                    var MsgIndex = context.Request.Form["MsgIndex"];
                    string SqlOper = "";
                    // Removing slot n shifts every later slot down by one and clears slot 5. For
                    // MsgIndex "2", slot 3 moves to 2, 4 to 3, 5 to 4, and 5 becomes null.
                    if (MsgIndex == "1") SqlOper = "Msg1MD5=Msg2MD5,Msg2MD5=Msg3MD5,Msg3MD5=Msg4MD5,Msg4MD5=Msg5MD5,Msg5MD5=null,MsgName1=MsgName2,MsgName2=MsgName3,MsgName3=MsgName4,MsgName4=MsgName5,MsgName5=null ";
                    else if (MsgIndex == "2") SqlOper = "Msg2MD5=Msg3MD5,Msg3MD5=Msg4MD5,Msg4MD5=Msg5MD5,Msg5MD5=null,MsgName2=MsgName3,MsgName3=MsgName4,MsgName4=MsgName5,MsgName5=null ";
                    else if (MsgIndex == "3") SqlOper = "Msg3MD5=Msg4MD5,Msg4MD5=Msg5MD5,Msg5MD5=null,MsgName3=MsgName4,MsgName4=MsgName5,MsgName5=null ";
                    else if (MsgIndex == "4") SqlOper = "Msg4MD5=Msg5MD5,Msg5MD5=null,MsgName4=MsgName5,MsgName5=null ";
                    else SqlOper = "MsgName5=null,Msg5MD5=null";
                    // The same shift statement runs once per listed name, always at the same
                    // MsgIndex. Two names at index 1 shift twice, which clears slot 1 and also the
                    // image that had moved into it.
                    string[] imagenameList = imgName.Split(new string[] { "[&&]" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string imageName in imagenameList)
                    {
                        //下日志
                        string sql = string.Format("update GoodsMsgDetail set {1} where GoodsGroupID='{0}' ", SqlText(GoodsGroupID), SqlOper);
                        da.ExecuteSQL(user.HostName, sql);
                        WriteImgLog("图片删除,图片名称：" + imageName, 0);
                    }
                    // The whole unsplit name list is URL-encoded and sent in a single GET to the
                    // service's delete endpoint, after the database rows have already changed.
                    string url = "http://images.example:9985/Home/DeleteImg?names=" + System.Web.HttpUtility.UrlEncode(imgName);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8")))
                    {
                        // The response body is read and discarded. GetResponse throws WebException
                        // on an error status, and that ends in the catch with a Status 0 reply.
                        sr.ReadToEnd();
                    }

                    context.Response.Write("{\"Status\":1, \"Msg\":\"图片删除成功\"}");
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog("Img,异常捕获：" + ex.ToString(), "异常处理");
                // The message is flattened to one line, as in the other handlers, before it goes
                // into the JSON reply.
                context.Response.Write("{\"Status\":0, \"Msg\":\"图片处理异常,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }

        /// <summary>
        /// Inserts one ImgLog row with the current user, server and database. It goes through
        /// Data.DbHelperSQL with parameters, not through the per-server IRDataAccess. Null
        /// arguments become DBNull, and size is typed object so callers can pass a long or a raw
        /// string.
        /// </summary>
        private void WriteImgLog(string logMsg, object size)
        {
            string logSql = "insert into ImgLog(LogMsg,userid,userName,ServerIP,DatabaseName,Size)" +
                    "values(@LogMsg,@UserID,@UserName,@ServerIP,@DatabaseName,@Size)";
            Data.DbHelperSQL.ExecuteSql(logSql,
                new SqlParameter("@LogMsg", (object)logMsg ?? DBNull.Value),
                new SqlParameter("@UserID", (object)user.UserID ?? DBNull.Value),
                new SqlParameter("@UserName", (object)user.UserName ?? DBNull.Value),
                new SqlParameter("@ServerIP", (object)server_ip ?? DBNull.Value),
                new SqlParameter("@DatabaseName", (object)user.DataBaseName ?? DBNull.Value),
                new SqlParameter("@Size", size ?? DBNull.Value));
        }

        #endregion

        /// <summary>
        /// 门店班次登录
        /// </summary>
        /// <param name="context"></param>

        public void loginPos(HttpContext context)
        {
            // The body must hold a LoginPosTeam JSON object. An empty body gets the "参数为空" (empty
            // parameters) reply at the end.
            string dataTxt = new StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(dataTxt))
            {
                try
                {
                    // The raw request body is written to the log before it is parsed.
                    Utils.WriteLog(dataTxt, "");
                    LoginPosTeam mLoginPos = JsonConvert.DeserializeObject<LoginPosTeam>(dataTxt);
                    IRDataAccess da = Common.GetDataAccess(server_ip);
                    // This counts ended work-log rows (IsEnd = 1) for the same register, shift and
                    // work date.
                    string sql = string.Format("select count(*) from BRT_PosWorkLog where PosID = '{0}' and TeamID = '{1}' and WorkDate = '{2}' and IsEnd = 1", SqlText(mLoginPos.PosID), SqlText(mLoginPos.TeamID), SqlText(mLoginPos.WorkDate));
                    object sum = da.GetFieldValue(user.HostName, sql);
                    // This loads any open rows (IsEnd = 0) for the same register, shift and date,
                    // joined with the user's name for the refusal message.
                    sql = string.Format("select BRT_PosWorkLog.*, FOT_User.UserName from BRT_PosWorkLog left join FOT_User on FOT_User.UserID=BRT_PosWorkLog.UserID \r\n" +
                        "    where PosID='{0}' and TeamID='{1}' and WorkDate='{2}' and IsEnd=0", SqlText(mLoginPos.PosID), SqlText(mLoginPos.TeamID), SqlText(mLoginPos.WorkDate));
                    DataSet workLog = da.DataSetLoad(user.HostName, "BRT_PosWorkLog", sql);
                    // Any ended row blocks login, so a shift that was closed, for example by
                    // SaveCashAcc, cannot be entered again for that date.
                    if (sum.ToString() != "0")
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"当前班次已下班，不能登录！\"}");
                        return;
                    }
                    // Only the first open row is checked. An open shift held by another user
                    // blocks login; the same user passes and gets another work-log row inserted.
                    if (workLog.Tables[0].Rows.Count > 0)
                        if (workLog.Tables[0].Rows[0]["UserID"].ToString() != user.UserID)
                        {
                            context.Response.Write("{\"Status\":0, \"Msg\":\"当前班次已由" + workLog.Tables[0].Rows[0]["UserName"] + "登录，且未下班，不能登录！\"}");
                            return;
                        }

                    //收银员登录、保存登录记录
                    mLoginPos.PosWorkID = da.GetTableID(user.HostName, "BRT_PosWorkLog").ToString();
                    // The insert is positional, so the values must match the table's column order:
                    // work ID, register, shift, weather, user, work date, start time, two nulls,
                    // IsEnd 0, host name and IP.
                    sql = string.Format("insert into [BRT_PosWorkLog] values('{0}', '{1}','{2}','{3}','{4}','{5}','{6}',null,null,0,'{7}','{8}')"
    , SqlText(mLoginPos.PosWorkID), SqlText(mLoginPos.PosID), SqlText(mLoginPos.TeamID), SqlText(mLoginPos.WeatherID), SqlText(user.UserID), SqlText(mLoginPos.WorkDate), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(user.HostName), SqlText(user.IPAddress));
                    da.ExecuteSQL(user.HostName, sql);

                    PosLoginUserInfo PosloginUserInfo = new PosLoginUserInfo();
                    // Convert.ToDateTime throws on an unparseable WorkDate, as Convert.ToInt32
                    // does on a non-numeric StoID. Both cases end in the catch.
                    PosloginUserInfo.NowDate = Convert.ToDateTime(mLoginPos.WorkDate);
                    PosloginUserInfo.PosID = mLoginPos.PosID;
                    PosloginUserInfo.PosCode = mLoginPos.PosCode;
                    PosloginUserInfo.PosName = mLoginPos.PosName;
                    PosloginUserInfo.StoID =Convert.ToInt32(mLoginPos.StoID);
                    // The store code and name are always left empty in this session object.
                    PosloginUserInfo.StoCode = "";
                    PosloginUserInfo.StoName = "";
                    PosloginUserInfo.TeamID = mLoginPos.TeamID;
                    PosloginUserInfo.TeamName = mLoginPos.TeamName;
                    PosloginUserInfo.WeatherID = mLoginPos.WeatherID;
                    PosloginUserInfo.PosWorkID = mLoginPos.PosWorkID;
                    // The string dictionary, not PosloginUserInfo, is what gets cached.
                    // TokenExistTeam reads these exact keys back, so renaming one breaks that
                    // lookup. IsNegativeStock and MinDiscount exist only here.
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    // NowDate is stored using current-culture formatting and parsed back with
                    // Convert.ToDateTime, so both ends rely on the same culture.
                    dict.Add("NowDate", PosloginUserInfo.NowDate.ToString());
                    dict.Add("PosID", PosloginUserInfo.PosID);
                    dict.Add("PosCode", PosloginUserInfo.PosCode);
                    dict.Add("PosName", PosloginUserInfo.PosName);
                    dict.Add("StoID", PosloginUserInfo.StoID.ToString());
                    dict.Add("StoCode", PosloginUserInfo.StoCode);
                    dict.Add("StoName", PosloginUserInfo.StoName);
                    dict.Add("TeamID", PosloginUserInfo.TeamID);
                    dict.Add("TeamName", PosloginUserInfo.TeamName);
                    dict.Add("WeatherID", PosloginUserInfo.WeatherID);
                    dict.Add("PosWorkID", PosloginUserInfo.PosWorkID);
                    dict.Add("IsNegativeStock", mLoginPos.IsNegativeStock);
                    dict.Add("MinDiscount", mLoginPos.MinDiscount);
                    sql = "select * from FOR_PosParameters where PosID = '" + SqlText(PosloginUserInfo.PosID) + "'";
                    // Register parameters are loaded into DS but not cached. TokenExistTeam loads
                    // them again on each check.
                    PosloginUserInfo.DS = da.DataSetLoad(user.HostName, "FOR_PosParameters", sql);
                    user.PosLoginUser = PosloginUserInfo;
                    var PosData = JsonConvert.SerializeObject(user.PosLoginUser);

                    #region 保存token会话，缓存到服务器
                   // The token depends only on Moblie, server_ip, HostName and "POS". A new login
                   // by the same user on the same host therefore lands on the same key and
                   // replaces the earlier session.
                   string value = TokenHelper.Create(user.Moblie, server_ip, user.HostName, "POS");
                    var cache = Comm.RedisCacheHelper.Get<PosLoginUserInfo>(value);
                    if (cache != null)
                        Comm.RedisCacheHelper.Remove(value);
                    // Any existing entry is removed first, and the new one expires after 720
                    // minutes, which is 12 hours.
                    Comm.RedisCacheHelper.Add(value, dict, DateTime.Now.AddMinutes(720.0D));
                    #endregion

                    // IsNegativeStock and MinDiscount go into the reply as quoted strings, next to
                    // the serialized session object.
                    context.Response.Write("{\"Status\":1, \"Msg\":\"门店登录成功\",\"PosExist\":\"1\",\"IsNegativeStock\":\""+ mLoginPos.IsNegativeStock + "\",\"MinDiscount\":\""+ mLoginPos.MinDiscount + "\",\"PosData\":[" + PosData + "]}");
                }
                catch (Exception ex)
                {
                    // Unlike AuditSheet and Img, this catch writes no log entry before replying.
                    context.Response.Write("{\"Status\":0, \"Msg\":\"零售登录班次,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
            else
                context.Response.Write("{\"Status\":0, \"Msg\":\"参数为空\"}");
        }
        /// <summary>
        /// 查询门店是否已经登录
        /// </summary>
        /// <param name="context"></param>
        public void TokenExistTeam(HttpContext context)
        {
            try
            {
                // The three inputs of the token are logged so a failed lookup can be traced.
                Utils.WriteLog("Moblie: " + user.Moblie + "        server_ip: " + server_ip + "       HostName: " + user.HostName,"TokenExistTeam");
                IRDataAccess da = Common.GetDataAccess(server_ip);
                // The same token formula as loginPos is used, so this finds the entry written
                // there for this user and host.
                string value = TokenHelper.Create(user.Moblie, server_ip, user.HostName, "POS");
                Utils.WriteLog("PosUsertoken: " + value, "TokenExistTeam");
                Dictionary<string, string> dict = Comm.RedisCacheHelper.Get<Dictionary<string, string>>(value);
                // A missing or expired entry is reported with Status 1 and PosExist "0", not as an
                // error.
                if (dict == null)
                {
                    context.Response.Write("{\"Status\":1, \"Msg\":\"门店还未登录\",\"PosExist\":\"0\",\"PosData\":[]}");
                    return;
                }

                PosLoginUserInfo PosloginUserInfo = new PosLoginUserInfo();
                // Indexing the dictionary throws KeyNotFoundException if any key written by
                // loginPos is absent. That is answered as Status 0 by the catch.
                PosloginUserInfo.NowDate = Convert.ToDateTime(dict["NowDate"]);
                PosloginUserInfo.PosID = dict["PosID"];
                PosloginUserInfo.PosCode = dict["PosCode"];
                PosloginUserInfo.PosName = dict["PosName"];
                PosloginUserInfo.StoID = Convert.ToInt32(dict["StoID"]);
                PosloginUserInfo.StoCode = "";
                PosloginUserInfo.StoName = "";
                PosloginUserInfo.TeamID = dict["TeamID"];
                PosloginUserInfo.TeamName = dict["TeamName"];
                PosloginUserInfo.WeatherID = dict["WeatherID"];
                PosloginUserInfo.PosWorkID = dict["PosWorkID"];
                string sql = "select * from FOR_PosParameters where PosID = '" + SqlText(PosloginUserInfo.PosID) + "'";
                // Register parameters are read fresh from the database on every check rather than
                // taken from the cache.
                PosloginUserInfo.DS = da.DataSetLoad(user.HostName, "FOR_PosParameters", sql);
                user.PosLoginUser = PosloginUserInfo;
                var PosData = JsonConvert.SerializeObject(user.PosLoginUser);
                if (user.PosLoginUser == null)
                {
                    context.Response.Write("{\"Status\":1, \"Msg\":\"门店还未登录\",\"PosExist\":\"0\",\"PosData\":[],\"FuncData\":[]}");
                    return;
                }
                else
                {
                    // A found session is reported with PosExist "1", and the two flags come from
                    // the cached dictionary.
                    context.Response.Write("{\"Status\":1, \"Msg\":\"门店已登录\",\"PosExist\":\"1\",\"IsNegativeStock\":\"" + dict["IsNegativeStock"] + "\",\"MinDiscount\":\"" + dict["MinDiscount"] + "\",\"PosData\":[" + PosData + "],\"FuncData\":[]}");
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"门店登录班次查验异常,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }
        /// <summary>
        /// 门店登出
        /// </summary>
        /// <param name="context"></param>
        public void LoginOutPos(HttpContext context)
        {
            IRDataAccess da = Common.GetDataAccess(server_ip);
            string value = TokenHelper.Create(user.Moblie, server_ip, user.HostName, "POS");
            // The lookup uses the same token as loginPos, so it reads the same session entry.
            var dict = Comm.RedisCacheHelper.Get<Dictionary<string, string>>(value) as dynamic;//获取此token下的会话数据
            if (dict == null)
            {
                // With no cached session the reply says the store is not logged in, with PosExist
                // "0".
                context.Response.Write("{\"Status\":1, \"Msg\":\"门店还未登录\",\"PosExist\":\"0\",\"PosData\":[]}");
                return;
            }
        }
        /// <summary>
        /// 同步收银对账单
        /// </summary>
        /// <param name="list"></param>
        public void SetCashAccSheet(GetsheetHisList list)
        {
            //获取当前日期、班次的所有零售、退货的完整单据
            IRDataAccess da = Common.GetDataAccess(server_ip);
            // Two queries run in one call: every reconciliation sheet for the date, and the
            // register's payment methods. The results load into tables named BRT_CashAccSheet and
            // PosPayment.
            DataSet ds = da.DataSetLoad(user.HostName, new string[] { "BRT_CashAccSheet", "PosPayment" }, new string[]{
                "select * from BRT_CashAccSheet where SheetDate='" + SqlText(list.BeginDate) + "'",
                "select * from FOT_PosPayment where PosID='" + SqlText(list.PosID) + "'"});
            // The date's sheets are filtered in memory by shift, using a DataTable.Select
            // expression.
            DataRow[] dr = ds.Tables["BRT_CashAccSheet"].Select("TeamID = '" + SqlText(list.TeamID) + "'");
            StringBuilder sql = new StringBuilder();
            // Rows are created only when no sheet exists for this date and shift. Otherwise the
            // builder stays empty and an empty statement is sent.
            if (dr.Length == 0)
            {
                // GetSerialNumber returns one comma-joined value. Part 0 becomes SheetID and part
                // 1 becomes SheetCode.
                string[] nextNo = da.GetSerialNumber(user.HostName, Convert.ToInt32(user.LocationID), "BRT_CashAccSheet").ToString().Split(',');
                // ShowOrder is one more than the largest ShowOrder among that date's sheets. All
                // amounts start at zero, IsAcc at 0 and IsSaveAmount at false.
                sql.Append("insert into BRT_CashAccSheet(ShowOrder,SheetID,SheetCode,SheetDate,MakerID,TeamID,BeginAmount,OKAmount,AccAmount,DiffAmount,Remark,IsAcc,IsSaveAmount)" +
                    "values('" + GetMaxID(ds.Tables["BRT_CashAccSheet"]) + "','" + nextNo[0] + "','" + nextNo[1] + "','" + SqlText(list.BeginDate) + "','" + user.UserID + "','" + SqlText(list.TeamID) + "','0','0','0','0','',0,'false');");
                // Each payment method of the register gets one zeroed detail row, with DetailID
                // and ShowOrder equal to its index from 0. SaveCashAcc later updates these rows by
                // PaymentID.
                for (int i = 0; i < ds.Tables["PosPayment"].Rows.Count; i++)
                {
                    sql.Append("insert into BRT_CashAccDetail(DetailID, SheetID, PaymentID, OKAmount, AccAmount, DiffAmount, ShowOrder, Remark)" +
                        "values('" + i + "','" + nextNo[0] + "','" + ds.Tables["PosPayment"].Rows[i]["PaymentID"] + "','0','0','0','" + i + "','');");
                }
            }
            // The header and detail inserts go to the database as one batch.
            da.ExecuteSQL(user.HostName, sql.ToString());
        }
        /// <summary>
        /// Returns the largest ShowOrder in the table plus one. For an empty table Compute yields
        /// DBNull, its ToString is "", and the result is 1. With values 3 and 7 it returns 8.
        /// </summary>
        private int GetMaxID(DataTable dt)
        {
            int id = 0;
            object o = dt.Compute("max(ShowOrder)", "");
            if (o.ToString() != "")
            {
                id = Convert.ToInt32(o);
            }
            return id + 1;
        }
        /// <summary>
        /// 保存收银对账数据
        /// </summary>
        /// <param name="context"></param>
        public void SaveCashAcc(HttpContext context)
        {
            // An empty body gets no response. The body is logged before it is parsed.
            string dataTxt = new StreamReader(context.Request.InputStream).ReadToEnd();
            IRDataAccess da = Common.GetDataAccess(server_ip);
            if (!string.IsNullOrEmpty(dataTxt))
            {
                Utils.WriteLog(dataTxt,"SaveCashAcc");
                try
                {
                    CashAcc mCashAcc = JsonConvert.DeserializeObject<CashAcc>(dataTxt);
                    // System totals are summed per payment method over sheets with StatusID 1 for
                    // the given date and shift. Registers are not told apart here.
                    string sql = string.Format(@"select PaymentID,sum(BRT_PosSheetPay.CurrencyAmount) as CurrencyAmount 
                        from BRT_PosSheetPay left join BRT_PosSheet on BRT_PosSheet.SheetID = BRT_PosSheetPay.SheetID 
                        where BRT_PosSheet.StatusID = 1 and BRT_PosSheet.SheetDate = '{0}' and BRT_PosSheet.TeamID='{1}' 
                        group by PaymentID", SqlText(mCashAcc.SheetData.SheetDate), SqlText(mCashAcc.SheetData.TeamID));
                    
                    DataTable dt = da.DataSetLoad(user.HostName, "PosSheet", sql).Tables["PosSheet"];
                    StringBuilder updateStr = new StringBuilder();
                    decimal Total_CurrencyAmount = 0;
                    decimal Total_OKAmount = 0;
                    decimal Total_DiffAmount = 0;
                    foreach (CashAccDetail detail in mCashAcc.DetailData)
                    {
                        // The grouping makes each PaymentID unique, so at most one row matches and
                        // dr[0] is that total.
                        var dr = dt.Select(" PaymentID='" + SqlText(detail.PaymentID) + "'");
                        if (dr.Length != 0)
                        {
                            // DiffAmount is the counted amount minus the system amount. Counted
                            // 100 against system 95 writes 5, and the totals grow by 95, 100 and
                            // 5.
                            updateStr.Append("Update BRT_CashAccDetail set OKAmount='" + detail.OKAmount + "',AccAmount='" + dr[0]["CurrencyAmount"] + "',DiffAmount='" + (detail.OKAmount - Convert.ToDecimal(dr[0]["CurrencyAmount"])) + "' where SheetID='" + SqlText(mCashAcc.SheetData.SheetID) + "' and PaymentID='" + SqlText(detail.PaymentID) + "';");
                            Total_CurrencyAmount += Convert.ToDecimal(dr[0]["CurrencyAmount"]);
                            Total_OKAmount += detail.OKAmount;
                            Total_DiffAmount = Total_DiffAmount + detail.OKAmount - Convert.ToDecimal(dr[0]["CurrencyAmount"]);
                        }
                        else
                        {
                            // A method with no sales gets AccAmount 0 and a difference equal to
                            // the counted amount; counted 20 gives a difference of 20. Methods
                            // with sales that the client did not send are not added to any total.
                            updateStr.Append("Update BRT_CashAccDetail set OKAmount='" + detail.OKAmount + "',AccAmount='0',DiffAmount='" + detail.OKAmount + "' where SheetID='" + SqlText(mCashAcc.SheetData.SheetID) + "' and PaymentID='" + SqlText(detail.PaymentID) + "';");
                            Total_OKAmount += detail.OKAmount;
                            Total_DiffAmount += detail.OKAmount;
                        }
                    }
                    // The header receives the totals over the sent details only, plus the client's
                    // IsSaveAmount flag.
                    updateStr.Append("Update BRT_CashAccSheet set OKAmount='" + Total_OKAmount + "',AccAmount='" + Total_CurrencyAmount + "',DiffAmount='" + Total_DiffAmount + "',IsSaveAmount='" + SqlText(mCashAcc.SheetData.IsSaveAmount) + "' where SheetID='" + SqlText(mCashAcc.SheetData.SheetID) + "'");
                    // All detail updates and the header update are sent as a single batch.
                    da.ExecuteSQL(user.HostName, updateStr.ToString());

                    // Every work-log row for this shift and date is closed, on every register,
                    // with the current time. From then on loginPos refuses this shift for that
                    // date.
                    string updateEndTime =
                        @"update BRT_PosWorkLog set EndDate = '" + System.DateTime.Now.ToString()
                        + "',OffWorkDate = '" + System.DateTime.Now.ToString()
                        + "',IsEnd = 1 where TeamID='" + SqlText(mCashAcc.SheetData.TeamID) + "' and WorkDate='" + SqlText(mCashAcc.SheetData.SheetDate) + "'";
                    da.ExecuteSQL(user.HostName, updateEndTime);

                    // The saved sheet and its details are read back from the views. Amounts are
                    // cast to two decimals, IsSaveAmount becomes 0 or 1, and SheetDate uses SQL
                    // Server style 23 (yyyy-mm-dd).
                    DataSet ds = da.DataSetLoad(user.HostName, new string[] { "BRT_CashAccSheet", "BRT_CashAccDetail" }, new string[]{
                        "select SheetID,PosName,IsAcc,case when IsSaveAmount=0 then 0 else 1 end IsSaveAmount,convert(nvarchar(100),SheetDate,23) SheetDate,TeamID,TeamName,MakerID,MakerName,AccDate,convert(decimal(18,2),OKAmount) OKAmount,convert(decimal(18,2),AccAmount)AccAmount,convert(decimal(18,2),DiffAmount)DiffAmount from V_CashAccSheet where SheetID='"+ SqlText(mCashAcc.SheetData.SheetID) + "'",
                        "select PaymentID,PaymentName,convert(decimal(18,2),OKAmount)OKAmount,convert(decimal(18,2),AccAmount)AccAmount,convert(decimal(18,2),DiffAmount)DiffAmount,ShowOrder from V_CashAccDetail where SheetID='"+ SqlText(mCashAcc.SheetData.SheetID)+ "' order by ShowOrder"});
                    // Json.NET writes a DataSet as an object with one array per table, keyed by
                    // table name.
                    var PosData = JsonConvert.SerializeObject(ds);
                    context.Response.Write("{\"Status\":1, \"Msg\":\"收银对账金额确认成功\",\"PosData\":[" + PosData + "]}");
                }
                catch (Exception ex)
                {
                    context.Response.Write("{\"Status\":0, \"Msg\":\"收银对账确认金额,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
        }
        /// <summary>
        /// 收银对账金额过账
        /// </summary>
        /// <param name="context"></param>
        public void AuditCashAcc(HttpContext context)
        {
            string dataTxt = new StreamReader(context.Request.InputStream).ReadToEnd();
            IRDataAccess da = Common.GetDataAccess(server_ip);
            if (!string.IsNullOrEmpty(dataTxt))
            {
                try
                {
                    CashAcc mCashAcc = JsonConvert.DeserializeObject<CashAcc>(dataTxt);
                    // IsAcc comes from the client, and AccDate is the server's current time,
                    // formatted with the current culture into the statement.
                    string sql = string.Format("update BRT_CashAccSheet set IsAcc='{0}',AccDate='{1}' where SheetID='{2}'", SqlText(mCashAcc.SheetData.IsAcc),System.DateTime.Now, SqlText(mCashAcc.SheetData.SheetID));
                    da.ExecuteSQL(user.HostName, sql);
                    context.Response.Write("{\"Status\":1, \"Msg\":\"收银对账金额过账成功\"}");
                }
                catch (Exception ex)
                {
                    context.Response.Write("{\"Status\":0, \"Msg\":\"收银对账金额过账,异常描述：" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
        }
    }
}
