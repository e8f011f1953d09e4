// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityEngine.WWW: real HTTP with HttpClient,
// sent where Web.WebServer.Redirect points. The request is made at once (a blocking call), so it is
// done when the code first looks and frames stay the same from run to run.
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];
        public string text => TextAsset.Text(bytes ?? new byte[0]);
        internal virtual void Receive(byte[] body) { bytes = body; }
        internal virtual void Abort() { }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Writes the body to a file.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public bool removeFileOnAbort;
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override void Receive(byte[] body) { base.Receive(body); File.WriteAllBytes(path, body); }
        internal override void Abort() { if (removeFileOnAbort && File.Exists(path)) File.Delete(path); }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>
        /// Blocks until the answer or failure comes and returns an operation that is already
        /// finished, unlike Unity, which returns at once and completes the request over later
        /// frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            byte[] body;
            responseCode = Fetch(url, out body, out string failure);
            isNetworkError = responseCode == 0;
            error = failure;
            // Only a 200 answer reaches the download handler, so a 404 or 201 leaves
            // downloadHandler.text empty; Unity passes the body of any response to the handler.
            if (responseCode == 200 && downloadHandler != null) downloadHandler.Receive(body);
            isDone = true;
            operation.Finish();
            return operation;
        }

        /// <summary>GET through the redirect: the status (0 when no answer came), the body and Unity's error text.</summary>
        internal static long Fetch(string url, out byte[] body, out string error)
        {
            body = null;
            error = null;
            try
            {
                using (var response = client.GetAsync(Web.WebServer.Redirect(url)).GetAwaiter().GetResult())
                {
                    body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    return (long)response.StatusCode;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                error = "Cannot connect to destination host";
                return 0;
            }
        }

        public void Abort()
        {
            if (downloadHandler != null) downloadHandler.Abort();
        }

        public void Dispose() { }
    }
}

namespace UnityEngine
{
    /// <summary>The old download class: the request is made by the constructor.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] data;
        public string error { get; }
        /// <summary>
        /// Always true because the constructor has already fetched, whereas Unity's WWW starts
        /// false and turns true on a later frame.
        /// </summary>
        public bool isDone => true;
        public override bool keepWaiting => false;

        public WWW(string url)
        {
            long code = Networking.UnityWebRequest.Fetch(url, out data, out string failure);
            error = code == 200 ? null : failure;
            if (error != null) data = new byte[0];
        }

        public string text => TextAsset.Text(data);

        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(data);

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void Dispose() { }
    }
}
