// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm over real HTTP, plus the browser that Application.OpenURL plays.
// Setting: when env GAME_SERVICES_URL is set (e.g. http://127.0.0.1:8089), requests to other hosts than this machine go to
// that base with the original path and query, and the original host in the header X-Original-Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder mData = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (mData.Length > 0) mData.Append('&');
            mData.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(mData.ToString()); } }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    // The request runs to its end in the constructor (a stand-in choice: runs repeat, and the coroutine that
    // yields it goes on in the next frame), so isDone is true at once.
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Http.Response r = Http.Send(url, postData, headers, 10);
            bytes = r.Body; error = r.Error; responseHeaders = r.Headers;
        }

        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return !isDone; } }
    }

    // Application.OpenURL plays a browser with this: it fetches the page, following redirects.
    internal static class Browser
    {
        internal static void Open(string url)
        {
            Http.Response r = Http.Send(url, null, null, 10);
            if (r.Error != null) Debug.Log("OpenURL " + url + ": " + r.Error);
        }
    }

    internal static class Http
    {
        internal class Response { public byte[] Body = new byte[0]; public string Error; public Dictionary<string, string> Headers = new Dictionary<string, string>(); }

        // The address actually asked: the services base from GAME_SERVICES_URL for any host but this machine.
        static Uri Route(Uri uri, out string originalHost)
        {
            originalHost = null;
            string services = Environment.GetEnvironmentVariable("GAME_SERVICES_URL");
            if (string.IsNullOrEmpty(services) || uri.IsLoopback) return uri;
            originalHost = uri.Authority;
            var b = new Uri(services.TrimEnd('/') + "/");
            return new Uri(b, uri.PathAndQuery.TrimStart('/'));
        }

        internal static Response Send(string url, byte[] postData, Dictionary<string, string> headers, int redirects)
        {
            var res = new Response();
            try
            {
                var uri = new Uri(url);
                for (int hop = 0; ; hop++)
                {
                    string originalHost;
                    Uri target = Route(uri, out originalHost);
                    var req = (HttpWebRequest)WebRequest.Create(target);
                    if (target.IsLoopback) req.Proxy = null;
                    req.AllowAutoRedirect = false;
                    req.Timeout = req.ReadWriteTimeout = 10000;
                    req.Method = postData != null ? "POST" : "GET";
                    if (originalHost != null) req.Headers["X-Original-Host"] = originalHost;
                    if (headers != null)
                        foreach (var h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
                            else if (string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = h.Value;
                            else if (string.Equals(h.Key, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = h.Value;
                            else req.Headers[h.Key] = h.Value;
                        }
                    if (postData != null)
                    {
                        if (req.ContentType == null) req.ContentType = "application/x-www-form-urlencoded";
                        req.ContentLength = postData.Length;
                        using (var s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
                    }
                    HttpWebResponse resp;
                    try { resp = (HttpWebResponse)req.GetResponse(); }
                    catch (WebException e) when (e.Response is HttpWebResponse) { resp = (HttpWebResponse)e.Response; }
                    using (resp)
                    {
                        int code = (int)resp.StatusCode;
                        string location = resp.Headers["Location"];
                        if (code >= 300 && code < 400 && location != null && hop < redirects)
                        {
                            uri = new Uri(uri, location);
                            postData = null; headers = null;
                            continue;
                        }
                        foreach (string k in resp.Headers.AllKeys) res.Headers[k.ToUpperInvariant()] = resp.Headers[k];
                        res.Headers["STATUS"] = "HTTP/1.1 " + code + " " + resp.StatusDescription;
                        using (var s = resp.GetResponseStream())
                        using (var m = new MemoryStream()) { if (s != null) s.CopyTo(m); res.Body = m.ToArray(); }
                        if (code >= 400) res.Error = code + " " + resp.StatusDescription;
                        return res;
                    }
                }
            }
            catch (Exception e) { res.Error = e.Message; return res; }
        }
    }
}
