/*
 * An ASP.NET HTTP handler that reads the "action" query value and dispatches the request to the
 * matching method of this partial class. Before dispatch, any action outside a fixed list must
 * carry a Token header, which Common.getServerIP resolves to a server address while filling the
 * user field through its out parameter. The fields token, server_ip, user and strMsg are shared
 * with the dispatched methods for the one request. The Douyin methods read a JSON body into
 * DouyinParam, call DouyinService and answer with JSON whose Status is 1 for success, 0 for a
 * refused step and -1 for an empty result or an exception.
 */
using System;
using System.Web;
using AppWebService.Comm;
using AppWebService.Model;
using System.IO;
using Newtonsoft.Json;

namespace AppWebService
{
    /// <summary>
    /// AppWebService 的摘要说明
    /// </summary>
    public partial class AppWebService : IHttpHandler
    {
        /// <summary>
        /// Set from the Token header during the check in ProcessRequest; PhoneLink overwrites it
        /// from the query string instead.
        /// </summary>
        private string token = "";
        private string server_ip = "";
        /// <summary>
        /// Replaced by the out argument of Common.getServerIP, so its LocationID reflects the
        /// token's session only after the check has run.
        /// </summary>
        private Model.User user = new Model.User();
        private string strMsg = "";

        /// <summary>
        /// Returning false means ASP.NET does not reuse this instance for another request, which
        /// keeps the per-request fields from carrying over between requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // If "action" is absent this is null, which is not in the list below, so the token
            // check runs. The switch then matches no case and the response stays empty.
            string funName = context.Request.QueryString["action"];

            // Only the actions named here skip the token check. Every other case in the switch,
            // such as AppUser_Edit or getReportByProc, needs a valid Token header first.
            if (funName != "UserLogin" &&
                funName != "AppUser_Add" &&
                funName != "AppUser_Del" &&
                funName != "DownUpdateFile" &&
                funName != "getUpdateVersion" &&
                funName != "erweima" &&
                funName != "tiaoxingma" &&
                    funName != "PhoneLink" &&
                funName != "AppUser_PwdEdit" &&
                funName != "getNotice" &&
                funName != "getIsExistFiles" &&
                funName != "DownUpdater" &&
                funName != "MaImg" &&
                funName != "DouyinPrepare" &&
                funName != "DouyinPrepareVerify" &&
                funName != "DouyinCancel" &&
                funName != "DouyinCouponStatus" &&
                funName != "douyinShortLink" 
                )
            {
                token = context.Request.Headers["Token"];
                server_ip = Common.getServerIP(token,out user);
                
                // An empty server address means the token did not resolve. A user whose LocationID
                // is "-1" may call only set_company; any other action gets the Status 0 timeout
                // reply and stops here.
                if (server_ip == "" || (user.LocationID == "-1" && funName != "set_company"))
                {
                    context.Response.Write("{\"Status\":0, \"Msg\":\"操作超时,请重新登录\"}");
                    return;
                }
            }

