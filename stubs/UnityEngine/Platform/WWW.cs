// Stand-in for UnityEngine.WWW: real HTTP through one shared HttpClient, started at construction, yieldable
// (keepWaiting until the response has arrived). Host map setting: UNITY_WWW_HOST_MAP ("host=127.0.0.1:5123,other=...")
// or WWW.HostMap sends the fixed hosts the code names to a server on this machine (over http). Frames do not wait
// for the network: a host running simulated time calls WWW.WaitAll() so that answers arrive before the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            UseProxy = false,
            AutomaticDecompression = DecompressionMethods.All,
            ConnectTimeout = TimeSpan.FromSeconds(15)
        })
        { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>Host (or host:port) the code names -> host:port it goes to (scheme becomes http). From UNITY_WWW_HOST_MAP at start.</summary>
        public static readonly Dictionary<string, string> HostMap = ParseHostMap(Environment.GetEnvironmentVariable("UNITY_WWW_HOST_MAP"));

        static readonly HashSet<Task> s_InFlight = new HashSet<Task>();

        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        readonly Task m_Task;
        byte[] m_Bytes;
        string m_Error;
        Dictionary<string, string> m_ResponseHeaders;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            m_Task = Send(MapUrl(url), postData, headers == null ? null : new Dictionary<string, string>(headers));
            lock (s_InFlight)
            {
                s_InFlight.Add(m_Task);
            }
            // Each request leaves the in-flight set as soon as it ends, so WaitAll, which Unity's
            // WWW lacks, waits only on requests still pending.
            m_Task.ContinueWith(t => { lock (s_InFlight) { s_InFlight.Remove(t); } }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>Blocks until every request in flight has its response; false on timeout (stand-in extension, for hosts).</summary>
        public static bool WaitAll(int millisecondsTimeout = 10000)
        {
            Task[] tasks;
            lock (s_InFlight)
            {
                tasks = s_InFlight.ToArray();
            }
            return Task.WaitAll(tasks, millisecondsTimeout);
        }

        public string url { get { return m_Url; } }
        public bool isDone { get { return m_Task.IsCompleted; } }
        public override bool keepWaiting { get { return !m_Task.IsCompleted; } }

        public string error { get { return isDone ? m_Error : null; } }

        public byte[] bytes
        {
            get { return Ready() && m_Bytes != null ? m_Bytes : Array.Empty<byte>(); }
        }

        public string text
        {
            get { return Ready() && m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF') : ""; }
        }

        /// <summary>Response headers, names in upper case, plus STATUS (the status line).</summary>
        public Dictionary<string, string> responseHeaders
        {
            get { return isDone && m_ResponseHeaders != null ? m_ResponseHeaders : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
        }

        public void Dispose()
        {
            if (!m_Task.IsCompleted)
            {
                m_Cancel.Cancel();
            }
        }

        bool Ready()
        {
            if (isDone)
            {
                return true;
            }
            Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
            return false;
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null)
                        {
                            continue;
                        }
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token).ConfigureAwait(false))
                {
                    int code = (int)response.StatusCode;
                    var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
                    {
                        map[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    string reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                    map["STATUS"] = "HTTP/" + response.Version + " " + code + " " + reason;
                    m_Bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token).ConfigureAwait(false);
                    m_ResponseHeaders = map;
                    if (code >= 400)
                    {
                        m_Error = code + " " + reason;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                m_Error = m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError)
            {
                m_Error = "Cannot resolve destination host";
            }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError)
            {
                m_Error = "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
        }

        /// <summary>The URL with its host rewritten by HostMap (scheme http), or as given.</summary>
        public static string MapUrl(string url)
        {
            if (HostMap.Count == 0 || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.Scheme.StartsWith("http", StringComparison.Ordinal))
            {
                return url;
            }
            // Unity's WWW sends every URL as given, with no host map. A key holding host and port
            // is tried before the host alone, so a key "h:8080" matches only that port while "h"
            // matches any port.
            if (!HostMap.TryGetValue(uri.Authority, out string target) && !HostMap.TryGetValue(uri.Host, out target))
            {
                return url;
            }
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            target = (scheme >= 0 ? target.Substring(scheme + 3) : target).TrimEnd('/');
            var to = new Uri("http://" + target);
            var builder = new UriBuilder(uri) { Scheme = "http", Host = to.Host };
            builder.Port = target.EndsWith(":" + to.Port, StringComparison.Ordinal) ? to.Port : uri.IsDefaultPort ? 80 : uri.Port;
            return builder.Uri.AbsoluteUri;
        }

        static Dictionary<string, string> ParseHostMap(string setting)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in (setting ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0)
                {
                    map[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
                }
            }
            return map;
        }
    }
}
