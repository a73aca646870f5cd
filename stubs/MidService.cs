// Stand-in for the MidService file-transfer library: uploads files as multipart form data and
// downloads an answer into a temporary file.
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace MidService
{
    public class UploadOptions
    {
        public string Url { get; set; }
        /// <summary>Form field name to the absolute path of the file sent under it.</summary>
        public Dictionary<string, string> FileAbsPaths { get; set; }
    }

    public class DownloadOptions
    {
        public string Url { get; set; }
        public HttpMethod HttpMethod { get; set; } = HttpMethod.Get;
    }

    public static class HttpUpAndDownloadFile
    {
        public static string Upload(UploadOptions options)
        {
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                foreach (var file in options.FileAbsPaths)
                    form.Add(new ByteArrayContent(File.ReadAllBytes(file.Value)), file.Key, Path.GetFileName(file.Value));
                var response = client.PostAsync(options.Url, form).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        public static string Download(DownloadOptions options)
        {
            using (var client = new HttpClient())
            {
                var response = client.SendAsync(new HttpRequestMessage(options.HttpMethod, options.Url)).Result;
                response.EnsureSuccessStatusCode();
                string path = Path.GetTempFileName();
                File.WriteAllBytes(path, response.Content.ReadAsByteArrayAsync().Result);
                return path;
            }
        }
    }
}
