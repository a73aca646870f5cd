/*
 * Runs the redeem and cancel steps for Douyin group-buy coupons against the open.douyin.com
 * fulfilment API, and draws QR images. DouyinPrepareVerify reads a JSON body, gets an access token
 * from DouyinService and calls DouyinPrepare, which returns the raw prepare reply or "" on
 * failure. It then passes that reply's verify_token and encrypted codes to DouyinVerify.
 * DouyinCancel posts a cancel request and builds its reply in the class-level strMsg. JsonText
 * quotes every value placed in the hand-built request JSON, and each handler answers with a JSON
 * string carrying a Status code.
 */
using AppWebService.Comm;
using AppWebService.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace AppWebService
{
    public partial class AppWebService : IHttpHandler
    {
        public void DouyinPrepareVerify(HttpContext context)
        {
            string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();//读取数据
            DouyinParam param = JsonConvert.DeserializeObject<DouyinParam>(bodyStr);
            try
            {
                DouyinService service = new DouyinService();
                // A null token ends the request at once with Status -1, before any Douyin call is
                // made.
                string token = service.GetToken();
                if (token == null)
                {
                    context.Response.Write("{\"Status\":-1,\"Msg\":\"获取失败！\",\"VerifyResult\":\"\"}");
                    return;
                }
                // An empty string means the short link could not be resolved or the prepare
                // request threw; both give the same "prepare failed" reply.
                string prepare = DouyinPrepare(service, token, param.QuanCode, param.AccountID, param.poi_id);
                if (prepare == "")
                {
                    context.Response.Write("{\"Status\":-1,\"Msg\":\"验券准备失败！\",\"VerifyResult\":\"\"}");
                    return;
                }
                dynamic data = Common.ParseJson<dynamic>(prepare).data;
                // The reply's data.error_code is compared with the string "0"; any other value
                // returns the whole prepare reply inside VerifyResult.
                if (data.error_code != "0")
                {
                    Utils.WriteLog(prepare, "验券准备失败");
                    context.Response.Write(string.Format("{{\"Status\":-1,\"Msg\":\"验券准备失败!\",\"VerifyResult\":{0}}}", prepare));
                    return;
                }
                // Every certificate in the prepare reply is gathered, so all of them are redeemed
                // together in one verify call under the same verify_token.
                List<string> encrypteds = new List<string>();
                foreach (var item in data.certificates)
                {
                    encrypteds.Add(item.encrypted_code.ToString());
                }
                string verify = DouyinVerify(service, data.verify_token.ToString(), token, param.AccountID, param.poi_id, encrypteds);
                if (verify == "")
                {
                    context.Response.Write("{\"Status\":-1,\"Msg\":\"核销失败！\",\"VerifyResult\":\"\"}");
                    return;
                }
                dynamic verifyObj = Common.ParseJson<dynamic>(verify).data;
                // Status is 1 when the platform accepts, 0 when it answers with an error code, and
                // -1 for any earlier failure or exception.
                if(verifyObj.error_code == 0)//成功
                    context.Response.Write(string.Format("{{\"Status\":1,\"Msg\":\"验券成功！\",\"VerifyResult\":{0}}}", verify));
                else
                {
                    Utils.WriteLog(verify, "验券失败");
                    context.Response.Write(string.Format("{{\"Status\":0,\"Msg\":\"验券失败\",\"VerifyResult\":{0}}}", verify));
                }
            }
            catch(Exception ex)
            {
                // JsonConvert.ToString quotes and escapes the message, so quotes in an exception
                // text still leave valid JSON.
                context.Response.Write(string.Format("{{\"Status\":-1,\"Msg\":{0},\"VerifyResult\":\"\"}}", JsonConvert.ToString(ex.Message + "验券异常")));
            }
        }

        private void DouyinCancel(HttpContext context)
        {
            string bodyStr = new StreamReader(context.Request.InputStream).ReadToEnd();//读取数据
            DouyinParam param = JsonConvert.DeserializeObject<DouyinParam>(bodyStr);
            try
            {
                DouyinService service = new DouyinService();
                string token = service.GetToken();
                if (token == null)
                {
                    context.Response.Write("{\"Status\":\"-1\",\"Msg\":\"抖音券撤销核销失败，token获取失败\"}");
                    return;
                }

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("access-token", token);
                // Each value goes through JsonText, so an AccountID of 123 is sent as the JSON
                // string "123", and a null becomes "".
                string reqJson = string.Format("{{\"account_id\":{0},\"certificate_id\":{1},\"verify_id\":{2}}}", JsonText(param.AccountID), JsonText(param.certificate_id), JsonText(param.verify_id));
                string result = service.DoPostjson("https://open.douyin.com/goodlife/v1/fulfilment/certificate/cancel/", headers, reqJson);
                dynamic data = Common.ParseJson<dynamic>(result).data;
                if (data.error_code == "0")
                    strMsg = "{\"Status\":\"1\",\"Msg\":\"抖音券撤销核销成功\", \"CancelResult\":" + result + "}";
                else
                {
                    Utils.WriteLog(result, "DouyinCancel撤销核销");
                    strMsg = "{\"Status\":\"0\",\"Msg\":\"抖音券撤销核销失败\", \"CancelResult\":" + result + "}";
                }
                context.Response.Write(strMsg);
                return;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "DouyinCancel");
                context.Response.Write("{\"Status\":\"-1\",\"Msg\":\"抖音券撤销核销异常\"}");
            }
        }


        /// <summary>
        /// Chooses how to identify the coupon. A code containing "http" is a scanned short link
        /// that is followed to its target URL. The object_id taken from that URL is sent as
        /// encrypted_data. Any other code is sent as code, so "AB 12" becomes "&amp;code=AB%2012".
        /// </summary>
        private string DouyinPrepare(DouyinService service, string token, string code, string AccountID, string poi_id)
        {
            string result = "";
            string codeParam;
            if (code.Contains("http"))
            {
                //二维码核销
                String location = service.ShortLinkRequest(code);
                // A null location means the short link did not resolve; the empty result is
                // returned.
                if (location == null)
                {
                    Utils.WriteLog(code, "抖音扫码短链接无效");
                    return result;
                }
                System.Uri url = new Uri(location);
                System.Collections.Specialized.NameValueCollection query =  HttpUtility.ParseQueryString(url.Query);
                var objectId = query["object_id"];
                // If the target URL has no object_id, ToString throws here, before this method's
                // try, so the caller's catch handles it.
                codeParam = "&encrypted_data=" + Uri.EscapeDataString(objectId.ToString());
            }
            else
                codeParam = "&code=" + Uri.EscapeDataString(code);
            try
            {
                // Sent as a GET with everything in the query string; a null poi_id or AccountID
                // becomes an empty parameter.
                var httpWebRequest = (HttpWebRequest)HttpWebRequest.Create("https://open.douyin.com/goodlife/v1/fulfilment/certificate/prepare/?poi_id=" + Uri.EscapeDataString(poi_id ?? "") + "&account_id=" + Uri.EscapeDataString(AccountID ?? "") + codeParam);
                httpWebRequest.Headers.Add("access-token", token);
                httpWebRequest.ContentType = "application/json";

                // GetResponse throws on a non-success HTTP status, so such replies end in the
                // catch and return "".
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream1 = response.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(stream1))
                        {
                            result = streamReader.ReadToEnd();
                        }
                    }
                }
                Utils.WriteLog(result, "DouyinPrepare");
                return result;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "DouyinPrepare");
                return "";
            }
        }


        private string DouyinVerify(DouyinService service, string verify_token, string token, string AccountID, string poi_id, List<string> encrypteds)
        {
            try
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("access-token", token);
                // Example: codes a and b become "a","b" inside the brackets, while an empty list
                // gives [].
                string encryptedstr = string.Join(",", encrypteds.ConvertAll<string>(JsonText));
                string reqJson = string.Format("{{\"account_id\":{0},\"poi_id\":{1},\"verify_token\":{2},\"encrypted_codes\":[{3}]}}", JsonText(AccountID), JsonText(poi_id), JsonText(verify_token), encryptedstr);
                Utils.WriteLog(reqJson, "DouyinVerify");
                string result = service.DoPostjson("https://open.douyin.com/goodlife/v1/fulfilment/certificate/verify/", headers, reqJson);
                Utils.WriteLog(result, "DouyinVerify");
                return result;
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ex.Message, "DouyinVerify");
                return "";
            }
        }

        /// <summary>
        /// Converts any value to text, with null becoming "", then writes it as a quoted, escaped
        /// JSON string literal.
        /// </summary>
        private static string JsonText(object value)
        {
            return JsonConvert.ToString(Convert.ToString(value));
        }

        /// <summary>
        /// Renders the data query parameter as a 150×150 PNG QR code; Response.End stops the
        /// request after the image bytes are written.
        /// </summary>
        public void erweima(HttpContext context)
        {
            string str = context.Request.QueryString["data"];
            byte[] bytes = QRCodeGenerator.GenerateQRBytes(str, 150, 150);
            context.Response.ContentType = "image/png";
            context.Response.BinaryWrite(bytes);
            context.Response.End();
        }
    }
}
