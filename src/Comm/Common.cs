/*
 * Provides the shared helpers behind the web service's request handlers: resolving a client token
 * to a user and a remoting server, running queries on that server, and turning DataTables into
 * JSON for the app. Login state lives in Redis as a string dictionary per token, which CheckLogin
 * reads to build a Model.User, while an in-process dictionary gives a separate ten-minute sliding
 * cache that getServerIP reads. Query requests arrive as JSON and are turned into SQL by QueryData
 * or QueryData1 with CreateFilter and SqlName. They run through IRDataAccess on the user's server
 * and go back as hand-built JSON via DataTableToJson. The menu and sheet builders map DataRows
 * onto model objects by matching column names to property names through reflection.
 */
using DBUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemotingUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;

namespace AppWebService.Comm
{
    /// <summary>
    /// Stateless apart from the static dic cache and the ClientSys.User.RemotingFactory that
    /// GetDataAccess assigns, so every member is static and is shared by all concurrent requests.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Process-wide token to userInfo cache shared by all requests; a ConcurrentDictionary sits
        /// behind the IDictionary interface so the reads and removals from parallel requests do not
        /// corrupt it. Each entry's CreateDate is its last-touch time, which getServerIP and
        /// ClearDic compare against a 10-minute limit.
        /// </summary>
        public static IDictionary<string, Model.userInfo> dic = new System.Collections.Concurrent.ConcurrentDictionary<string, Model.userInfo>();
        /// <summary>
        /// Returns a remote data-access proxy for the given server, or null after logging if
        /// building it throws.
        /// </summary>
        public static IRDataAccess GetDataAccess(string ServerIP)
        {
            IRDataAccess dataAccess;
            try
            {
                IRemotingFactory factory = GetRemotingFactory(ServerIP);
                // Side effect: the factory is also stored in the shared
                // ClientSys.User.RemotingFactory, which the DataExport overload without a user
                // reads later, so that overload sees whichever server was resolved last by any
                // request.
                ClientSys.User.RemotingFactory = factory;
                dataAccess = factory.CreatePDataAccess();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "Common.GetDataAccess");
                return null;
            }
            return dataAccess;
        }

        /// <summary>
        /// 该服务器的远程工厂；并发请求各用各的，不读共享的 ClientSys.User.RemotingFactory
        /// </summary>
        public static IRemotingFactory GetRemotingFactory(string ServerIP)
        {
            string url = "tcp://" + ServerIP + "/RemotingFactory";
            return (IRemotingFactory)Activator.GetObject(typeof(IRemotingFactory), url);
        }

        /// <summary>
        /// 验证登录
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static Model.Enums.EnumLogin CheckLogin(string token, out Model.User user)
        {
            user = null;
            Dictionary<string, string> DIC_User;
            // A null or empty token is treated as 非法登录, which is different from a token that
            // simply has no Redis entry.
            if (string.IsNullOrEmpty(token))
            {
                return Model.Enums.EnumLogin.非法登录;
            }
            // The Redis value is the string dictionary written at login; SetUser later reads its
            // keys, such as UserID, DataBaseName and LocationID, by name.
            DIC_User = RedisCacheHelper.Get<Dictionary<string, string>>(token);
            if (DIC_User == null)
            {
                return Model.Enums.EnumLogin.未登录或已掉线;
            }
            string ServerIP = DIC_User["server_ip"];
            if (ServerIP == null)
            {
                return Model.Enums.EnumLogin.未登录或已掉线;
            }
            // da is used only by SetUser, which looks up the location type; the user manager below
            // is created from a fresh factory for the same server.
            IRDataAccess da = GetDataAccess(ServerIP);
            IRUsersManage ius = GetRemotingFactory(ServerIP).CreatePUsersManage();

            // TokenLogin is checked against the database named in the cached session: 1 means the
            // session is valid, 0 means expired or logged out, and any other value is reported as
            // 非法登录.
            int blogin = ius.TokenLogin(DIC_User["DataBaseName"], token);

            if (blogin == 1)
            {
                user = SetUser(DIC_User, da);
                return Model.Enums.EnumLogin.登录成功;
            }
            else if (blogin == 0)
            {
                return Model.Enums.EnumLogin.未登录或已掉线;
            }
            else
            {
                return Model.Enums.EnumLogin.非法登录;
            }
        }

        /// <summary>
        /// Copies the cached session fields into a new Model.User and then asks the user's database
        /// for the location type, which sets IsHeadOffice. ServerIP is not among the copied fields.
        /// </summary>
        private static Model.User SetUser(Dictionary<string, string> DIC_User, IRDataAccess da)
        {
            Model.User User = new Model.User();
            User.UserID = DIC_User["UserID"];
            User.UserCode = DIC_User["UserCode"];
            User.UserName = DIC_User["UserName"];
            // bool.Parse accepts only "True" or "False", in any case and with surrounding
            // whitespace, and throws on anything else, so the session writer must store IsSys in
            // that form.
            User.IsSys = bool.Parse(DIC_User["IsSys"]);
            User.HostName = DIC_User["HostName"];
            User.IPAddress = DIC_User["IPAddress"];
            User.DataBaseName = DIC_User["DataBaseName"];
            User.LocationID = DIC_User["LocationID"];
            User.LocationCode = DIC_User["LocationCode"];
            User.LocationName = DIC_User["LocationName"];
            User.LocationShortName = DIC_User["LocationShortName"];
            User.OrganizationID = DIC_User["OrganizationID"];
            User.OrganizationCode = DIC_User["OrganizationCode"];
            User.OrganizationName = DIC_User["OrganizationName"];
            User.StorageID = DIC_User["StorageID"];
            User.StorageCode = DIC_User["StorageCode"];
            User.StorageName = DIC_User["StorageName"];
            // LocationID comes from the session and is inserted unquoted, so the query expects a
            // numeric LocID.
            string sql = string.Format(@"select LocTypeID from FOT_Location where LocID={0}", User.LocationID);
            object obj = da.GetFieldValue(User.HostName, sql);
            // IsHeadOffice is set only when a value comes back; with no matching location it keeps
            // the model's default. The result is true when LocTypeID prints as 1.
            if (obj != null)
                User.IsHeadOffice = obj.ToString() == "1";
            return User;
        }

        /// <summary>
        /// Looks a token up in the in-process dic cache and returns the server IP from the cached
        /// user, or an empty string with user set to null when the token is missing, expired or a
        /// lookup throws.
        /// </summary>
        public static string getServerIP(string token, out Model.User user)
        {
            try
            {
                string serverIp = "";

                // Runs before the lookup so that at least one stale entry for some other token is
                // evicted on every call.
                ClearDic();

                if (dic.ContainsKey(token))
                {
                    // DateDiff gives whole minutes, so an entry last touched 11 minutes ago is
                    // dropped and counts as a miss, while one touched exactly 10 minutes ago is
                    // still served.
                    if (DateDiff(dic[token].CreateDate, DateTime.Now) > 10)
                    {
                        dic.Remove(token);
                        user = null;
                        serverIp = "";
                    }
                    else
                    {
                        // A hit refreshes CreateDate, which makes the 10-minute limit a sliding
                        // window measured from the last use and not from creation.
                        dic[token].CreateDate = DateTime.Now;
                        // Writes the lookup token back onto the cached user so callers that read
                        // user.Token get the token they passed in.
                        dic[token].userData.Token = token;
                        user = dic[token].userData;
                        serverIp = user.ServerIP;
                    }
                }
                else
                {
                    user = null;
                    serverIp = "";
                }
                return serverIp;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "获取用户服务器Ip异常");
                user = null;
                return "";
            }
        }

        /// <summary>
        /// Evicts at most one entry per call: FirstOrDefault stops at the first key whose entry is
        /// more than 10 minutes old, and the null check covers the case where nothing has expired.
        /// </summary>
        public static void ClearDic()
        {
            var removeKey = dic.Keys.FirstOrDefault(item2 => DateDiff(dic[item2].CreateDate, DateTime.Now) > 10);
            if (removeKey != null)
                dic.Remove(removeKey);
        }

        /// <summary>
        /// Returns the absolute gap between two times in whole minutes, with seconds truncated. For
        /// example, 1 day 2 hours 5 minutes 50 seconds gives 1*24*60 + 2*60 + 5 = 1565.
        /// </summary>
        public static int DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            int dateDiff = 0;
            try
            {
                TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
                TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
                // Duration() makes the result the same whichever argument is the later one.
                TimeSpan ts3 = ts1.Subtract(ts2).Duration();
                // Days, Hours and Minutes are the components of the span, so adding them up
                // converts it to total minutes.
                dateDiff = ts3.Days * 24 * 60 + ts3.Hours * 60 + ts3.Minutes;
            }
            catch
            {
            }
            return dateDiff;
        }

        /// <summary>
        /// web判断客户端是否在线
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool isAlive(string token)
        {
            Dictionary<string, string> obj = RedisCacheHelper.Get<Dictionary<string, string>>(token);
            if (obj == null)
                return false;

            // The entry is removed and added again because the re-add with an absolute expiry is
            // how this helper sets a new lifetime; the stored dictionary itself is unchanged.
            RedisCacheHelper.Remove(token);
            RedisCacheHelper.Add<Dictionary<string, string>>(token, obj, DateTime.Now.AddMinutes(10));
            return true;
        }

        /// <summary>
        /// web判断客户端是否在线
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool isPosAlive(string token)
        {
            Dictionary<string, string> obj = RedisCacheHelper.Get<Dictionary<string, string>>(token);
            if (obj == null)
                return false;

            RedisCacheHelper.Remove(token);
            RedisCacheHelper.Add<Dictionary<string, string>>(token, obj, DateTime.Now.AddMinutes(10));
            return true;
        }

        /// <summary>
        /// Asks the user's server to run a stored procedure and return its result as a zip of XML
        /// files, then unpacks it under SyncDataReport in the web root and loads every XML file
        /// into one DataSet. It returns null when the server sends nothing and an empty DataSet
        /// when no download proxy is available.
        /// </summary>
        public static DataSet DataExport(Model.User user, string spName, ArrayList parName, ArrayList parValue)
        {

            IRDownLoadFile ird = GetRemotingFactory(user.ServerIP).CreatePDownLoadFile();
            // The working folder is keyed by LocationCode and UserCode, so two exports for the
            // same user and location share one folder. HttpContext.Current requires this to run
            // inside a web request.
            string filePath = HttpContext.Current.Server.MapPath("./") + "\\SyncDataReport\\" + user.LocationCode + "_" + user.UserCode;
            string fileName = filePath + "\\" + user.LocationCode + "_" + user.UserCode + ".zip";
            DataSet dataSet = new DataSet();
            if (ird != null)
            {
                byte[] somedata = ird.DataExport_XSD(user.HostName, spName, parName, parValue);
                if (somedata == null)
                {
                    return null;
                }
                if (somedata.Length == 0)
                {
                    return null;
                }
                // The folder is wiped before each export because ReadXml_XSD loads every .xml file
                // it finds there; without this, files from an earlier export would be merged into
                // the new DataSet.
                if (Directory.Exists(filePath))
                {
                    Directory.Delete(filePath, true);
                }
                Directory.CreateDirectory(filePath);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // The zip bytes are written in one call and the stream is closed before unzipping
                // so the archive is complete on disk when FileZipManage opens it.
                FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write);
                fileStream.Write(somedata, 0, somedata.Length);
                fileStream.Close();
                FileZipManage.UnZipFile(fileName);
                dataSet = ReadXml_XSD(filePath);
            }
            return dataSet;
        }
        /// <summary>
        /// Same export flow as the overload above, but it takes the server, host, location and user
        /// code from the shared ClientSys.User, so it depends on GetDataAccess having assigned the
        /// RemotingFactory first.
        /// </summary>
        public static DataSet DataExport(string spName, ArrayList parName, ArrayList parValue)
        {

            IRDownLoadFile ird = ClientSys.User.RemotingFactory.CreatePDownLoadFile();
            string filePath = HttpContext.Current.Server.MapPath("./") + "\\SyncDataReport\\" + ClientSys.User.LocationCode + "_" + ClientSys.User.UserCode;
            string fileName = filePath + "\\" + ClientSys.User.LocationCode + "_" + ClientSys.User.UserCode + ".zip";
            DataSet dataSet = new DataSet();
            if (ird != null)
            {
                byte[] somedata = ird.DataExport_XSD(ClientSys.User.HostName, spName, parName, parValue);
                if (somedata == null)
                {
                    return null;
                }
                if (somedata.Length == 0)
                {
                    return null;
                }
                if (Directory.Exists(filePath))
                {
                    Directory.Delete(filePath, true);
                }
                Directory.CreateDirectory(filePath);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write);
                fileStream.Write(somedata, 0, somedata.Length);
                fileStream.Close();
                FileZipManage.UnZipFile(fileName);
                dataSet = ReadXml_XSD(filePath);
            }
            return dataSet;
        }

        /// <summary>
        /// Merges every .xml file directly inside the folder into a single DataSet, with no
        /// recursion into subfolders. If listing or reading any file throws, the whole result is
        /// null and not a partial set.
        /// </summary>
        public static DataSet ReadXml_XSD(string filepath)
        {
            DataSet dataSet = new DataSet();
            try
            {
                string[] files = Directory.GetFiles(filepath);
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    // The extension is lowercased so .XML and .Xml files are loaded as well.
                    string extension = Path.GetExtension(file).ToLower();
                    if (extension == ".xml")
                    {
                        using (FileStream fileStream = new FileStream(file, FileMode.Open))
                        {
                            using (StreamReader streamReader = new StreamReader(fileStream))
                            {
                                // Repeated ReadXml calls on the same DataSet add tables and rows
                                // from each file to what is already there.
                                dataSet.ReadXml(streamReader);
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return dataSet;
        }

        /// <summary>
        /// 转化DataTable 成 Json格式
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static string DataTableToJson(DataTable table)
        {
            if (table != null && table.Rows.Count > 0)
            {
                var JsonString = new System.Text.StringBuilder();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    JsonString.Append("{");
                    //把当前列数存储在常量表达式中，提高效率
                    int ColumnsCount = table.Columns.Count;
                    for (int j = 0; j < ColumnsCount; j++)
                    {
                        //取列名
                        JsonString.Append("\"");
                        // Column names are written as they are, without JSON escaping, so they
                        // must not contain quotes or backslashes.
                        JsonString.Append(table.Columns[j].ColumnName);
                        JsonString.Append("\":");

                        //移除单元格中的回车键和回车换行键，引号和反斜杠转义
                        JsonString.Append(JsonConvert.ToString(System.Text.RegularExpressions.Regex.Replace(table.Rows[i][j].ToString(), "[\\r\\n\\t]", "")));
                        JsonString.Append(",");
                    }
                    //移除本行最后的逗号
                    JsonString.Remove(JsonString.Length - 1, 1);
                    JsonString.Append("},");
                }
                //移除最后一行多余的半角逗号
                JsonString.Remove(JsonString.Length - 1, 1);
                return JsonString.ToString();
            }
            else
                return "";

        }

        /// <summary>
        /// Wraps each table's rows under its TableName, for example
        /// {"Stock":[{...},{...}],"Empty":[]}; a DataSet with no tables gives {}.
        /// </summary>
        public static string DataSetToJson(DataSet dataSet)
        {
            string jsonString = "{";
            foreach (DataTable table in dataSet.Tables)
            {
                jsonString += "\"" + table.TableName + "\":[" + DataTableToJson(table) + "],";
            }
            // TrimEnd removes the comma after the last table, and on an empty DataSet it leaves
            // "{" unchanged.
            jsonString = jsonString.TrimEnd(',');
            return jsonString + "}";
        }

        /// <summary>
        /// Splits the app configuration rows into the five home-screen groups by TypeID, maps each
        /// group's rows onto its own model type, and serializes them as one ResAPP. Groups keep
        /// this fixed order and appear even when they have no rows.
        /// </summary>
        public static string GetAppFuncJson(DataTable dt)
        {
            var ret = new Model.ResAPP();
            var data = new Model.ResAppModel();
            var resdata = new List<Model.ResAppModel>(4);
            //1快捷菜单
            SetData("快捷菜单", "1", data, dt.Select("TYPEID='1'"), Type.GetType("AppWebService.Model.ResQuick"));
            resdata.Add(data);
            //2常用功能
            data = new Model.ResAppModel();
            // The common-functions group combines TypeID 2 rows with TypeID 2_12 rows flagged
            // Common=1 and is the only group with a sort, ascending ShowOrder.
            SetData("常用功能", "2", data, dt.Select("(TypeID='2_12' and Common=1) or TypeID='2'", "ShowOrder Asc"), Type.GetType("AppWebService.Model.ResCommon"));
            resdata.Add(data);
            //3轮播图
            data = new Model.ResAppModel();
            // Type.GetType with a namespace-qualified name and no assembly name looks in the
            // executing assembly and mscorlib, so these model types must be in this assembly.
            SetData("轮播图", "3", data, dt.Select("TYPEID='3'"), Type.GetType("AppWebService.Model.ResTopNav"));
            resdata.Add(data);
            //4自定义菜单
            data = new Model.ResAppModel();
            SetData("自定义模块", "4", data, dt.Select("TYPEID='4'"), Type.GetType("AppWebService.Model.Custom_Module"));
            resdata.Add(data);
            //5底部导航
            data = new Model.ResAppModel();
            SetData("底部导航", "5", data, dt.Select("TYPEID='5'"), Type.GetType("AppWebService.Model.ResBottom_nav"));
            resdata.Add(data);

            ret.Data = resdata;

            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
        }


        /// <summary>
        /// Creates one instance of the given type per row, copies every column whose name matches a
        /// public property as the cell's string, and stores the items with the group's name and
        /// type id on data. A column with no matching property is ignored, and a DBNull cell leaves
        /// the property at its default.
        /// </summary>
        public static void SetData(string name, string typeid, Model.ResAppModel data, DataRow[] rows, Type type)
        {
            var items = new List<Model.Resdata>();
            foreach (var dr in rows)
            {
                var item = Activator.CreateInstance(type);
                for (int i = 0; i < dr.Table.Columns.Count; i++)
                {
                    System.Reflection.PropertyInfo pi = item.GetType().GetProperty(dr.Table.Columns[i].ColumnName);
                    if (pi == null || dr[i] == DBNull.Value)
                    {

                        continue;
                    }
                    // Values are always set as strings, so every matched property must be of type
                    // string or SetValue throws.
                    pi.SetValue(item, dr[i].ToString(), null);
                }
                // The cast requires every type passed in to derive from Model.Resdata.
                items.Add((Model.Resdata)item);
            }
            data.Data = items.ToArray();
            data.Name = name;
            data.TypeID = typeid;
        }

        /// <summary>
        /// Builds a JSON array of function groups: each dt row with a non-empty TypeCode picks its
        /// matching FuncDt rows, and each match is written as
        /// {"FuncID":"..","FuncName":"..","Children":[..]} with its direct children. Any exception
        /// is logged and gives "".
        /// </summary>
        public static string GetFuncJson(DataTable dt, DataTable FuncDt)
        {
            try
            {
                string funcJson = "[";
                DataRow[] rows = dt.Select("TypeCode<>''");
                foreach (DataRow o in rows)
                {
                    // Rows whose FuncName is 开单 or 报表 are skipped and produce no group.
                    if (o["FuncName"].ToString() == "开单" || o["FuncName"].ToString() == "报表") { continue; }
                    // A TypeCode matches either a grade 2 function with that FuncID or a grade 3
                    // function with that FuncID under parent 100025; the TypeCode text is placed
                    // into the select expression as a quoted literal.
                    DataRow[] funcs = FuncDt.Select("(FuncGrade = 2 and FuncID = '" + o["TypeCode"].ToString() + "') or(FuncGrade = 3 and ParentID = '100025' and FuncID = '" + o["TypeCode"].ToString() + "')");
                    for (int ij = 0; ij < funcs.Length; ij++)
                    {
                        // FuncID is written inside quotes without escaping, whereas FuncName goes
                        // through JsonConvert.ToString, which adds the quotes and escaping.
                        funcJson = funcJson + "{\"FuncID\":\"" + funcs[ij]["FuncID"].ToString() + "\",";
                        funcJson = funcJson + "\"FuncName\":" + JsonConvert.ToString(funcs[ij]["FuncName"].ToString()) + ",\"Children\":[";
                        // ParentId is compared unquoted, so this assumes FuncID holds a numeric
                        // value.
                        DataRow[] children = FuncDt.Select("ParentId=" + funcs[ij]["FuncID"].ToString());
                        string tmpJson = "";
                        for (int ik = 0; ik < children.Length; ik++)
                        {
                            string FuncID = children[ik]["FuncID"].ToString();
                            tmpJson = tmpJson + "{\"FuncID\":\"" + FuncID + "\",";
                            tmpJson = tmpJson + "\"FuncName\":" + JsonConvert.ToString(children[ik]["FuncName"].ToString()) + "},";
                        }
                        // Without children the array closes straight away; otherwise the trailing
                        // comma of the last child is cut before closing, so a group with two
                        // children ends like ..},{..}]}.
                        if (tmpJson == "")
                        {
                            funcJson = funcJson + "]},";
                        }
                        else
                        {
                            funcJson = funcJson + tmpJson.Substring(0, tmpJson.Length - 1) + "]},";
                        }
                    }
                }
                // Removes the comma after the last group; when nothing matched, the result is [].
                funcJson = funcJson.TrimEnd(',') + "]";
                return funcJson;
            }
            catch (Exception ex) { Utils.WriteLog(ex.Message, "Common.GetFuncJson"); return ""; }
        }

        /// <summary>
        /// Builds the more-functions response from one function table: each top-level row (ParentID
        /// 0) appears once in TopFuncList and once in FuncDetail, and each FuncDetail carries the
        /// top row's descendants as FuncInfo items. Properties are filled by matching public
        /// property names to column names and copying the raw cell value.
        /// </summary>
        public static string GetMoreFunc(DataTable dt)
        {
            var ret = new Model.ResMoreFunc();

            var topModel = new List<Model.TopFuncList>();
            foreach (DataRow o in dt.Select("ParentID=0"))
            {
                var MD = new Model.TopFuncList();
                var props = MD.GetType().GetProperties();
                foreach (var pro in props)
                {
                    String name = pro.Name; //获取属性名称
                    if (dt.Columns.Contains(name))
                    {
                        if (!pro.CanWrite) continue;
                        Object value = o[name]; //拿到对应的 DataRow 值
                        if (value != System.DBNull.Value)
                            pro.SetValue(MD, value, null);
                    }
                }
                topModel.Add(MD);
            }
            ret.TopFuncList = topModel;

            var module2 = new List<Model.FuncDetail>();//上级  Model.Resdata[]
            foreach (var o in dt.Select("ParentID=0"))
            {
                //上级  Model.Resdata[]
                var MD = new Model.FuncDetail();
                var props = MD.GetType().GetProperties();
                foreach (var pro in props)
                {
                    String name = pro.Name; //获取属性名称
                    if (dt.Columns.Contains(name))
                    {
                        if (!pro.CanWrite) continue;
                        Object value = o[name]; //拿到对应的 DataRow 值
                        if (value != System.DBNull.Value)
                            pro.SetValue(MD, value, null);
                    }
                }
                module2.Add(MD);

                var module = new List<Model.FuncInfo>();//下级  Model.Resdata[] resdatas
                // Children are the rows whose ParentID equals this top row's FuncID, which is
                // inserted unquoted into the select expression.
                foreach (var o2 in dt.Select("ParentID =" + o["FuncID"]))
                {
                    var data = new Model.FuncInfo();
                    var props1 = data.GetType().GetProperties();//下级  Model.Resdata[] resdatas
                    // Since o2 was selected by ParentID, this is true exactly when the top row's
                    // FuncID is 7. In that case each child is not emitted itself; its own children
                    // are emitted instead and marked B.
                    if (o2["ParentID"].ToString() == "7")
                    {
                        foreach (var o3 in dt.Select("ParentID =" + o2["FuncID"]))
                        {
                            var data1 = new Model.FuncInfo();
                            // Properties are read from data, which is the same FuncInfo type as
                            // data1, so the list describes data1 as well.
                            var props2 = data.GetType().GetProperties();
                            foreach (var pro in props2)
                            {
                                String name = pro.Name; //获取属性名称
                                if (dt.Columns.Contains(name))
                                {
                                    if (!pro.CanWrite) continue;
                                    Object value = o3[name]; //拿到对应的 DataRow 值
                                    if (value != System.DBNull.Value)
                                        pro.SetValue(data1, value, null);
                                }
                            }
                            data1.SheetOrReport = "B";
                            module.Add(data1);
                        }
                    }
                    else
                    {
                        foreach (var pro in props1)
                        {
                            String name = pro.Name; //获取属性名称
                            if (dt.Columns.Contains(name))
                            {
                                if (!pro.CanWrite) continue;
                                Object value = o2[name]; //拿到对应的 DataRow 值
                                if (value != System.DBNull.Value)
                                    pro.SetValue(data, value, null);
                            }
                        }
                        // Direct children of every other top row are emitted as they are and
                        // marked D.
                        data.SheetOrReport = "D";
                        module.Add(data);
                    }
                }
                MD.FuncInfo = module;
            }

            ret.FuncDetail = module2;

            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
        }


        /// <summary>
        /// Builds the sheet list: stype "sheet" selects the rows with FuncID 1 to 6 and any other
        /// value selects the rows under ParentID 7. Each selected row becomes a ResSheet whose Data
        /// lists its child rows as SRData. For a non-system user, a child's TypeCode is blanked
        /// unless its value appears among the FuncIDs in dt1.
        /// </summary>
        public static string getsheet(DataTable dt, string stype, DataTable dt1, bool issys)
        {
            var ret = new Model.ResSheetList();
            DataRow[] rows;
            if (stype == "sheet")
                rows = dt.Select("FuncID in (1,2,3,4,5,6)");
            else
                rows = dt.Select(" ParentID=7");
            List<string> funcIDs = new List<string>();
            // System users get no permission set and keep every TypeCode; otherwise dt1's FuncID
            // column is gathered as distinct strings.
            if (!issys)
            {
                foreach (DataRow drow in dt1.Rows)
                    if (!funcIDs.Contains(drow["FuncID"].ToString()))
                        funcIDs.Add(drow["FuncID"].ToString());
            }
            var module = new List<Model.ResSheet>();
            foreach (var o in rows)
            {
                var md = new Model.ResSheet();
                var props = md.GetType().GetProperties();
                foreach (var pro in props)
                {
                    String name = pro.Name; //获取属性名称
                    if (dt.Columns.Contains(name))
                    {
                        if (!pro.CanWrite) continue;
                        Object value = o[name]; //拿到对应的 DataRow 值
                        if (value != System.DBNull.Value)
                            pro.SetValue(md, value, null);
                    }
                }
                var module1 = new List<Model.SRData>();
                foreach (var o1 in dt.Select("ParentID =" + o["FuncID"]))
                {
                    var md1 = new Model.SRData();
                    var props1 = md1.GetType().GetProperties();
                    foreach (var pro in props1)
                    {
                        String name = pro.Name; //获取属性名称
                        if (dt.Columns.Contains(name))
                        {
                            if (!pro.CanWrite) continue;
                            Object value = o1[name]; //拿到对应的 DataRow 值
                            if (value != System.DBNull.Value)
                                pro.SetValue(md1, value, null);

                            // Runs after the copy above, so for a non-system user a TypeCode
                            // outside the permitted set, including a DBNull one, which prints as
                            // "", ends up as an empty string.
                            if (!issys)
                                if (name == "TypeCode" && !funcIDs.Contains(value.ToString()))
                                    pro.SetValue(md1, "", null);

                        }
                    }
                    module1.Add(md1);
                }
                md.Data = module1;
                module.Add(md);
            }
            ret.Sheet = module;
            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
        }


        /// <summary>
        /// Serializes with an XmlSerializer built from the runtime type, so a derived object is
        /// written with all its own members and not only those of T; the result is the full XML
        /// text, including the declaration.
        /// </summary>
        public static string XmlSerialize<T>(T obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(obj.GetType());
                xmlSer.Serialize(sw, obj);
                sw.Close();
                // StringWriter keeps its buffer after Close, so ToString still returns the written
                // XML.
                return sw.ToString();
            }
        }

        /// <summary>
        /// Runs one or more named queries from a JSON request such as
        /// {"q1":{"tbl":"Stock","filters":[..],"orders":[..],"cols":[..],"SumData":[..],"page":{"index":1,"size":20}}}
        /// and answers {"Status":1,"Msg":"查询结果","q1":{"TotalCount":"42","SumData":..,"tbl":[..]}}.
        /// A failure in any query stops the loop and returns Status 0 with the exception message.
        /// </summary>
        public static string QueryData(Model.User user, string json)
        {
            Utils.WriteLog(json, "QueryData开始");
            var jobj = JsonConvert.DeserializeObject<JObject>(json);
            var props = jobj.Properties().ToList();
            var json2 = "";
            foreach (var prop in props)
            {
                try
                {
                    var sql = "";
                    var item = prop.Value;
                    var querObj = item.ToObject<JObject>();
                    // 获取tbl
                    var tbl = SqlName(querObj.GetValue("tbl").ToString());

                    // 获取过滤条件
                    var filter = CreateFilter(querObj, user);

                    // 获取排序
                    var order = "";
                    var orders = querObj.GetValue("orders");
                    if (orders != null && orders.HasValues)
                    {
                        var arrJObj = orders.ToObject<List<JObject>>();
                        foreach (var itemJObj in arrJObj)
                        {
                            var name = SqlName(itemJObj.Property("name").Value.ToString());
                            var type = "asc";
                            var typeProp = itemJObj.Property("type");
                            // A JProperty always holds one value, so HasValues is true whenever a
                            // type key is present; any text other than desc, in any case, becomes
                            // asc.
                            if (typeProp != null && typeProp.HasValues)
                            {
                                type = typeProp.Value.ToString().ToLower() == "desc" ? "desc" : "asc";
                            }
                            if (order.Length > 0)
                            {
                                order += string.Format(",{0} {1}", name, type);
                            }
                            else
                            {
                                // The first order entry adds the order by keyword and later ones
                                // append with commas, for example [{name:A},{name:B,type:DESC}]
                                // gives " order by A asc,B desc".
                                order += string.Format(" order by {0} {1}", name, type);
                            }
                        }
                    }

                    // 获取要查询的cols
                    var cols = "*";
                    var groupbystr = "";
                    var colss = querObj.GetValue("cols");
                    if (colss != null && colss.HasValues)
                    {
                        var arrJObj = colss.ToObject<List<JObject>>();
                        foreach (var itemJObj in arrJObj)
                        {
                            var name = SqlName(itemJObj.Property("name").Value.ToString());
                            var typeProp = itemJObj.Property("Sum");
                            // Any column that has a Sum key, whatever its value, is selected as
                            // Sum(X)X, while the other columns are selected and added to Group by.
                            // Example: [{name:Loc},{name:Qty,Sum:1}] gives cols "Loc,Sum(Qty)Qty"
                            // and "Group by Loc".
                            if (typeProp != null && typeProp.HasValues)
                            {
                                if (cols == "*") cols = "Sum(" + name + ")" + name;
                                else
                                    cols = cols + ",Sum(" + name + ")" + name;
                            }
                            else
                            {
                                if (cols == "*") cols = name;
                                else
                                    cols = cols + "," + name;
                                if (groupbystr == "") groupbystr = "Group by " + name;
                                else
                                    groupbystr = groupbystr + "," + name;
                            }
                        }
                    }
                    // 获取SumData
                    var colsSum = "";
                    var colSumData = querObj.GetValue("SumData");
                    if (colSumData != null && colSumData.HasValues)
                    {
                        var arrJObj = colSumData.ToObject<List<JObject>>();
                        foreach (var itemJObj in arrJObj)
                        {
                            var name = itemJObj.Property("name").Value.ToString();
                            // An empty name gives a row count as DataSum; any other name is
                            // validated and gives sum(X) aliased XSum, so Qty becomes sum(Qty)
                            // QtySum.
                            if (name == "") name = "Count(1) DataSum";
                            else name = "sum(" + SqlName(name) + ") " + name + "Sum";
                            if (colsSum == "")
                            {
                                colsSum = name;
                            }
                            else
                            {
                                colsSum = colsSum + "," + name;
                            }
                        }
                    }
                    var da = GetDataAccess(user.ServerIP);
                    // Counts the grouped result, not the base rows, by wrapping the full select in
                    // a derived table named a. The unboxing cast expects the driver to return an
                    // int.
                    var RecordCount = (int)da.GetFieldValue(user.HostName, string.Format("select count(1) from (select {0} from {1} {2} {3} )a", cols, tbl, filter, groupbystr));
                    var Sumjson = "";
                    if (colsSum != "")
                    {
                        colsSum = string.Format("select {2} from {0} {1}", tbl, filter, colsSum);
                        // The totals run as a separate query over the same table and filter but
                        // without grouping; with one result row, SumData is a single JSON object.
                        Sumjson = DataTableToJson(da.DataSetLoad(user.HostName, tbl, colsSum).Tables[tbl]);
                    }

                    // 获取page
                    var page = querObj.GetValue("page");
                    if (page != null && page.HasValues)
                    {
                        var name = page.ToObject<JObject>();
                        // 获取当前页
                        var pageindex = name.Property("index");
                        // 获取页面大小
                        var pagesize = name.Property("size");

                        var dbAccess = GetIDb();

                        // When no order was given, the selected columns are used as the paging
                        // order because GetSqlForPageSize is passed an order in every case.
                        if (order == "") order = cols;
                        sql = dbAccess.GetSqlForPageSize(string.Format("select {0} from {1} {2} {3}", cols, tbl, filter, groupbystr),
                            order, pagesize.ToObject<int>(), pageindex.ToObject<int>());

                    }
                    else
                    {
                        sql = string.Format("select {0} from {1} {2} {3} {4}", cols, tbl, filter, groupbystr, order);
                    }

                    var dt = da.DataSetLoad(user.HostName, tbl, sql).Tables[tbl];
                    var json1 = DataTableToJson(dt);
                    // With no SumData requested, the SumData field is written as an empty JSON
                    // string so the reply keeps the same shape.
                    if (Sumjson == "") Sumjson = "\"\"";
                    // TotalCount is emitted as a JSON string, and the trailing comma is cut once
                    // all queries are done.
                    json2 += "\"" + prop.Name + "\":{\"TotalCount\":\"" + RecordCount + "\",\"SumData\":" + Sumjson + ",\"tbl\":[" + json1 + "]},";
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("异常原因：" + ex.ToString(), "QueryData异常");
                    return "{\"Status\":0, \"Msg\":\"查询异常" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}";
                }
            }
            // An empty request object, with no properties, produces Status 0 with 查询数据为空 and not
            // an empty result.
            if (json2 == "")
                json2 = "{\"Status\":0, \"Msg\":\"查询数据为空\"}";
            else
                json2 = "{\"Status\":1, \"Msg\":\"查询结果\"," + json2.Substring(0, json2.Length - 1) + "}";

            return json2;
        }

        /// <summary>
        /// Variant of QueryData with explicit aggregate types per column, an explicit groups list
        /// and no SumData; the request format, the per-query error handling and the reply shape are
        /// otherwise the same.
        /// </summary>
        public static string QueryData1(Model.User user, string json)
        {
            var jobj = JsonConvert.DeserializeObject<JObject>(json);
            var props = jobj.Properties().ToList();
            var json2 = "";
            foreach (var prop in props)
            {
                var sql = "";
                try
                {
                    var item = prop.Value;
                    var querObj = item.ToObject<JObject>();
                    // 获取tbl
                    var tbl = SqlName(querObj.GetValue("tbl").ToString());

                    // 获取过滤条件
                    var filter = CreateFilter(querObj, user);

                    // 获取排序
                    var order = "";
                    var orders = querObj.GetValue("orders");
                    if (orders != null && orders.HasValues)
                    {
                        var arrJObj = orders.ToObject<List<JObject>>();
                        foreach (var itemJObj in arrJObj)
                        {
                            var name = SqlName(itemJObj.Property("name").Value.ToString());
                            var type = "asc";
                            var typeProp = itemJObj.Property("type");
                            if (typeProp != null && typeProp.HasValues)
                            {
                                type = typeProp.Value.ToString().ToLower() == "desc" ? "desc" : "asc";
                            }
                            if (order.Length > 0)
                            {
                                order += string.Format(",{0} {1}", name, type);
                            }
                            else
                            {
                                order += string.Format(" order by {0} {1}", name, type);
                            }
                        }
                    }

                    // 获取要查询的cols
                    var cols = "*";
                    var colss = querObj.GetValue("cols");
                    if (colss != null && colss.HasValues)
                    {
                        var arrJObj = colss.ToObject<List<JObject>>();
                        foreach (var itemJObj in arrJObj)
                        {
                            var name = SqlName(itemJObj.Property("name").Value.ToString());
                            var typeProp = itemJObj.Property("type");
                            if (typeProp != null && typeProp.HasValues)
                            {
                                var type = typeProp.Value.ToString();
                                // count.distinct becomes count(distinct X) countX; any other type
                                // must itself pass SqlName and is used as the function name, so
                                // {name:Qty,type:max} becomes max(Qty) maxQty.
                                if (type == "count.distinct")
                                    name = "count(distinct " + name + ") count" + name;
                                else
                                    name = SqlName(type) + "(" + name + ") " + type + name;
                            }
                            // The check runs after any aggregate wrapping, so only a bare MsgName1
                            // column, in any case, expands to the five MsgName columns; the same
                            // expansion is applied in groups below.
                            if (name.ToLower() == "msgname1")
                            {
                                name = "MsgName1,MsgName2,MsgName3,MsgName4,MsgName5";
                            }
                            if (cols == "*") cols = name;
                            else
                                cols = cols + "," + name;
                        }
                    }


                    var groupbystr = "";
                    var groups = querObj.GetValue("groups");
                    if (groups != null && groups.HasValues)
                    {
                        var arrJObj = groups.ToObject<List<JObject>>();
                        foreach (var itemJObj in arrJObj)
                        {
                            var name = SqlName(itemJObj.Property("name").Value.ToString());
                            if (name.ToLower() == "msgname1")
                            {
                                name = "MsgName1,MsgName2,MsgName3,MsgName4,MsgName5";
                            }
                            if (groupbystr == "")
                            {
                                groupbystr = "Group by " + name;
                            }
                            else
                            {
                                groupbystr = groupbystr + "," + name;
                            }
                        }
                    }

                    var da = GetDataAccess(user.ServerIP);
                    // This value is overwritten below before it is used.
                    sql = cols;
                    var RecordCount = (int)da.GetFieldValue(user.HostName, string.Format("select count(1) from (select {0} from {1} {2} {3} )a", cols, tbl, filter, groupbystr));


                    // 获取page
                    var page = querObj.GetValue("page");
                    if (page != null && page.HasValues)
                    {
                        var name = page.ToObject<JObject>();
                        // 获取当前页
                        var pageindex = name.Property("index");
                        // 获取页面大小
                        var pagesize = name.Property("size");

                        var dbAccess = GetIDb();

                        if (order == "") order = cols;
                        sql = dbAccess.GetSqlForPageSize(string.Format("select {0} from {1} {2} {3}", cols, tbl, filter, groupbystr),
                            order, pagesize.ToObject<int>(), pageindex.ToObject<int>());
                    }
                    else
                    {
                        sql = string.Format("select {0} from {1} {2} {3} {4}", cols, tbl, filter, groupbystr, order);
                    }

                    var dt = da.DataSetLoad(user.HostName, tbl, sql).Tables[tbl];
                    // DataTableToJson already strips line breaks inside values; this also removes
                    // any that remain in the generated text.
                    var json1 = DataTableToJson(dt).Replace("\r", "").Replace("\n", "");
                    json2 += "\"" + prop.Name + "\":{\"TotalCount\":\"" + RecordCount + "\",\"tbl\":[" + json1 + "]},";
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("异常原因：" + ex.ToString(), "QueryData异常");
                    return "{\"Status\":0, \"Msg\":\"查询异常" + ex.Message.Replace("\r", "").Replace("\n", "") + "\"}";
                }
            }
            if (json2 == "")
                json2 = "{\"Status\":0, \"Msg\":\"查询数据为空\"}";
            else
                json2 = "{\"Status\":1, \"Msg\":\"查询结果\"," + json2.Substring(0, json2.Length - 1) + "}";

            return json2;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal: O'Brien becomes
        /// O''Brien. Null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 客户端传来的表名、列名只能是标识符（可带方括号、以点分隔），不能带SQL
        /// </summary>
        private static string SqlName(string name)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(name, @"^(\[[^\]]+\]|[\p{L}_][\p{L}\p{N}_@#$]*)(\.(\[[^\]]+\]|[\p{L}_][\p{L}\p{N}_@#$]*))*$"))
                throw new ArgumentException("无效的表名或列名");
            return name;
        }

        /// <summary>
        /// Turns the request's filters array into a where clause that starts with 1=1, so every
        /// condition can be appended as " and ...". Each filter gives a name, an optional op (a
        /// missing or blank op means eq) and a value; ops that are not recognised add nothing.
        /// </summary>
        private static string CreateFilter(JObject obj, Model.User user)
        {
            var userType = user.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            var filter = " where 1=1";
            var filters = obj.GetValue("filters");
            if (filters != null && filters.HasValues)
            {
                var arrJObj = filters.ToObject<List<JObject>>();
                foreach (var itemJObj in arrJObj)
                {
                    var name = itemJObj.Property("name");
                    // The name may be a JSON array or a comma-separated string; each part is
                    // validated here, but the text placed in the SQL below is the name value's own
                    // string form.
                    foreach (var part in name.Value.Type == JTokenType.Array ? name.Value.ToObject<List<string>>() : name.Value.ToString().Split(',').ToList())
                        SqlName(part);
                    var value = itemJObj.Property("value");
                    var opProp = itemJObj.Property("op");
                    var op = "";
                    if (opProp != null)
                    {
                        op = opProp.ToObject<string>();
                    }
                    op = op.Trim();
                    if (string.IsNullOrWhiteSpace(op) || op == "eq")
                    {
                        // Values are escaped and quoted as text for every comparison op, so
                        // numeric columns are compared through the database's implicit conversion.
                        filter += string.Format(" and {0}='{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "oreq")
                    {
                        // oreq takes the first two comma-separated names and matches the same
                        // value on either, so "A,B" with 5 gives (A='5' or B='5').
                        filter += string.Format(" and ({0}='{1}' or {2}='{1}')", name.Value.ToString().Split(',')[0], EscapeSql(value.Value.ToString()), name.Value.ToString().Split(',')[1]);
                    }
                    else if (op == "like")
                    {
                        filter += string.Format(" and {0} like '%{1}%'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "like.before")
                    {
                        filter += string.Format(" and {0} like '{1}%'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "like.after")
                    {
                        filter += string.Format(" and {0} like '%{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "neq")
                    {
                        filter += string.Format(" and {0} <> '{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "gt")
                    {
                        filter += string.Format(" and {0} > '{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "egt")
                    {
                        filter += string.Format(" and {0} >= '{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "lt")
                    {
                        filter += string.Format(" and {0} < '{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "elt")
                    {
                        filter += string.Format(" and {0} <= '{1}'", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op == "notnull")
                    {
                        filter += string.Format(" and {0} is not null", name.Value.ToString());
                    }
                    else if (op == "null")
                    {
                        filter += string.Format(" and {0} is null", name.Value.ToString());
                    }
                    else if (op == "between")
                    {
                        var values = value.Value.ToObject<List<string>>();
                        // For AccDate the upper bound is moved one day later and formatted
                        // yyyy-MM-dd, so a range ending on the 31st of a month runs to the 1st of
                        // the next and includes times on the last day. Other columns use both
                        // values as they are.
                        if (name.Value.ToString() != "AccDate")
                            filter += string.Format(" and {0} between '{1}' and '{2}'", name.Value.ToString(), EscapeSql(values[0]), EscapeSql(values[1]));
                        else
                            filter += string.Format(" and {0} between '{1}' and '{2}'",
                            name.Value.ToString(),
                            EscapeSql(values[0]),
                            Convert.ToDateTime(values[1]).AddDays(1).ToString("yyyy-MM-dd"));
                    }
                    else if (op == "in")
                    {
                        var values = value.Value.ToObject<List<string>>();
                        var value2 = "";
                        for (int i = 0; i < values.Count; i++)
                        {
                            var val2 = EscapeSql(values[i]);
                            if (value2.Length > 0)
                            {
                                value2 = value2 + ",'" + val2 + "'";
                            }
                            else
                            {
                                value2 = value2 + "'" + val2 + "'";
                            }
                        }
                        // An empty list adds no condition instead of writing in ().
                        if (value2.Length > 0)
                        {
                            filter += string.Format(" and {0} in ({1})", name.Value.ToString(), value2);
                        }
                    }
                    else if (op.StartsWith("user."))
                    {
                        // user.* ops compare against the logged-in user instead of a request
                        // value: user.StoID limits the column to storages linked to the user's
                        // UserID in FOR_UserStorage.
                        if (op == "user.StoID")
                        {
                            filter += string.Format(" and {0} in (select StoID from FOR_UserStorage where UserID='{1}')", name.Value.ToString(), user.UserID);
                        }
                        else if (op == "user.LocationID")
                        {
                            // user.LocationID adds the location condition only when the user's
                            // OrganizationType is false; otherwise no location filter is applied.
                            if (!user.OrganizationType)
                                filter += string.Format(" and {0}='{1}'", name.Value.ToString(), user.LocationID);
                        }
                        else
                        {
                            // Any other user.X op is matched against the public instance
                            // properties of Model.User and compares the column with that
                            // property's printed value; an unknown X adds nothing.
                            foreach (var item in userType)
                            {
                                if (item.Name == op.Replace("user.", ""))
                                {
                                    filter += string.Format(" and {0}='{1}'", name.Value.ToString(), item.GetValue(user));
                                    break;
                                }
                            }
                        }
                    }
                    else if (op.StartsWith("Goods.BarCode"))
                    {
                        // Goods.BarCode finds goods whose code matches the value in FGT_GoodsCode
                        // and filters on their GoodsGroupID.
                        filter += string.Format(" and GoodsGroupID in (select GoodsGroupID from FGT_Goods where GoodsID in(select GoodsID from FGT_GoodsCode where {0} ='{1}'))", name.Value.ToString(), EscapeSql(value.Value.ToString()));
                    }
                    else if (op.StartsWith("Goods.key"))
                    {
                        // Goods.key needs name to be an array of columns and ORs a contains-match
                        // of the same value across all of them, for example (Code like '%x%' or
                        // Name like '%x%').
                        var strings = name.Value.ToObject<List<string>>();
                        string keys = "";
                        for (int i = 0; i < strings.Count; i++)
                        {
                            if (keys == "")
                                keys = string.Format("{0} like '%{1}%'", strings[i], EscapeSql(value.Value.ToString()));
                            else
                                keys += string.Format(" or {0} like '%{1}%'", strings[i], EscapeSql(value.Value.ToString()));
                        }
                        filter += "and (" + keys + ")";
                    }
                }
            }
            return filter;
        }

        /// <summary>
        /// Builds a database helper from the DBType and DBConn app settings; in this class it is
        /// only used to generate paging SQL.
        /// </summary>
        internal static IDbAccess GetIDb()
        {
            var DBType = ConfigurationManager.AppSettings["DBType"];
            var DBConn = ConfigurationManager.AppSettings["DBConn"];
            return IDBFactory.CreateIDB(DBConn, DBType);
        }




        /// <summary>
        /// Copies the given rows into a new table with the same schema as the first row's table; a
        /// null or empty array gives null rather than an empty table.
        /// </summary>
        public static DataTable RowsToTable(DataRow[] dr)
        {
            if (dr == null || dr.Length == 0) return null;
            DataTable tmp = dr[0].Table.Clone();	// 复制DataRow的表结构
            foreach (DataRow row in dr)
                tmp.Rows.Add(row.ItemArray);		// 将DataRow添加到DataTable中
            return tmp;
        }

        public static T ParseJson<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        /// <summary>
        /// Rewrites a ValueType request into its concrete list name by key, 1 to 6, and clears key;
        /// any other ModuleType is returned unchanged. The same instance is modified and returned.
        /// </summary>
        public static Model.GetSelectModule GetModule(Model.GetSelectModule data)
        {
            if (data.ModuleType == "ValueType")
            {
                switch (data.key)
                {
                    case "1":
                        data.ModuleType = "RelList";
                        break;
                    case "2":
                        data.ModuleType = "BrandList";
                        break;
                    case "3":
                        data.ModuleType = "BBTList";
                        break;
                    case "4":
                        data.ModuleType = "BMTList";
                        break;
                    case "5":
                        data.ModuleType = "BSTList";
                        break;
                    case "6":
                        data.ModuleType = "SeasonList";
                        break;
                }
                // key is cleared even when it matched none of the cases, in which case ModuleType
                // stays ValueType.
                data.key = "";
                return data;
            }
            return data;
        }
    }
}
