// Stand-in for Unity's web classes WWW and UnityWebRequest (the engine is not rebuilt): a real HTTP GET
// with the given headers (Range included), or a file read for file:// URLs and plain paths, done on a worker
// thread; error is set when the request fails or answers a status of 400 or above.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    // One transfer on a worker thread; the game thread reads its fields.
    internal sealed partial class WebFetch
    {
        internal volatile byte[] data;
        internal volatile string error;
        internal volatile bool done;
        internal long received, length = -1;
        volatile WebRequest request;

        internal WebFetch(string url, Dictionary<string, string> headers, int timeoutSeconds)
        {
            ThreadPool.QueueUserWorkItem(_ => Run(url, headers, timeoutSeconds));
        }

        internal float progress { get { return done ? 1f : length > 0 ? (float)Interlocked.Read(ref received) / length : 0f; } }

        void Run(string url, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.Ordinal) || !url.Contains("://"))
                {
                    data = File.ReadAllBytes(url.StartsWith("file://", StringComparison.Ordinal) ? Uri.UnescapeDataString(url.Substring(7)) : url);
                    received = length = data.Length;
                    return;
                }
                var http = (HttpWebRequest)WebRequest.Create(url);
                request = http;
                if (timeoutSeconds > 0)
                    http.Timeout = http.ReadWriteTimeout = timeoutSeconds * 1000;
                if (headers != null)
                    foreach (var kv in headers)
                        SetHeader(http, kv.Key, kv.Value);
                using (var response = (HttpWebResponse)http.GetResponse())
                {
                    length = response.ContentLength;
                    var buffer = new MemoryStream();
                    using (Stream stream = response.GetResponseStream())
                    {
                        var chunk = new byte[16384];
                        int n;
                        while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    data = buffer.ToArray();
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                error = (int)r.StatusCode + " " + r.StatusDescription;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (data == null) data = new byte[0];
                done = true;
            }
        }

        static void SetHeader(HttpWebRequest http, string name, string value)
        {
            if (!string.Equals(name, "Range", StringComparison.OrdinalIgnoreCase))
            {
                http.Headers[name] = value;
                return;
            }
            string[] ends = value.Substring(value.IndexOf('=') + 1).Split('-');
            if (ends[1].Length > 0)
                http.AddRange(long.Parse(ends[0]), long.Parse(ends[1]));
            else
                http.AddRange(long.Parse(ends[0]));
        }

        internal void Abort()
        {
            if (!done) request?.Abort();
        }
    }

    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch fetch;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            // The stub ignores postData and always makes a GET or file read; Unity's WWW sends a
            // POST carrying postData as its body when postData is not null.
            fetch = new WebFetch(url, headers, 0);
        }

        public string url { get; }
        public bool isDone { get { return fetch.done; } }
        public string error { get { return fetch.done ? fetch.error : null; } }
        public byte[] bytes { get { return fetch.done ? fetch.data : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public int bytesDownloaded { get { return (int)Interlocked.Read(ref fetch.received); } }
        public float progress { get { return fetch.progress; } }
        public override bool keepWaiting { get { return !fetch.done; } }

        // The picture as a texture, sized from its PNG header; null for data that is not a PNG.
        public Texture2D texture
        {
            get
            {
                byte[] b = bytes;
                if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') return null;
                return new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
            }
        }

        public void Dispose() { fetch.Abort(); }
    }
}

namespace UnityEngine.Networking
{
    public partial class DownloadHandler
    {
        internal UnityWebRequest owner;
        public byte[] data { get { return owner.fetch != null && owner.fetch.done ? owner.fetch.data : null; } }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone { get { return request.isDone; } }
    }

    public partial class UnityWebRequest : IDisposable
    {
        internal WebFetch fetch;

        /// <summary>
        /// The stub always attaches a DownloadHandler, whereas in Unity this constructor leaves
        /// downloadHandler null and only Get attaches one.
        /// </summary>
        public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler { owner = this }; }

        public static UnityWebRequest Get(string url) { return new UnityWebRequest(url); }

        public string url { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; }
        public bool isDone { get { return fetch != null && fetch.done; } }
        public string error { get { return isDone ? fetch.error : null; } }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call here starts a new transfer, while Unity throws an
            // InvalidOperationException when a request is sent twice.
            fetch = new WebFetch(url, null, timeout);
            return new UnityWebRequestAsyncOperation { request = this };
        }

        public void Dispose() { fetch?.Abort(); }
    }
}
