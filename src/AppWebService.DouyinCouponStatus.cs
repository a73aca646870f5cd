/*
 * Verifies Douyin coupons for an HTTP request. It reads the JSON body into DouyinParam, gets an
 * access token, runs a verify-prepare call, and then queries the status of each certificate that
 * call returned. Amounts from every certificate whose status query succeeds are summed. The reply
 * carries one certificate's status object with those totals and a count written into it. The reply
 * has Status -1 on a token, prepare or thrown failure, 0 when no certificate status was read, and
 * 1 on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using AppWebService.Comm;
using AppWebService.Model;

namespace AppWebService
{
    public partial class AppWebService : IHttpHandler
    {
        /// <summary>
        /// 抖音验券
        /// </summary>
        /// <param name="context"></param>
        public void DouyinCouponStatus(HttpContext context)
        {
            //初始化
            string streamString = new StreamReader(context.Request.InputStream).ReadToEnd();


            // A malformed body, or a body of "null", fails inside the try and gets the JSON error reply.
            try
            {
                DouyinParam douyinParam = JsonConvert.DeserializeObject<DouyinParam>(streamString);
                DouyinService douyinService = new DouyinService();
                //1、先获取access_token
                string access_token = douyinService.GetToken();
                // Only a null token stops here; the prepare call and every status call below reuse
                // this same token.
                if (access_token == null)
                {
                    context.Response.Write("{\"Status\":-1,\"Msg\":\"获取Token失败！\",\"CouponStatusResult\":\"\"}");
                    return;
                }

                //2、验券准备
                string verifyPrepareResult = DouyinPrepare(douyinService, access_token, douyinParam.QuanCode, douyinParam.AccountID, douyinParam.poi_id);
                // An empty string from DouyinPrepare means the prepare call failed, so there is
                // nothing to parse.
                if (verifyPrepareResult == "")
                {
                    context.Response.Write("{\"Status\":-1,\"Msg\":\"验券准备失败！\",\"CouponStatusResult\":\"\"}");
                    return;
                }

                dynamic verifyPrepareResultObj = Comm.Common.ParseJson<dynamic>(verifyPrepareResult);
                // The prepare reply's data.error_code is compared with the string "0"; any other
                // code ends the request before any status is queried.
                if (verifyPrepareResultObj.data.error_code != "0")
                {
                    context.Response.Write("{\"Status\":-1,\"Msg\":\"验券准备失败!\",\"CouponStatusResult\":\"\"}");
                    return;
                }

                int CouponsNum = 0;
                string CouponStatusResultStr = "";

                //抖音的这个接口，返回的是整数，而不是Decimal，这里一定要注意。
                Dictionary<string, int> dicSum = new Dictionary<string, int>();

                // Each certificate from the prepare reply is queried by its encrypted code; a
                // failed query only skips that certificate, so later ones still count.
                foreach (dynamic c in verifyPrepareResultObj.data.certificates)
                {

                    //3、按加密券码获取券状态
                    String statusResult = douyinService.GetStatus(access_token, douyinParam.AccountID, c.encrypted_code.ToString());

                    if (statusResult == "")
                    {
                        Utils.WriteLog(typeof(Utils), c.encrypted_code.ToString(), "获取抖音券状态失败");
                        continue;
                    }

                    //4、获取验券信息
                    dynamic status = Comm.Common.ParseJson<dynamic>(statusResult);
                    if (status.data.error_code != 0)
                    {
                        Utils.WriteLog(typeof(Utils), status.data.description.ToString(), "获取抖音券状态失败");
                        continue;
                    }

                    //5、获取状态结果
                    int list_market_amount = status.data.certificate.amount.list_market_amount;
                    // A null merchant_ticket_amount counts as 0, so that certificate adds nothing
                    // to this total.
                    int merchant_ticket_amount = status.data.certificate.amount.merchant_ticket_amount == null ? 0 : status.data.certificate.amount.merchant_ticket_amount;
                    int original_amount = status.data.certificate.amount.original_amount;

                    // dicSum holds running totals across the loop: the first successful
                    // certificate adds each key, and later ones add to the existing value.
                    if (dicSum.ContainsKey("list_market_amount")) dicSum["list_market_amount"] += list_market_amount;
                    else dicSum.Add("list_market_amount", list_market_amount);

                    if (dicSum.ContainsKey("merchant_ticket_amount")) dicSum["merchant_ticket_amount"] += merchant_ticket_amount;
                    else dicSum.Add("merchant_ticket_amount", merchant_ticket_amount);

                    if (dicSum.ContainsKey("original_amount")) dicSum["original_amount"] += original_amount;
                    else dicSum.Add("original_amount", original_amount);

                    CouponsNum++;
                    // The running totals overwrite this certificate's own amounts. For example,
                    // with two certificates whose list_market_amount is 100 and 50, the second
                    // one's object ends up showing 150 and CouponsNum 2.
                    status.data.certificate.amount.list_market_amount = dicSum["list_market_amount"];
                    status.data.certificate.amount.merchant_ticket_amount = dicSum["merchant_ticket_amount"];
                    status.data.certificate.amount.original_amount = dicSum["original_amount"];
                    status.data.certificate.amount.CouponsNum = CouponsNum;
                    // Each pass replaces this string, so the reply carries the last successful
                    // certificate's status with totals over all successful ones.
                    CouponStatusResultStr = status.ToString();
                }


                // CouponStatusResultStr is inserted unquoted as the CouponStatusResult value; when
                // no certificate succeeded, the reply is Status 0 with an empty string instead.
                if (CouponsNum > 0)

                    context.Response.Write(String.Format("{{\"Status\":1,\"Msg\":\"获取抖音券状态成功!\",\"CouponStatusResult\":{0}}}", CouponStatusResultStr));
                else
                    context.Response.Write("{\"Status\":0,\"Msg\":\"获取抖音券状态失败!\",\"CouponStatusResult\":\"\"}");
            }
            catch (Exception ex)
            {
                // ex.Message goes in as a JSON string, so a quote or backslash in it stays valid JSON.
                context.Response.Write(String.Format("{{\"Status\":-1,\"Msg\":{0},\"CouponStatusResult\":\"\"}}", JsonConvert.ToString(ex.Message + "获取抖音券状态异常!")));
            }
        }

    }
}