            // There is no default branch, so an unknown action gets an empty body rather than an
            // error.
            switch (funName)
            {
                case "DouyinPrepareVerify"://抖音准备验证 
                    DouyinPrepareVerify(context);
                    break;
                case "DouyinPrepare"://抖音准备验证 
                    DouyinPrepare(context);
                    break;
                case "DouyinCouponStatus"://抖音查询券状态 
                    DouyinCouponStatus(context);
                    break;
                case "DouyinCancel"://抖音撤销验券
                    DouyinCancel(context);
                    break;
                case "douyinShortLink"://抖音短链接
                    douyinShortLink(context);
                    break;
                case "erweima"://生成二维码
                    erweima(context);
                    break;
                case "MaImg"://生成二维码
                    MaImg(context);
                    break;
                case "tiaoxingma"://生成条形码
                    tiaoxingma(context);
                    break;
                case "PhoneLink":
                    PhoneLink(context);
                    break;
                case "AppUser_Add":
                    AppUser_Add(context);
                    break;
                case "getNotice":
                    getNotice(context);
                    break;
                case "AppUser_Del":
                    AppUser_Del(context);
                    break;
                case "AppUser_PwdEdit":
                    AppUser_PwdEdit(context);
                    break;
                case "AppUser_Edit":
                    AppUser_Edit(context);
                    break;
                case "UserLogin":
                    UserLogin(context);
                    break;
                case "set_company":
                    set_company(context);
                    break;
                case "isAlive":
                    isAlive(context);
                    break;
                case "Login_out":
                    Login_out(context);
                    break;
                case "GetMoreFunc":
                    GetMoreFunc(context);
                    break;
                case "getSRList":
                    getSRList(context);
                    break;
                case "SaveSheet":
                    SaveSheet(context);
                    break;
                case "SavePower":
                    SavePower(context);
                    break;
                case "GetSelectModulesExData":
                    GetSelectModulesExData(context);
                    break;
                case "getSheetlist":
                    getSheetlist(context);
                    break;
                case "getSheetDetail":
                    getSheetDetail(context);
                    break;
                case "GetReportData":
                    GetReportData(context);
                    break;
                case "GetReportData1":
                    GetReportData1(context);
                    break;
                case "GetReportData2":
                    GetReportData2(context);
                    break;
                case "GetGoodsGroupInfoData":
                    GetGoodsGroupInfoData(context);
                    break;
                case "AuditSheet":
                    AuditSheet(context);
                    break;
                case "Img":
                    Img(context);
                    break;
                case "SaveTable":
                    SaveTable(context);
                    break;
                case "loginPos":
                    loginPos(context);
                    break;
                case "TokenExistTeam":
                    TokenExistTeam(context);
                    break;
                case "SaveCashAcc":
                    SaveCashAcc(context);
                    break;
                case "AuditCashAcc":
                    AuditCashAcc(context);
                    break;

                case "Scan":
                    Scan(context);
                    break;
                // The action name "ScanData" differs from the method it reaches, so a search for
                // either name alone will not find the other.
                case "ScanData":
                    ScanSaveSearch(context);
                    break;

                #region APP远程升级模块
                case "getUpdateVersion":
                    //获取版本升级信息
                    getUpdateVersion(context);
                    break;
                case "DownUpdateFile":
                    //下载更新文件
                    DownUpdateFile(context);
                    break;

                case "getIsExistFiles":
                    //是否存在更新和更新文件个数
                    getIsExistFiles(context);
                    break;
                case "DownUpdater":
                    //下载Account.exe
                    DownUpdater(context);
                    break;
                #endregion APP远程升级模块
                case "getReportByProc":
                    getReportByProc(context);
                    break;
            }

        }
        /// <summary>
        /// 验证是否手机和服务器连接上，10秒只有才重新连接
        /// </summary>
        /// <param name="context"></param>
        public void PhoneLink(HttpContext context)
        {
            try
            {
                // Reads the token from the query string, not from the header used in
                // ProcessRequest, because PhoneLink bypasses that check.
                token = context.Request.QueryString["Token"];
                string resChar = "";
                // Common.dic is keyed by token. For a key that is present, a difference of at most
                // 10, in whatever unit Common.DateDiff returns, gives "OK". For example, 7 answers
                // "OK", while 12 answers "NO" and removes the entry, so later calls also answer
                // "NO" until the entry is added again.
                if (Common.dic.ContainsKey(token))
                {
                    if (Common.DateDiff(Common.dic[token].CreateDate, DateTime.Now) <= 10)
                    {
                        resChar = "OK";
                    }
                    else
                    {
                        resChar = "NO";
                        Common.dic.Remove(token);//取消验证

                    }
                }
                else
                {
                    resChar = "NO";
                }

                context.Response.Write(resChar);
            }
            catch (Exception ex)
            {

                // On any exception the message is logged and the client gets "NO", the same reply
                // as an expired or unknown token.
                Utils.WriteLog(ex.Message, "服务器端验证模块问题");

                context.Response.Write("NO");
                return;
            }
        }

