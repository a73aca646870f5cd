/*
 * Serves the app's remote update. It reports the configured UpdateVersion, compares a client's
 * version with it and lists the files in the site's ~/Update folder, and streams one of those
 * files as a download. Both download actions go through SendUpdateFile, which looks only inside
 * ~/Update.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace AppWebService
{
    public partial class AppWebService : IHttpHandler
    {
        #region APP远程升级模块
        /// <summary>
        /// 获取版本升级信息
        /// </summary>
        public void getUpdateVersion(HttpContext context)
        {
            // JsonConvert.ToString quotes and escapes the setting, so it lands in the reply as a
            // JSON string.
            context.Response.Write("{\"Status\":1, \"Msg\":\"获取成功\", \"Version\":" + JsonConvert.ToString(ConfigurationManager.AppSettings["UpdateVersion"]) + "}");
        }

        /// <summary>
        /// 是否存在更新和更新文件个数
        /// </summary>
        public void getIsExistFiles(HttpContext context)
        {
            try
            {
                // A missing or malformed Version parameter makes this constructor throw; the catch
                // below then answers Status 0.
                Version version = new Version(context.Request.QueryString["Version"]);
                Version updateVersion = new Version(ConfigurationManager.AppSettings["UpdateVersion"]);
                string dir = context.Server.MapPath("~/Update");
                // A missing folder gives an empty list and FileCount 0. Only bare file names are
                // sent, never paths.
                string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).ToArray() : new string[0];
                // Version compares numerically, part by part. A client at "1.0.3" against "1.0.10"
                // gets IsExist 1 because 3 < 10, and "1.2" counts as lower than "1.2.0". FileCount
                // and Files are sent whatever IsExist is.
                context.Response.Write("{\"Status\":1, \"Msg\":\"获取成功\", \"IsExist\":" + (version < updateVersion ? 1 : 0) + ", \"FileCount\":" + files.Length + ", \"Files\":" + JsonConvert.SerializeObject(files) + "}");
            }
            catch (Exception e)
            {
                Comm.Utils.WriteLog(e.Message, "getIsExistFiles");
                context.Response.Write("{\"Status\":0, \"Msg\":\"获取更新信息失败\"}");
            }
        }

        /// <summary>
        /// 下载更新文件
        /// </summary>
        public void DownUpdateFile(HttpContext context)
        {
            // GetFileName keeps only the last path segment, so "..\\web.config" becomes
            // "web.config" and the lookup stays in ~/Update. An absent parameter becomes "", which
            // SendUpdateFile refuses.
            SendUpdateFile(context, Path.GetFileName(context.Request.QueryString["FileName"] ?? ""));
        }

        /// <summary>
        /// 下载Account.exe
        /// </summary>
        public void DownUpdater(HttpContext context)
        {
            SendUpdateFile(context, "Account.exe");
        }

        private void SendUpdateFile(HttpContext context, string fileName)
        {
            string path = Path.Combine(context.Server.MapPath("~/Update"), fileName);
            // The empty check has to come first, because Path.Combine with "" gives the folder
            // path itself.
            if (fileName == "" || !File.Exists(path))
            {
                // The refusal is JSON written with the response's default content type, not a
                // file, so a client must tell the two apart.
                context.Response.Write("{\"Status\":0, \"Msg\":\"更新文件不存在\"}");
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            // UrlPathEncode escapes spaces and non-ASCII characters so that the header value stays
            // ASCII.
            context.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlPathEncode(fileName));
            context.Response.WriteFile(path);
        }
        #endregion APP远程升级模块
    }
}
