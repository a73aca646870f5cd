// Stand-in for Douyin's open platform (open.douyin.com and v.douyin.com): client tokens, and the
// coupon certificates listed in coupons.json, which it prepares, verifies, reports and cancels,
// and the short links that point at them. Its state lives in memory while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebServers
{
    public class Douyin
    {
        private class Coupon
        {
            public string code;
            public string certificate_id;
            public string short_link;
            public JObject amount;
            public string verify_id;
        }

        private readonly JObject config;
        private readonly List<Coupon> coupons;
        private readonly string accessToken = "act." + Guid.NewGuid().ToString("N");
        private readonly HashSet<string> verifyTokens = new HashSet<string>();
        private int verifyCount;

        public Douyin(string couponsFile)
        {
            config = JObject.Parse(System.IO.File.ReadAllText(couponsFile));
            coupons = config["coupons"].ToObject<List<Coupon>>();
        }

        private static string Encode(string prefix, string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(prefix + value));
        }

        private static string Decode(string prefix, string value)
        {
            try
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(value ?? ""));
                return text.StartsWith(prefix) ? text.Substring(prefix.Length) : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static Response Data(object data)
        {
            return Response.Json(JsonConvert.SerializeObject(new { data, extra = new { logid = Guid.NewGuid().ToString("N") } }));
        }

        private static JObject Body(Request request)
        {
            return JObject.Parse(Encoding.UTF8.GetString(request.Body));
        }

        public Response Handle(Request request)
        {
            lock (coupons)
            {
                if ((request.Header("Host") ?? "").StartsWith("v.douyin.com"))
                    return ShortLink(request.Path.Trim('/'));
                if (request.Path == "/oauth/client_token/")
                    return ClientToken(Body(request));
                if (request.Header("access-token") != accessToken)
                    return Data(new { error_code = 2190002, description = "access_token无效" });
                switch (request.Path)
                {
                    case "/goodlife/v1/fulfilment/certificate/prepare/": return Prepare(request);
                    case "/goodlife/v1/fulfilment/certificate/verify/": return Verify(Body(request));
                    case "/goodlife/v1/fulfilment/certificate/get/": return Get(request);
                    case "/goodlife/v1/fulfilment/certificate/cancel/": return Cancel(Body(request));
                }
                return new Response { Status = 404, ContentType = "text/plain" };
            }
        }

        private Response ShortLink(string id)
        {
            if (!coupons.Any(c => c.short_link == id))
                return new Response { Status = 404, ContentType = "text/plain" };
            var response = new Response { Status = 302, ContentType = "text/html" };
            response.Headers["Location"] = "https://www.douyin.com/coupon/share/?object_id=" + Uri.EscapeDataString(Encode("link:", id)) + "&from=share";
            return response;
        }

        private Response ClientToken(JObject body)
        {
            if ((string)body["client_key"] != (string)config["client_key"] || (string)body["client_secret"] != (string)config["client_secret"]
                || (string)body["grant_type"] != "client_credential")
                return Data(new { error_code = 10003, description = "client_key或client_secret错误" });
            // The answer says the token lasts 7200 seconds, but this stub never expires it: the
            // one token made when the stub starts stays valid for the whole run and every call
            // returns it, unlike Douyin, whose client tokens stop working after expires_in
            // seconds.
            return Data(new { access_token = accessToken, expires_in = 7200, error_code = 0, description = "" });
        }

        private object Certificate(Coupon c)
        {
            return new { encrypted_code = Encode("code:", c.code), certificate_id = c.certificate_id, amount = c.amount, status = c.verify_id == null ? 1 : 2 };
        }

        private Response Prepare(Request request)
        {
            string link = Decode("link:", request.Query["encrypted_data"]);
            var found = request.Query["code"] != null ? coupons.Where(c => c.code == request.Query["code"]).ToList()
                : coupons.Where(c => link != null && c.short_link == link).ToList();
            // The prepare answer carries error_code as a string.
            if (found.Count == 0)
                return Data(new { error_code = "1209", description = "券码不存在" });
            string verifyToken = Guid.NewGuid().ToString("N");
            verifyTokens.Add(verifyToken);
            return Data(new { error_code = "0", description = "", verify_token = verifyToken, certificates = found.Select(Certificate) });
        }

        private Response Verify(JObject body)
        {
            if (!verifyTokens.Remove((string)body["verify_token"] ?? ""))
                return Data(new { error_code = 1207, description = "verify_token无效" });
            var found = body["encrypted_codes"].Select(e => coupons.FirstOrDefault(c => c.code == Decode("code:", (string)e))).ToList();
            if (found.Any(c => c == null))
                return Data(new { error_code = 1209, description = "券码不存在" });
            if (found.Any(c => c.verify_id != null))
                return Data(new { error_code = 1208, description = "券码已核销" });
            foreach (var c in found)
                c.verify_id = "V" + (++verifyCount).ToString("000000");
            return Data(new { error_code = 0, description = "success", verify_results = found.Select(c => new { result = 0, msg = "", c.certificate_id, c.verify_id, c.code }) });
        }

        private Response Get(Request request)
        {
            string code = Decode("code:", request.Query["encrypted_code"]);
            var coupon = coupons.FirstOrDefault(c => c.code == code);
            if (coupon == null)
                return Data(new { error_code = 1209, description = "券码不存在" });
            return Data(new { error_code = 0, description = "success", certificate = Certificate(coupon) });
        }

        private Response Cancel(JObject body)
        {
            var coupon = coupons.FirstOrDefault(c => c.certificate_id == (string)body["certificate_id"] && c.verify_id != null && c.verify_id == (string)body["verify_id"]);
            if (coupon == null)
                return Data(new { error_code = 1210, description = "核销记录不存在" });
            coupon.verify_id = null;
            return Data(new { error_code = 0, description = "success" });
        }
    }
}