        #region 抖音验券
        /// <summary>
        /// 抖音验券准备
        /// </summary>
        /// <param name="context"></param>
        public void DouyinPrepare(HttpContext context)
        {
            // The body is read and deserialized before the try, so the catch below covers only the
            // service calls and the response building.
            string reqJson = new StreamReader(context.Request.InputStream).ReadToEnd();
            DouyinParam douyinParam = JsonConvert.DeserializeObject<DouyinParam>(reqJson);
            try
            {
                DouyinService douyinService = new DouyinService();

                // This local token is the Douyin access token from DouyinService. It shadows the
                // field holding the client's request token.
                string token = douyinService.GetToken();

                // A null access token stops the flow with Status 0 before any coupon call is made.
                if (token == null)
                {
                    context.Response.Write("{\"Status\":0,\"Msg\":\"获取Token失败！\"" + ",\"CouponStatusResult\":\"\"}");
                }
                else
                {
                    // The overload with five arguments takes the service, the access token, the
                    // coupon code, AccountID and poi_id, and returns the raw response text. An
                    // empty string is treated as failure and answered with Status -1.
                    var verifyResult = DouyinPrepare(douyinService, token, douyinParam.QuanCode, douyinParam.AccountID, douyinParam.poi_id);//抖音券状态结果
                    if (verifyResult == "")
                    {
                        context.Response.Write("{\"Status\":-1,\"Msg\":\"验券准备失败！\"" + ",\"CouponStatusResult\":\"\"}");
                    }
                    else
                    {
                        // The result is parsed dynamically, and data.error_code is compared with
                        // the string "0". Any other value gives Status 0, yet the raw result is
                        // still embedded unquoted as JSON so the client can inspect it.
                        dynamic jo = Common.ParseJson<object>(verifyResult);
                        if (jo.data.error_code != "0")
                        {
                            context.Response.Write("{\"Status\":0,\"Msg\":\"验券准备失败!\"" + ",\"CouponStatusResult\":" + verifyResult + "}");

                        }
                        else
                        {
                            context.Response.Write("{\"Status\":1,\"Msg\":\"验券准备成功!\"" + ",\"CouponStatusResult\":" + verifyResult + "}");
                        }


                    }
                }
            }
            catch (Exception ex)
            {

                // The full exception text is escaped by JsonConvert.ToString and placed under the
                // key "DouyinPrepare", so the reply stays valid JSON.
                context.Response.Write("{\"Status\":-1,\"Msg\":\"短链接访问异常!\"" + ",\"DouyinPrepare\":" + JsonConvert.ToString(ex.ToString()) + "}");
            }
        }

        /// <summary>
        /// 抖音验券短链接请求
        /// </summary>
        /// <param name="context"></param>
        public void douyinShortLink(HttpContext context)
        {

            // Unlike DouyinPrepare, the body parsing sits inside the try, so malformed input ends
            // in the Status -1 reply.
            try
            {
                string reqJson = new StreamReader(context.Request.InputStream).ReadToEnd();
                DouyinParam douyinParam = JsonConvert.DeserializeObject<DouyinParam>(reqJson);

                DouyinService douyinService = new DouyinService();

                // A null result is logged together with the coupon code and answered with Status
                // 0.
                string linkresult = douyinService.ShortLinkRequest(douyinParam.QuanCode);

                if (linkresult == null)
                {
                    Utils.WriteLog(douyinParam.QuanCode, "抖音扫码短链接无效");
                    context.Response.Write("{\"Status\":0,\"Msg\":\"短链接访问失败!\"" + ",\"douyinShortLink\":\"\"}");
                }
                else
                {
                    // JsonConvert.ToString wraps the link result as a quoted JSON string, while
                    // DouyinPrepare embeds its result as raw JSON.
                    context.Response.Write("{\"Status\":1,\"Msg\":\"短链接访问成功!\"" + ",\"douyinShortLink\":" + JsonConvert.ToString(linkresult.ToString()) + "}");
                }

            }
            catch (Exception ex)
            {

                context.Response.Write("{\"Status\":-1,\"Msg\":\"短链接访问异常!\"" + ",\"douyinShortLink\":" + JsonConvert.ToString(ex.ToString()) + "}");
            }
        }
        #endregion
    }
}
