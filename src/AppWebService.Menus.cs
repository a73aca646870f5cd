/*
 * Menu actions for the logged-in app user: listing sheet and report entries, listing the home
 * page's "more" entries, and saving which functions are common or quick entries. Each relies on
 * the shared user and server_ip fields that UserLogin and set_company filled, and each reads or
 * updates the local App_FuncUser table joined to AppUser by phone. getSRList also loads the user's
 * remote function grants, and the shaping of the returned JSON is left to Comm.Common helpers.
 */
using System;
using System.Collections.Generic;

namespace AppWebService
{
    public partial class AppWebService : System.Web.IHttpHandler
    {
        /// <summary>
        /// 获取单据报表列表
        /// </summary>
        /// <param name="context"></param>
        public void getSRList(System.Web.HttpContext context)
        {
            try
            {
                String bodyStr = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                // The raw body is logged before it is checked or parsed.
                Comm.Utils.WriteLog("getSRList,xmlData：" + bodyStr, "App单据报表列表");

                if (!string.IsNullOrEmpty(bodyStr))
                {
                    var moduleData = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GetSelectModule>(bodyStr);
                    // Only local app functions of type 2_12 for this phone are read, and
                    // ModuleType from the body is passed on to getsheet.
                    string query = @"select FuncID,FuncCode,FuncName,ParentID,TYPEID,ShowOrder,Quick_Entry,Common,Enabled,img,TypeCode from App_FuncUser a 
                        left join AppUser b on UserID=id where Moblie = @Moblie and Typeid = '2_12' ";
                    var tempData = Data.DbHelperSQL.Query(query, SqlParam("@Moblie", user.Moblie)).Tables[0];

                    RemotingUtility.IRDataAccess dataAccess = Comm.Common.GetDataAccess(server_ip);
                    // These are the remote functions the user holds through roles or directly,
                    // matched on APPUserPhone, each with its ParentID; the phone is quoted through
                    // SqlText.
                    query = string.Format(@"select distinct * from (select c.FuncID,d.ParentID from fot_user a left join FOR_UserRole b on a.UserID=b.UserID 
                        left join FOR_RoleFunction c on b.RoleID=c.RoleID left join FOT_Function d on c.FuncID=d.FuncID where APPUserPhone='{0}' 
                        union all select a.FuncID,ParentID from FOR_UserFunction a left join FOT_User b on a.UserID=b.UserID 
                        left join FOT_Function c on a.FuncID=c.FuncID where APPUserPhone='{0}')a", SqlText(user.Moblie));
                    var funcTemp = dataAccess.DataSetLoad(user.HostName, "function", query).Tables[0];
                    // getsheet combines the local entries, the requested module type, the remote
                    // grants and the user's IsSys flag into the ResSheetList JSON.
                    string ResSheetList = Comm.Common.getsheet(tempData, moduleData.ModuleType, funcTemp, user.IsSys);

                    context.Response.Write("{\"Status\":1, \"Msg\":\"信息获取成功\",\"ResSheetList\":" + ResSheetList + "}");
                }
                else
                    context.Response.Write("{\"Status\":0, \"Msg\":\"参数不能为空\"}");
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("getSRList,异常捕获：" + e.ToString(), "异常处理");
                context.Response.Write("{\"Status\":0, \"Msg\":\"信息获取失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }

        /// <summary>
        /// 首页跳转更多页面
        /// </summary>
        /// <param name="context"></param>
        public void GetMoreFunc(System.Web.HttpContext context)
        {
            try
            {
                Comm.Utils.WriteLog("GetMoreFunc", "App首页更多页面");
                // This uses the same local 2_12 filter as getSRList, without TypeCode, and needs
                // no request body.
                string query = @"select FuncID,FuncCode,FuncName,ParentID,TYPEID,ShowOrder,Quick_Entry,Common,Enabled,img from App_FuncUser a left join AppUser b on UserID=id where Moblie=@Moblie and Typeid='2_12'";
                var tempData = Data.DbHelperSQL.Query(query, SqlParam("@Moblie", user.Moblie)).Tables[0];

                string MoreFunc = Comm.Common.GetMoreFunc(tempData);
                context.Response.Write("{\"Status\":1, \"Msg\":\"首页更多信息获取成功\",\"MoreFunc\":" + MoreFunc + "}");
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog("GetMoreFunc,异常捕获：" + e.ToString(), "异常处理");
                context.Response.Write("{\"Status\":0, \"Msg\":\"首页更多信息获取失败,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }


        public void SavePower(System.Web.HttpContext context)
        {
            try
            {
                String bodyStr = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                if (!string.IsNullOrEmpty(bodyStr))
                {
                    Comm.Utils.WriteLog(bodyStr, "SavePower");
                    // The body is a JSON array whose order sets ShowOrder, starting at 1 for the
                    // first item.
                    var serverData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Model.setCommonOrQuick>>(bodyStr);

                    // All statements form one batch. First every function of this phone has Common
                    // and Quick_Entry cleared, and then the flags from the list are set again, so
                    // functions left out of the list end up cleared.
                    string query = @"update a set Common=0,Quick_Entry=0 from App_FuncUser a left join AppUser b on a.userid=b.id where b.Moblie='" + SqlText(user.Moblie) + "';";
                    int num = 0;
                    foreach (var temp in serverData)
                    {
                        // num counts every item, common or not, so a common third item gets
                        // ShowOrder 3. temp.Common prints as 'True', which SQL Server converts to
                        // bit 1.
                        num += 1;
                        if(temp.Common)
                            query += @"update a set Common='" + temp.Common + "',ShowOrder='" + num + "' from App_FuncUser a left join AppUser b on a.userid=b.id where a.FuncID='" + SqlText(temp.FuncID) + "' and b.Moblie='" + SqlText(user.Moblie) + "';";
                        
                        // A quick-entry sheet (D) copies its FuncCode and TypeCode into this
                        // user's FuncID 68 row, and a report (B) does the same into row 69.
                        // Several quick items of one kind each overwrite the same row, so the last
                        // one wins.
                        if (temp.Quick_Entry&&temp.SheetOrReport == "D")
                        {
                            query += @"update a set a.FuncCode=b.FuncCode,a.TypeCode=b.TypeCode from App_FuncUser a 
                            left join AppUser c on a.UserID=c.id cross join App_FuncUser b where a.UserID=b.UserID and a.FuncID='68' 
                            and b.FuncID='" + SqlText(temp.FuncID) + "' and c.Moblie='" + SqlText(user.Moblie) + "'; " +
                            "update a set Quick_Entry=1 from App_FuncUser a " +
                            "left join AppUser c on a.UserID=c.id where FuncID='" + SqlText(temp.FuncID) + "' and c.Moblie='" + SqlText(user.Moblie) + "'";
                        }
                        if (temp.Quick_Entry && temp.SheetOrReport == "B")
                        {
                            query += @"update a set a.FuncCode=b.FuncCode,a.TypeCode=b.TypeCode from App_FuncUser a 
                            left join AppUser c on a.UserID=c.id cross join App_FuncUser b where a.UserID=b.UserID and a.FuncID='69' 
                            and b.FuncID='" + SqlText(temp.FuncID) + "' and c.Moblie='" + SqlText(user.Moblie) + "'; " +
                            "update a set Quick_Entry=1 from App_FuncUser a " +
                            "left join AppUser c on a.UserID=c.id where FuncID= '" + SqlText(temp.FuncID) + "' and c.Moblie= '"+ SqlText(user.Moblie) + "'";
                        }
                    }

                    Comm.Utils.WriteLog(query, "SavePower");
                    // The whole batch is sent in one call, and a failure reaches the catch, which
                    // replies without logging.
                    Data.DbHelperSQL.ExecuteSql(query);
                    context.Response.Write("{\"Status\":1, \"Msg\":\"数据变更成功\"}");
                }
                else
                    context.Response.Write("{\"Status\":0, \"Msg\":\"参数不能为空\"}");
            }
            catch (Exception e)
            {
                context.Response.Write("{\"Status\":0, \"Msg\":\"数据变更异常,异常描述：" + e.Message.Replace("\r", "").Replace("\n", "") + "\"}");
            }
        }
    }
}
