// Stand-in for the image server (images.example:9985): /Home/PostImg stores the posted files in a
// folder, /StaticImages/<name> and /ThumbnailStaticImages/<name> return one, /Home/DeleteImg?names=
// removes them (names joined by "[&&]").
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace WebServers
{
    public class Images
    {
        private readonly string folder;

        public Images(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public Response Handle(Request request)
        {
            if (request.Path == "/Home/PostImg" && request.Method == "POST")
                return Response.Json(JsonConvert.SerializeObject(new { Status = 1, Names = Save(request) }));
            if (request.Path == "/Home/DeleteImg")
            {
                var names = (request.Query["names"] ?? "").Split(new[] { "[&&]" }, StringSplitOptions.RemoveEmptyEntries);
                int deleted = names.Select(n => Path.Combine(folder, Path.GetFileName(n))).Count(p => File.Exists(p) && Delete(p));
                return Response.Json(JsonConvert.SerializeObject(new { Status = 1, Deleted = deleted }));
            }
            var match = Regex.Match(request.Path, "^/(Thumbnail)?StaticImages/([^/]+)$");
            string file = match.Success ? Path.Combine(folder, Path.GetFileName(match.Groups[2].Value)) : null;
            if (file == null || !File.Exists(file))
                return new Response { Status = 404, ContentType = "text/plain" };
            return new Response { ContentType = "image/jpeg", Body = File.ReadAllBytes(file) };
        }

        private static bool Delete(string path)
        {
            File.Delete(path);
            return true;
        }

        /// <summary>Saves each file part of the multipart body under its file name.</summary>
        private string[] Save(Request request)
        {
            string boundary = "--" + Regex.Match(request.Header("Content-Type") ?? "", "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            // Latin-1 maps each byte to one char, so indexes in the text are indexes in the body.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(request.Body);
            var names = new System.Collections.Generic.List<string>();
            int start = text.IndexOf(boundary);
            while (start >= 0)
            {
                int next = text.IndexOf("\r\n" + boundary, start + boundary.Length);
                if (next < 0) break;
                int headersEnd = text.IndexOf("\r\n\r\n", start);
                string headers = text.Substring(start, headersEnd - start);
                var fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?");
                if (fileName.Success)
                {
                    string name = Path.GetFileName(Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(fileName.Groups[1].Value)));
                    int from = headersEnd + 4;
                    File.WriteAllBytes(Path.Combine(folder, name), request.Body.Skip(from).Take(next - from).ToArray());
                    names.Add(name);
                }
                start = next + 2;
            }
            return names.ToArray();
        }
    }
}
