using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using ZXing;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AppWebService.Tests
{
    /// <summary>Requests to the started handler, as the app sends them.</summary>
    public static class Site
    {
        public const string Url = "http://127.0.0.1:8080/AppWebService.ashx";
        public static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>The site folder (src/) of this checkout.</summary>
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "src", "Web.config")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "src");
            }
        }

        public static HttpResponseMessage Send(string query, string body = null, string token = null)
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Url + "?" + query);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Add("Token", token);
            return Client.Send(request);
        }

        public static string Text(string query, string body = null, string token = null)
        {
            return Send(query, body, token).Content.ReadAsStringAsync().Result;
        }

        public static JObject Json(string query, string body = null, string token = null)
        {
            return JObject.Parse(Text(query, body, token));
        }

        /// <summary>A multipart form request, as the app sends Img: fields, then files named file0, file1...</summary>
        public static HttpResponseMessage Form(string query, string token, string[] fields, params byte[][] files)
        {
            var form = new MultipartFormDataContent();
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new StringContent(fields[i + 1]), fields[i]);
            for (int i = 0; i < files.Length; i++)
                form.Add(new ByteArrayContent(files[i]), "file" + i, "photo" + i + ".jpg");
            var request = new HttpRequestMessage(HttpMethod.Post, Url + "?" + query) { Content = form };
            request.Headers.Add("Token", token);
            return Client.Send(request);
        }

        /// <summary>Runs SQL on the AppUser database with the sqlite3 client and returns what it prints.</summary>
        public static string AppUserDb(string sql)
        {
            return Run("sqlite3", Path.Combine(Root, "App_Data", "AppUser.db"), sql);
        }

        /// <summary>Runs SQL on the data server stand-in's database.</summary>
        public static string ErpDb(string sql)
        {
            return Run("sqlite3", Path.Combine(Root, "..", ".run", "erp.db"), sql);
        }

        public static string Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(program, args) { RedirectStandardOutput = true };
            using var process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>Replaces the AppUser row of the mobile number; by default it points at the demo ERP user on the data server.</summary>
        public static void AddAppUser(string mobile, string userCode = "admin", string password = "123", string serverIP = "127.0.0.1:8085")
        {
            AppUserDb($"delete from AppUser where Moblie='{mobile}'; insert into AppUser(Moblie,UserCode,UserPwd,ServerIP,DatabaseName) values('{mobile}','{userCode}','{password}','{serverIP}','ERP')");
        }

        /// <summary>Registers the mobile number for an ERP user, logs in with UserLogin and returns the token.</summary>
        public static string UserLogin(string mobile, string userCode = "admin", string password = "123")
        {
            AddAppUser(mobile, userCode, password);
            return (string)Json("action=UserLogin", $"{{\"Moblie\":\"{mobile}\",\"password\":\"{password}\"}}")["Data"]["Token"];
        }

        public const string Company = "{\"LocID\":\"2\",\"LocCode\":\"002\",\"LocName\":\"一号店\",\"ShortName\":\"一店\",\"OrgID\":\"1\",\"OrgCode\":\"001\",\"OrgName\":\"总部\",\"StoID\":\"2\",\"StoCode\":\"S02\",\"StoName\":\"一号店仓\"}";

        /// <summary>UserLogin, then set_company for the demo shop: a token that opens every action.</summary>
        public static string Login(string mobile, string userCode = "admin", string password = "123")
        {
            string token = UserLogin(mobile, userCode, password);
            Json("action=set_company", Company, token);
            return token;
        }

        public static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>loginPos for the demo shop's till and the given team, today.</summary>
        public static JObject LoginPos(string token, string teamID = "1")
        {
            return Json("action=loginPos", $"{{\"PosID\":\"1\",\"PosCode\":\"P01\",\"PosName\":\"一号店收银台\",\"StoID\":\"2\",\"TeamID\":\"{teamID}\",\"TeamName\":\"早班\",\"WeatherID\":\"1\",\"WorkDate\":\"{Today}\",\"IsNegativeStock\":\"0\",\"MinDiscount\":\"50\"}}", token);
        }

        /// <summary>Decodes a QR or barcode PNG back to its text.</summary>
        public static string Decode(byte[] png)
        {
            using var image = Image.Load<Rgb24>(png);
            var bytes = new byte[image.Width * image.Height * 3];
            image.CopyPixelDataTo(bytes);
            var source = new RGBLuminanceSource(bytes, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGB24);
            return new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(source)?.Text;
        }
    }
}
