// Part of the web stand-ins (stubs/WebServers): a minimal HTTP/1.1 server over TcpListener, plain or
// TLS (SslStream with a PFX), one request a connection. Mono's HttpListener cannot serve HTTPS.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace WebServers
{
    public class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;

        public string Header(string name)
        {
            return Headers.TryGetValue(name, out string value) ? value : null;
        }
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public byte[] Body = new byte[0];

        public static Response Json(string json)
        {
            return new Response { Body = Encoding.UTF8.GetBytes(json) };
        }
    }

    public static class Http
    {
        public static void Serve(string address, int port, X509Certificate2 certificate, Func<Request, Response> handle)
        {
            var listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            Console.WriteLine("listening on " + (certificate == null ? "http" : "https") + "://" + address + ":" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Handle(client, certificate, handle));
            }
        }

        private static void Handle(TcpClient client, X509Certificate2 certificate, Func<Request, Response> handle)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        stream = ssl;
                    }
                    Request request = Read(stream);
                    Response response;
                    try { response = handle(request); }
                    catch (Exception ex) { response = new Response { Status = 500, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(ex.Message) }; }
                    Write(stream, response);
                    stream.Flush();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("connection failed: " + ex.Message);
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') bytes.Add((byte)b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static Request Read(Stream stream)
        {
            string[] first = ReadLine(stream).Split(' ');
            var request = new Request { Method = first[0] };
            string target = first[1];
            int q = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            request.Query = HttpUtility.ParseQueryString(q < 0 ? "" : target.Substring(q + 1));
            string line;
            while ((line = ReadLine(stream)) != "")
            {
                int colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            // Only a Content-Length body is read here, and chunked transfer encoding, which
            // HTTP/1.1 allows for request bodies, is not handled, so a chunked request with no
            // Content-Length gets an empty body.
            int length = int.Parse(request.Header("Content-Length") ?? "0");
            request.Body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(request.Body, read, length - read);
                if (n <= 0) break;
                read += n;
            }
            return request;
        }

        private static void Write(Stream stream, Response response)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 " + response.Status + " " + (response.Status == 200 ? "OK" : response.Status == 302 ? "Found" : "Error") + "\r\n");
            head.Append("Content-Type: " + response.ContentType + "\r\nContent-Length: " + response.Body.Length + "\r\nConnection: close\r\n");
            foreach (var header in response.Headers)
                head.Append(header.Key + ": " + header.Value + "\r\n");
            head.Append("\r\n");
            byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(response.Body, 0, response.Body.Length);
        }
    }
}
