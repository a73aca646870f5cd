/*
 * Wraps three calls to the Douyin open platform made with HttpWebRequest. One fetches an app-level
 * client token with the configured key and secret, one queries a coupon's state with that token,
 * and one reads a short link's redirect target. GetToken posts through DoPostjson, and both it and
 * GetStatus read the reply through ReadBody. The three public calls log failures with
 * Utils.WriteLog and return null or "" instead of throwing. DoPostjson itself lets exceptions
 * through to its caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace AppWebService.Comm
{
    /// <summary>
    /// 抖音开放平台接口
    /// </summary>
    public class DouyinService
    {
        /// <summary>
        /// 取 client_token；失败返回 null
        /// </summary>
        public string GetToken()
        {
            try
            {
                string reqJson = JsonConvert.SerializeObject(new
                {
                    client_key = ConfigurationManager.AppSettings["DouyinClientKey"],
                    client_secret = ConfigurationManager.AppSettings["DouyinClientSecret"],
                    grant_type = "client_credential"
                });
                // No extra headers are needed here; DoPostjson sets the JSON content type itself.
                string result = DoPostjson("https://open.douyin.com/oauth/client_token/", new Dictionary<string, string>(), reqJson);
                // A reply with no data object makes reading access_token off null throw. The catch
                // turns that into null.
                dynamic data = Common.ParseJson<dynamic>(result).data;
                return data.access_token == null ? null : data.access_token.ToString();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "DouyinService.GetToken");
                return null;
            }
        }

        /// <summary>
        /// 按加密券码查询券状态；失败返回 ""
        /// </summary>
        public string GetStatus(string token, string accountID, string encryptedCode)
        {
            try
            {
                // Both query values are escaped, and a null value becomes an empty parameter
                // instead of an exception.
                var request = (HttpWebRequest)WebRequest.Create("https://open.douyin.com/goodlife/v1/fulfilment/certificate/get/?encrypted_code="
                    + Uri.EscapeDataString(encryptedCode ?? "") + "&account_id=" + Uri.EscapeDataString(accountID ?? ""));
                request.Headers.Add("access-token", token);
                // The raw body is returned unparsed. An error status makes GetResponse throw a
                // WebException, which is logged and gives "".
                return ReadBody(request);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "DouyinService.GetStatus");
                return "";
            }
        }

        /// <summary>
        /// 请求短链接，不跟随跳转；返回其 Location，失败返回 null
        /// </summary>
        public string ShortLinkRequest(string link)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(link);
                // Without this, HttpWebRequest would follow the redirect and the Location header
                // of the first hop would be lost. A link that does not redirect has no Location
                // header, so the result is null.
                request.AllowAutoRedirect = false;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.Headers["Location"];
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.Message, "DouyinService.ShortLinkRequest");
                return null;
            }
        }

        public string DoPostjson(string url, Dictionary<string, string> headers, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            foreach (var header in headers)
                request.Headers.Add(header.Key, header.Value);
            byte[] body = Encoding.UTF8.GetBytes(json);
            // The body must be written and its stream closed before ReadBody calls GetResponse.
            // The using block closes it.
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return ReadBody(request);
        }

        private static string ReadBody(HttpWebRequest request)
        {
            // The response and the reader are disposed once the body is read, which frees the
            // connection.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
