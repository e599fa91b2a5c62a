// Stand-in for the game servers the code posts to: NetworkMgr's api host (gamerecord, the licence check) and the
// parent-center hosts of SGNetwork. A loopback HttpListener on 127.0.0.1 at the port the host picks (0: a free one);
// the host sends Hosts to Address through WWW's host map. It keeps what it is sent in memory and answers in the JSON
// the code parses; an endpoint is a handler by path (new ones go in the Endpoints table). gamerecord always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SGServer
{
    public class GameServer : IDisposable
    {
        /// <summary>The host names the game's code sends to.</summary>
        public static readonly string[] Hosts = { "api.example", "api-cn.example", "www.cn-gameapi.example", "gameapi.global-service.example" };

        /// <summary>A request as the server took it: path without slashes, and its form and query fields.</summary>
        public class Request
        {
            public string Path;
            public Dictionary<string, string> Fields;
        }

        readonly HttpListener m_Listener = new HttpListener();
        readonly Dictionary<string, Func<Request, string>> m_Endpoints;
        readonly List<Request> m_Received = new List<Request>();

        public GameServer(int port = 0)
        {
            m_Endpoints = new Dictionary<string, Func<Request, string>>
            {
                { "gamerecord", GameRecord },
            };
            Port = port != 0 ? port : FreePort();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        /// <summary>host:port to map the game's hosts to.</summary>
        public string Address { get { return "127.0.0.1:" + Port; } }

        /// <summary>Every request so far, in order of arrival.</summary>
        public IReadOnlyList<Request> Received
        {
            get { lock (m_Received) { return m_Received.ToArray(); } }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        // The licence check (GameKey, OpenID): whether the account holds a licence for the full game. None is granted
        // here: only a purchase unlocks.
        string GameRecord(Request request)
        {
            return "{\"Unlock\": false}";
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!m_Listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException)
                {
                    // the client went away
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = new Request { Path = context.Request.Url.AbsolutePath.Trim('/'), Fields = new Dictionary<string, string>() };
            Parse(context.Request.Url.Query.TrimStart('?'), request.Fields);
            if (context.Request.HasEntityBody)
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Parse(reader.ReadToEnd(), request.Fields);
                }
            }
            lock (m_Received)
            {
                m_Received.Add(request);
            }

            string body;
            if (m_Endpoints.TryGetValue(request.Path, out Func<Request, string> endpoint))
            {
                context.Response.StatusCode = 200;
                body = endpoint(request);
            }
            else
            {
                context.Response.StatusCode = 404;
                body = "{\"Code\": 404, \"Message\": \"no endpoint " + request.Path + "\"}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // application/x-www-form-urlencoded fields (a query string has the same form)
        static void Parse(string text, Dictionary<string, string> fields)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                fields[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
