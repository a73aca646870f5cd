/*
 * HTTP handler actions for the mobile app's accounts and sessions: registering, removing and
 * re-passwording a phone number's AppUser row, logging in against a remote ERP server, choosing a
 * company, keep-alive and logout, plus barcode and QR images. AppUser rows live in the local
 * database reached through Data.DbHelperSQL, and each row's ServerIP picks the remote server whose
 * IRDataAccess and IRUsersManage handle ERP users and functions. UserLogin sets the shared token
 * and server_ip fields and stores a Model.userInfo under the token in Comm.Common.dic.
 * set_company, AppUser_Edit, isAlive and Login_out then work from that entry, so login has to come
 * first. Passwords are stored as salted PBKDF2 strings from HashPassword, and PasswordMatches
 * still accepts older plain-text rows, which UserLogin rewrites as hashes.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using AppWebService.Comm;
using System.Linq;

namespace AppWebService
{
    public partial class AppWebService : System.Web.IHttpHandler
    {
        /// <summary>
        /// 条形码生成
        /// </summary>
        /// <param name="context"></param>
        public void tiaoxingma(HttpContext context)
        {
            // The text comes straight from the query string, and 300 and 90 are the same Code 128
            // size that MaImg uses for mhmImg.
            var data = context.Request.QueryString["data"];
            var bytes = QRCodeGenerator.GenerateCode128Bytes(data, 300, 90);
            context.Response.ContentType = "image/png";
            context.Response.BinaryWrite(bytes);
            // Response.End stops the request here, so nothing is written after the image bytes.
            context.Response.End();
        }

        /// <summary>
        /// 二维码生成
        /// </summary>
        /// <param name="context"></param>
        public void MaImg(HttpContext context)
        {
            var data = context.Request.QueryString["data"];

            // Both images go back as Base64 strings in one JSON object: ewmImg is the 150 by 150
            // QR code, mhmImg is the same barcode that tiaoxingma sends, and openType is a fixed
            // one-item array.
            var model = new
            {
                ewmImg = Convert.ToBase64String(QRCodeGenerator.GenerateQRBytes(data, 150, 150)),
                mhmImg = Convert.ToBase64String(QRCodeGenerator.GenerateCode128Bytes(data, 300, 90)),
                openType = new string[] { "image/jpeg" }
            };
            context.Response.ContentType = "application/json";
            context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(model));
            context.Response.End();
        }

        /// <summary>
        /// 添加APP申请用户
        /// </summary>
        /// <param name="context"></param>
        public void AppUser_Add(HttpContext context)
        {
            try
            {
                // The reply codes are "1" when the phone is inserted or is already registered to
                // the same server, "0" when the insert affected no rows, "2" when the phone is
                // registered to another server, and "3" on an exception.
                string Moblie = context.Request.QueryString["Moblie"];
                string UserCode = context.Request.QueryString["UserCode"];
                // The password is read from the form body first, and from the query string only
                // when the form has no UserPwd field.
                string UserPwd = context.Request.Form["UserPwd"] ?? context.Request.QueryString["UserPwd"];
                string ServerIP = context.Request.QueryString["ServerIP"];
                string DatabaseName = context.Request.QueryString["DatabaseName"];
                string sql = "SELECT * FROM AppUser WHERE Moblie=@Moblie";
                // Rows are matched by phone number only, and when several rows exist, Rows[0] is
                // treated as the registration.
                var dt = Data.DbHelperSQL.Query(sql, SqlParam("@Moblie", Moblie)).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    sql = "insert into AppUser(Moblie,UserCode,UserPwd,ServerIP,DatabaseName)values(@Moblie,@UserCode,@UserPwd,@ServerIP,@DatabaseName)";
                    // Only the string from HashPassword is stored, and its fresh random salt makes
                    // the same password hash differently on each call.
                    int res = Data.DbHelperSQL.ExecuteSql(sql, SqlParam("@Moblie", Moblie), SqlParam("@UserCode", UserCode), SqlParam("@UserPwd", HashPassword(UserPwd)), SqlParam("@ServerIP", ServerIP), SqlParam("@DatabaseName", DatabaseName));
                    if (res > 0)
                        context.Response.Write("1");
                    else
                        context.Response.Write("0");
                }
                else
                {
                    // An existing registration is never overwritten, and its stored password is
                    // left unchanged; only the ServerIP comparison decides between "1" and "2".
                    if (dt.Rows[0]["ServerIP"].ToString() == ServerIP)
                        context.Response.Write("1");
                    else
                        context.Response.Write("2");
                }
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("{\"Status\":\"0\",\"Msg\":\"申请失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}", "AppUser_Add");
                // Any exception, including one from the database, ends with "3" in strMsg, which
                // is written below.
                strMsg = "3";
            }
            context.Response.Write(strMsg);
        }

        /// <summary>
        /// 获取公告
        /// </summary>
        /// <param name="context"></param>
        public void getNotice(HttpContext context)
        {
            try
            {
                // Convert.ToInt32 gives 0 when Version is missing and throws on non-numeric text,
                // which the catch reports as Status 0.
                int Version = Convert.ToInt32(context.Request.QueryString["Version"]);
                string sqlConnStr = ConfigurationManager.ConnectionStrings["AppUserDBConn"].ToString(); //配置文件读取
                // A new SqlSugar client is built on every call from the AppUserDBConn connection
                // string, and IsAutoCloseConnection closes the connection after the query.
                SqlSugar.SqlSugarClient _db = new SqlSugar.SqlSugarClient(new SqlSugar.ConnectionConfig() { ConnectionString = sqlConnStr, DbType = SqlSugar.DbType.SqlServer, IsAutoCloseConnection = true });
                // Only notices flagged isUsing for exactly this version are returned, and no match
                // still answers Status 1 with an empty List array.
                var versionNotice = _db.Queryable<VersionNotice>().Where(it => it.isUsing == true && it.versionID == Version).ToList();
                strMsg = "{\"Status\":\"1\",\"Msg\":\"获取成功\",\"List\":" + JsonConvert.SerializeObject(versionNotice) + "}";

            }
            catch (Exception e)
            {
                // The log category is AppUser_Add, so notice failures are filed under that name.
                Comm.Utils.WriteLog("{\"Status\":\"0\",\"Msg\":\"获取失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}", "AppUser_Add");
                strMsg = "{\"Status\":\"0\",\"Msg\":\"获取失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}";
            }
            context.Response.Write(strMsg);
        }

        /// <summary>
        /// 删除APP申请用户
        /// </summary>
        /// <param name="context"></param>
        public void AppUser_Del(HttpContext context)
        {
            // The reply codes are "0" for an unknown phone, "2" for a phone registered to another
            // server, "1" after the delete, and "3" on an exception.
            string Moblie = context.Request.QueryString["Moblie"];
            string ServerIP = context.Request.QueryString["ServerIP"];
            
            try
            {
                string sql = "select * from AppUser where Moblie=@Moblie";
                var dt = Data.DbHelperSQL.Query(sql, SqlParam("@Moblie", Moblie)).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows[0]["ServerIP"].ToString() != ServerIP)
                        strMsg = "2";
                    else
                    {
                        // The delete repeats the ServerIP condition, so it removes only the row
                        // that passed the check above. res is not inspected, so "1" is reported
                        // once the statement runs.
                        sql = "delete from AppUser where Moblie=@Moblie and ServerIP=@ServerIP";
                        Comm.Utils.WriteLog(sql, "AppUser_Del");
                        int res = Data.DbHelperSQL.ExecuteSql(sql, SqlParam("@Moblie", Moblie), SqlParam("@ServerIP", ServerIP));
                        strMsg = "1";
                    }
                }
                else
                    strMsg = "0";
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("{\"Status\":\"0\",\"Msg\":\"禁用失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}", "禁用异常");
                strMsg = "3";
            }
            // Every outcome code, including "3", is logged before it is returned.
            Comm.Utils.WriteLog(strMsg, "禁用返回数据");
            context.Response.Write(strMsg);
        }

        /// <summary>
        /// 编辑密码
        /// </summary>
        /// <param name="context"></param>
        public void AppUser_PwdEdit(HttpContext context)
        {
            string Moblie = context.Request.QueryString["Moblie"];
            // As in AppUser_Add, a form value takes precedence over a query-string value.
            string UserPwd = context.Request.Form["UserPwd"] ?? context.Request.QueryString["UserPwd"];
            try
            {
                string sql = "Update AppUser set UserPwd=@UserPwd where Moblie=@Moblie";
                // The new password is stored as a fresh salted hash. "1" is returned whenever the
                // statement runs, even if no row has this phone; only an exception gives "3".
                Data.DbHelperSQL.ExecuteSql(sql, SqlParam("@UserPwd", HashPassword(UserPwd)), SqlParam("@Moblie", Moblie));
                strMsg = "1";
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("{\"Status\":\"0\",\"Msg\":\"erp用户修改密码,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}", "erp用户修改密码");
                strMsg = "3";
            }
            context.Response.Write(strMsg);
        }

        /// <summary>
        /// Changes the password of the user logged in under the current token. The old password
        /// must equal the plain password kept in the session. The local AppUser row then gets a new
        /// hash, and the remote FOT_User row gets the new plain password. An empty body writes no
        /// reply.
        /// </summary>
        public void AppUser_Edit(HttpContext context)
        {

            String bodyStr = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                try
                {
                    Model.Login model = JsonConvert.DeserializeObject<Model.Login>(bodyStr);
                    // The indexer throws KeyNotFoundException when no session exists for the
                    // token, and the catch turns that into a failure reply.
                    var user = Comm.Common.dic[token];
                    if (model.oldPassword == user.userData.Password)
                    {
                        int res = Data.DbHelperSQL.ExecuteSql("update AppUser set UserPwd=@UserPwd where Moblie=@Moblie", SqlParam("@UserPwd", HashPassword(model.password)), SqlParam("@Moblie", user.userData.Moblie));
                        RemotingUtility.IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                        // The remote update runs only when exactly one local row changed; zero or
                        // several rows give the failure reply.
                        if (res == 1)
                        {
                            // The remote statement is built as text, so SqlText doubles single
                            // quotes in the values. this.user is the field, while user above is
                            // the local session entry.
                            dataAccess.ExecuteSQL(this.user.HostName, "update FOT_User set Password='" + SqlText(model.password) + "' where UserID='" + SqlText(user.userData.UserID) + "'");
                            // Removing the session forces a new login, as the success message
                            // asks.
                            Comm.Common.dic.Remove(token);
                            context.Response.Write("{\"Status\":1, \"Msg\":\",密码修改成功,请重新登录\"}");
                        }
                        else
                            context.Response.Write("{\"Status\":\"0\",\"Msg\":\"密码修改失败\"}");
                    }
                    else
                        context.Response.Write("{\"Status\":\"0\",\"Msg\":\"原密码错误！\"}");
                }
                catch (Exception e)
                {
                    Comm.Utils.WriteLog("AppUser_Edit异常捕获：" + e.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"密码修改失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="context"></param>
        public void UserLogin(HttpContext context)
        {
            // The body is a JSON Model.Login with phone and password. The local AppUser row
            // supplies the server, database and user code for the remote PhoneLogin. The remote
            // user row must be neither deleted nor locked. On success a new token and session are
            // created, and the user's locations are returned.
            String bodyStr = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                try
                {
                    Model.Login model = JsonConvert.DeserializeObject<Model.Login>(bodyStr);
                    string sql = "select * from AppUser where Moblie=@Moblie";
                    var dt = Data.DbHelperSQL.Query(sql, SqlParam("@Moblie", model.Moblie)).Tables[0];
                    // An unknown phone is refused before any remote server is contacted.
                    if (dt.Rows.Count == 0)
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"账号还未申请,请联系管理员\"}");
                        return;
                    }
                    if (!PasswordMatches(model.password, dt.Rows[0]["UserPwd"].ToString()))
                    {
                        context.Response.Write("{\"Status\":0, \"Msg\":\"账号密码已变更,请重新申请\"}");
                        return;
                    }
                    // A stored value equal to the typed password is an old plain-text row, so it
                    // is rewritten as a hash and later logins take the hashed path.
                    if (model.password == dt.Rows[0]["UserPwd"].ToString())//还是原文的旧记录改存哈希
                        Data.DbHelperSQL.ExecuteSql("update AppUser set UserPwd=@UserPwd where Moblie=@Moblie", SqlParam("@UserPwd", HashPassword(model.password)), SqlParam("@Moblie", model.Moblie));

                    // These values set the shared server_ip field, and they decide where and as
                    // whom the remote login runs; the app supplies only phone and password.
                    server_ip = dt.Rows[0]["ServerIP"].ToString();
                    model.database_name = dt.Rows[0]["DatabaseName"].ToString();
                    model.username = dt.Rows[0]["UserCode"].ToString();

                    RemotingUtility.IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    RemotingUtility.IRUsersManage users = Comm.Common.GetRemotingFactory(server_ip).CreatePUsersManage();
                    DataSet ds_user = users.PhoneLogin(model.database_name, model.username, model.password);

                    // A null DataSet from PhoneLogin means the credentials or the authorisation
                    // failed.
                    if (ds_user == null)
                    {
                        context.Response.Write("{\"Status\": 0, \"Msg\": \"错误提示：用户名或密码无效或用户名没有授权！\"}");
                        return;
                    }

                    DataRow row = ds_user.Tables["FOT_User"].Rows[0];
                    // IsDeleted and IsLocked are compared as text with "False", so any other text,
                    // including the empty string from a DB null, blocks login.
                    if (row["IsDeleted"].ToString() != "False")
                    {
                        context.Response.Write("{\"Status\": 0, \"Msg\": \"错误提示：用户未激活，无法登录系统，请与管理员联系！\"}");
                        return;
                    }
                    if (row["IsLocked"].ToString() != "False")
                    {
                        context.Response.Write("{\"Status\": 0, \"Msg\": \"错误提示：用户已锁定，无法登录系统，请与管理员联系！\"}");
                        return;
                    }


                    // These values fill the shared user field. Password keeps the plain password,
                    // which AppUser_Edit compares with the old password it receives.
                    user.UserID = row["UserID"].ToString();
                    user.UserCode = row["UserCode"].ToString();
                    user.UserName = row["UserName"].ToString();
                    user.IsSys = Convert.ToBoolean(row["IsSys"]);
                    user.IPAddress = model.IPAddress;
                    user.DataBaseName = model.database_name;
                    user.ServerIP = server_ip;
                    user.Moblie = model.Moblie;
                    user.Password = model.password;

                    Model.userInfo modelNew = new Model.userInfo();
                    modelNew.CreateDate = DateTime.Now;
                    modelNew.userData = user;
                    string DATE = DateTime.Now.ToString("yyyyMMddHHmmss");
                    // The token combines phone, server, the current HostName and a
                    // second-resolution timestamp. HostName is set to "App-" plus the token only
                    // afterwards, so Create receives the value the field held before.
                    token = Comm.TokenHelper.Create(model.Moblie, server_ip, user.HostName, DATE);
                    user.HostName = "App-" + token;

                    // Any entry already under this token is dropped first, because Dictionary.Add
                    // throws on a duplicate key.
                    if (Comm.Common.dic.ContainsKey(token))
                        Comm.Common.dic.Remove(token);
                    Comm.Common.dic.Add(token, modelNew);

                    // The FOR_LocationUser rows become the Company array, whose entries the app
                    // sends back to set_company.
                    string locOppowerJson = Comm.Common.DataTableToJson(ds_user.Tables["FOR_LocationUser"]);

                    // JsonConvert.ToString adds the quotes and escaping for UserCode and UserName.
                    context.Response.Write("{\"Status\":1, \"Msg\":\"登录成功！\", \"Data\":{\"Token\":\"" + token + "\", \"UserCode\":" + JsonConvert.ToString(user.UserCode) +
                        ", \"UserName\":" + JsonConvert.ToString(user.UserName) + ", \"Company\":[" + locOppowerJson + "]}}");

                }
                catch (Exception e)
                {
                    Comm.Utils.WriteLog("UserLogin,异常捕获：" + e.Message, "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"Webservice数据库配置错误,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
            else
                context.Response.Write("{\"Status\":0, \"Msg\":\"json参数不能为空\"}");
        }

        /// <summary>
        /// Second login step. It copies the location, organisation and storage the app picked into
        /// the session user, and it warns when maintenance is near expiry. It then returns the
        /// local app functions, the remote function grants and the location's active parameters. An
        /// empty body gets a Status 0 reply.
        /// </summary>
        private void set_company(HttpContext context)
        {
            string msg = "";
            String bodyStr = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
            if (!string.IsNullOrEmpty(bodyStr))
            {
                try
                {
                    //json反序列化
                    Model.loginCompany para = JsonConvert.DeserializeObject<Model.loginCompany>(bodyStr);
                    
                                            
                    // This assigns the shared user field from the session entry; a missing token
                    // throws and ends in the catch.
                    user = Comm.Common.dic[token].userData;
                    RemotingUtility.IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    RemotingUtility.IRUsersManage users = Comm.Common.GetRemotingFactory(server_ip).CreatePUsersManage();
                    //客户端公司情况获取
                    int mmsc = users.ServerPhoneLogin(token, user.UserID, user.UserCode, user.UserName, user.HostName, user.IPAddress, user.DataBaseName, para.LocID, para.LocCode, para.LocName);

                    // A negative mmsc gives the expired message. Values from 0 to 10 give a
                    // days-left warning, so 3 gives the three-day text. Larger values leave msg
                    // empty, and selection continues in every case.
                    if (mmsc < 0)
                        msg = "您的软件维护费已经到期，请及时续费！";
                    else if (mmsc <= 10)
                        msg = "您的软件维护费将于" + mmsc.ToString() + "天后到期，请及时续费！";

                    user.LocationID = para.LocID;
                    user.LocationCode = para.LocCode;
                    user.LocationName = para.LocName;
                    user.LocationShortName = para.ShortName;
                    user.OrganizationID = para.OrgID;
                    user.OrganizationCode = para.OrgCode;
                    user.OrganizationName = para.OrgName;
                    user.StorageID = para.StoID;
                    user.StorageCode = para.StoCode;
                    user.StorageName = para.StoName;
                    DataTable check_table = new DataTable();
                    // Only the first column of the first FOT_Location row is read, and the text
                    // "1" sets OrganizationType to true. An unknown LocID leaves no row, and
                    // Rows[0] throws.
                    check_table = dataAccess.DataSetLoad(user.HostName, "FOT_Location", "select * from FOT_Location where locid = '" + SqlText(para.LocID) + "'").Tables[0];
                    if (check_table.Rows[0][0].ToString() == "1")
                        user.OrganizationType = true;
                    else
                        user.OrganizationType = false;

                    // The session entry is replaced by a fresh userInfo, so its CreateDate
                    // restarts now.
                    Model.userInfo modelNew = new Model.userInfo();
                    modelNew.CreateDate = DateTime.Now;
                    modelNew.userData = user;
                    Comm.Common.dic.Remove(token);
                    Comm.Common.dic.Add(token, modelNew);

                    // Local app functions for this phone are ordered by ShowOrder, and the same
                    // table is later passed with the remote list to GetFuncJson.
                    string sql = "select FuncID,FuncCode,FuncName,ParentID,TypeID,ShowOrder,Quick_Entry,Common,Enabled,Img,TypeCode from App_FuncUser a left join AppUser b on UserID=id where Moblie=@Moblie order by ShowOrder";
                    check_table = Data.DbHelperSQL.Query(sql, SqlParam("@Moblie", user.Moblie)).Tables[0];
                    string AppFuncJson = Comm.Common.GetAppFuncJson(check_table);
                    // This is a union of the functions granted through roles and those granted
                    // directly to the user, with FuncGrade 1 excluded; DISTINCT removes the
                    // duplicates that UNION ALL keeps.
                    sql = string.Format(@"SELECT DISTINCT * FROM (SELECT FOT_Function.FuncID,FOT_Function.FuncCode, FOT_Function.FuncName, FOT_Function.FuncGrade, FOT_Function.ParentId 
                           FROM FOT_User INNER JOIN FOR_UserRole ON FOT_User.UserID = FOR_UserRole.UserID 
                           INNER JOIN FOR_RoleFunction ON FOR_UserRole.RoleID = FOR_RoleFunction.RoleID 
                           INNER JOIN FOT_Role ON FOR_UserRole.RoleID = FOT_Role.RoleID AND FOR_RoleFunction.RoleID = FOT_Role.RoleID 
                           INNER JOIN FOT_Function ON FOR_RoleFunction.FuncID = FOT_Function.FuncID 
                           Where FuncGrade<>1 and FOT_User.UserID = '{0}' union all
                        SELECT FOT_Function.FuncID, FOT_Function.FuncCode, FOT_Function.FuncName, FOT_Function.FuncGrade, FOT_Function.ParentId 
                          FROM FOT_User INNER JOIN FOR_UserFunction ON FOT_User.UserID = FOR_UserFunction.UserID 
                          INNER JOIN FOT_Function ON FOR_UserFunction.FuncID = FOT_Function.FuncID Where FuncGrade<>1 and FOT_User.UserID = '{0}')a", SqlText(user.UserID));
                    var function = dataAccess.DataSetLoad(user.HostName, "FOT_Function", sql).Tables[0];
                    var FuncJson = Comm.Common.GetFuncJson(check_table, function);
                    // Only parameters marked IsUse = 1 for the chosen location are returned,
                    // serialized as a JSON array of rows.
                    sql = string.Format("select * from FOD_Parameter where LocID = '{0}' and IsUse = 1", SqlText(user.LocationID));
                    check_table = dataAccess.DataSetLoad(user.HostName, "FOD_Parameter", sql).Tables[0];
                    string fodparameter = JsonConvert.SerializeObject(check_table);

                    // msg is empty unless the maintenance check above produced a warning.
                    context.Response.Write("{\"Status\":1, \"Msg\":\"" + msg + "\"," + 
                        "\"AppFunc\":" + AppFuncJson + "," +
                        "\"Func\":" + FuncJson + "," +
                        "\"FOD_Parameter\":" + fodparameter + "}");
                }
                catch (Exception e)
                {
                    Comm.Utils.WriteLog("set_company,异常捕获：" + e.ToString(), "异常处理");
                    context.Response.Write("{\"Status\":0, \"Msg\":\"选择分公司失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
                }
            }
            else
                context.Response.Write("{\"Status\":0, \"Msg\":\"json参数不能为空\"}");
        }

        /// <summary>
        /// 交互保持
        /// </summary>
        /// <param name="context"></param>
        public void isAlive(HttpContext context)
        {
            try
            {
                // The reply depends only on Comm.Common.isAlive for the shared token field.
                if (Comm.Common.isAlive(token))
                {
                    context.Response.Write("{\"Status\":1, \"Msg\":\"交互成功\"}");
                }
                else
                    context.Response.Write("{\"Status\":0, \"Msg\":\"交互失败\"}");
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("isAlive,异常捕获：" + e.ToString(), "异常处理");
                context.Response.Write("{\"Status\":0, \"Msg\":\"交互保持失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="context"></param>
        public void Login_out(HttpContext context)
        {
            try
            {
                // The remote session is ended first. If Login_Out throws, the local dictionary
                // entry and the Redis key stay in place.
                Comm.Utils.WriteLog("token：" + token + ",server_ip:" + server_ip, "退出日志");
                RemotingUtility.IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                RemotingUtility.IRUsersManage users = Comm.Common.GetRemotingFactory(server_ip).CreatePUsersManage();
                users.Login_Out(token);
                Comm.Common.dic.Remove(token);
                // This key passes the fixed text POS where UserLogin passes a timestamp, so it
                // differs from the session token.
                string login = Comm.TokenHelper.Create(user.Moblie, server_ip, user.HostName, "POS");
                Comm.RedisCacheHelper.Remove(login);
                context.Response.Write("{\"Status\":1, \"Msg\":\"登录注销成功\"}");
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("Login_out,异常捕获：" + e.ToString(), "异常处理");
                context.Response.Write("{\"Status\":0, \"Msg\":\"登录退出失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }

        /// <summary>
        /// 转义SQL文本值中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubling quotes keeps a value inside a '...' SQL literal, so O'Neil becomes O''Neil.
            // A null object becomes an empty string through Convert.ToString.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 密码的加盐哈希（PBKDF2）：16字节盐加16字节哈希的Base64
        /// </summary>
        private static string HashPassword(string password, byte[] salt = null)
        {
            // With no salt given, 16 random bytes are drawn. When PasswordMatches passes the
            // stored salt, the same password reproduces the same string.
            if (salt == null)
            {
                salt = new byte[16];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            }
            // PBKDF2 runs 10000 iterations. The Base64 covers salt then hash, 16 + 16 = 32 bytes,
            // which is 44 characters.
            using (var pbkdf2 = new Rfc2898DeriveBytes(Convert.ToString(password), salt, 10000))
                return Convert.ToBase64String(salt.Concat(pbkdf2.GetBytes(16)).ToArray());
        }

        /// <summary>
        /// 校验密码；还未哈希的旧记录按原文比较
        /// </summary>
        private static bool PasswordMatches(string password, string stored)
        {
            byte[] bytes = null;
            // A FormatException only means the stored value is not Base64, and the check below
            // treats that as plain text.
            try { bytes = Convert.FromBase64String(stored); } catch (FormatException) { }
            // Anything that does not decode to exactly 32 bytes is taken as an old plain-text
            // password and compared directly.
            if (bytes == null || bytes.Length != 32)
                return password == stored;
            // The first 16 decoded bytes are the salt, and rehashing the given password with them
            // must reproduce the whole stored string.
            return HashPassword(password, bytes.Take(16).ToArray()) == stored;
        }

        /// <summary>
        /// 生成文本类型的SQL参数
        /// </summary>
        private static SqlParameter SqlParam(string name, object value)
        {
            // Every value is sent as a string parameter, and a null value becomes an empty string
            // rather than DBNull.
            return new SqlParameter(name, Convert.ToString(value));
        }
    }
}
