// Stand-in for the servers that the code's URLs name (they can't be reached here).
//
// Every WWW / UnityWebRequest goes to WebServer.BaseUrl, with the original host name as the first
// path segment: https://promo.example/Scr/a.php?x=1 -> {BaseUrl}/promo.example/Scr/a.php?x=1.
// The host sets BaseUrl from --web URL; without it Start() serves this folder on 127.0.0.1 (an
// in-process HttpListener on a free port):
//   1. a handler: a static method of this assembly marked [WebPage("host/path")], taking the query
//      and answering the body text, or null for a 404 (dynamic pages, e.g. MediationRules.cs);
//   2. else a data file stubs/Web/<host>/<path> (copied to the output's Web/ folder), as it is;
//   3. else 404.
// To serve more: drop a data file under stubs/Web/<host>/, or add a handler in a file of its own.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Web
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebPageAttribute : Attribute
    {
        public readonly string path;
        public WebPageAttribute(string path) { this.path = path; }
    }

    public static class WebServer
    {
        /// <summary>Where every request goes; null leaves URLs as they are.</summary>
        public static string BaseUrl { get; set; }
        /// <summary>The data files: the output's Web/ folder.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Web");

        static HttpListener listener;
        static string local_url;
        static readonly Dictionary<string, Func<NameValueCollection, string>> pages = typeof(WebServer).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.GetCustomAttribute<WebPageAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<WebPageAttribute>().path, m => (Func<NameValueCollection, string>)m.CreateDelegate(typeof(Func<NameValueCollection, string>)));

        /// <summary>Sends requests to url, or to this folder served on 127.0.0.1 when url is null.</summary>
        public static void Use(string url)
        {
            BaseUrl = url != null ? url.TrimEnd('/') : Start();
        }

        /// <summary>Starts the local server once per process; its base URL.</summary>
        public static string Start()
        {
            if (listener != null) return local_url;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            local_url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(local_url + "/");
            listener.Start();
            listener.BeginGetContext(Serve, null);
            return local_url;
        }

        /// <summary>The URL a request really goes to.</summary>
        public static string Redirect(string url)
        {
            if (string.IsNullOrEmpty(BaseUrl) || url.StartsWith(BaseUrl + "/")) return url;
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            return BaseUrl + "/" + (scheme < 0 ? url : url.Substring(scheme + 3));
        }

        static void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); }
            catch (Exception) { return; }
            listener.BeginGetContext(Serve, null);
            var response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                byte[] body = Answer(path, context.Request.QueryString);
                response.StatusCode = body == null ? 404 : 200;
                body = body ?? Encoding.UTF8.GetBytes("Not Found");
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("WebServer: " + e.Message);
                response.StatusCode = 500;
            }
            finally { response.Close(); }
        }

        static byte[] Answer(string path, NameValueCollection query)
        {
            if (pages.TryGetValue(path, out var page))
            {
                string text = page(query);
                return text == null ? null : Encoding.UTF8.GetBytes(text);
            }
            string file = Path.GetFullPath(Path.Combine(Root, path));
            if (!file.StartsWith(Path.GetFullPath(Root)) || !File.Exists(file)) return null;
            return File.ReadAllBytes(file);
        }

        /// <summary>A data file's text, for handlers.</summary>
        public static string ReadData(string path)
        {
            string file = Path.Combine(Root, path);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>The lowercase hex MD5 of the text, as the pages' hash parameters are made.</summary>
        public static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
