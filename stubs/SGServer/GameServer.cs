// Stand-in for the game servers the code posts to: NetworkMgr's api host (gamerecord, the licence check) and the
// parent-center hosts of SGNetwork. A loopback HttpListener on 127.0.0.1 at the port the host picks (0: a free one);
// the host sends Hosts to Address through WWW's host map. It keeps what it is sent in memory and answers in the JSON
// the code parses; an endpoint is a handler by path (new ones go in the Endpoints table). gamerecord always refuses.
// The parent center (SGNetwork): loginbytoken makes or finds the member of a token and gives a session cookie that the
// member's requests carry; a phone is bound with the SMS code sent to it (SmsCode reads the phone's messages); kids are
// added or edited; feedback is kept; news is a fixed list. A refusal is a code with a message; a request without a
// session, or without a token, answers {err:...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace SGServer
{
    public class GameServer : IDisposable
    {
        /// <summary>The host names the game's code sends to.</summary>
        public static readonly string[] Hosts = { "api.example", "api-cn.example", "www.cn-gameapi.example", "gameapi.global-service.example" };

        /// <summary>A request as the server took it: path without slashes, its form and query fields, its session.</summary>
        public class Request
        {
            public string Path;
            public Dictionary<string, string> Fields;
            public string Session;
            internal string SetCookie;
        }

        class Kid { public string Name, Sex, Birthday, Face; }

        class Member
        {
            public string Phone = "", Area = "", Password = "", FBID = "", WeChatID = "", Language = "";
            public int KidIndex;
            public List<Kid> Children = new List<Kid>();
        }

        const string SessionCookie = "SGSESSION";
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly HttpListener m_Listener = new HttpListener();
        readonly Dictionary<string, Func<Request, string>> m_Endpoints;
        readonly List<Request> m_Received = new List<Request>();
        readonly Dictionary<string, Member> m_Members = new Dictionary<string, Member>();
        readonly Dictionary<string, Member> m_Sessions = new Dictionary<string, Member>();
        readonly Dictionary<string, string> m_SmsCodes = new Dictionary<string, string>();
        readonly Random m_Random = new Random();
        readonly string m_News;

        public GameServer(int port = 0)
        {
            m_Endpoints = new Dictionary<string, Func<Request, string>>
            {
                { "gamerecord", GameRecord },
                { "loginbytoken", LoginByToken },
                { "", SyncLanguage },
                { "confirm-code", ConfirmCode },
                { "my-account", MyAccount },
                { "change-password", ChangePassword },
                { "my-kid", MyKid },
                { "feedback", Feedback },
                { "news", News },
            };
            m_News = JsonSerializer.Serialize(new Dictionary<string, object> { { "News", new[]
            {
                NewsItem("Notice", "公告", "Miffy's garden is open", "米飞的花园开放了", DateTime.Now.AddHours(-3), "ContentEN", "Plant seeds and water them every day."),
                NewsItem("Event", "活动", "Draw with Miffy", "和米飞一起画画", DateTime.Now.AddDays(-2), "EventURL", "https://www.example/draw-with-miffy")
            } } }, s_Json);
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

        /// <summary>The SMS code last sent to a phone (what the parent reads on it), or null.</summary>
        public string SmsCode(string area, string phone)
        {
            lock (m_SmsCodes) { return m_SmsCodes.TryGetValue(area + phone, out string code) ? code : null; }
        }

        // The licence check (GameKey, OpenID): whether the account holds a licence for the full game. None is granted
        // here: only a purchase unlocks.
        string GameRecord(Request request)
        {
            return "{\"Unlock\": false}";
        }

        // The parent center signs in with the SDK account's recover token: a new token is a new member.
        string LoginByToken(Request request)
        {
            if (!request.Fields.TryGetValue("token", out string token) || token.Length == 0)
            {
                return "{err:\"no token\"}";
            }
            if (!m_Members.TryGetValue(token, out Member member))
            {
                m_Members[token] = member = new Member();
            }
            string session = Guid.NewGuid().ToString("N");
            m_Sessions[session] = member;
            request.SetCookie = SessionCookie + "=" + session + "; Path=/";
            return Answer(1001, member);
        }

        string SyncLanguage(Request request)
        {
            if (!request.Fields.TryGetValue("clang", out string language) || !m_Sessions.TryGetValue(request.Session ?? "", out Member member))
            {
                return "{err:\"no session\"}";
            }
            member.Language = language;
            return Answer(0, "ok");
        }

        string ConfirmCode(Request request)
        {
            return Signed(request, member =>
            {
                string phone = request.Fields.GetValueOrDefault("phone", "");
                if (phone.Length < 7 || !phone.All(char.IsDigit))
                {
                    return Answer(311, "The phone number is not valid.");
                }
                lock (m_SmsCodes) { m_SmsCodes[request.Fields.GetValueOrDefault("area", "") + phone] = m_Random.Next(100000, 1000000).ToString(); }
                return Answer(310, "The code is sent.");
            });
        }

        // binds the phone that got the code, with a password
        string MyAccount(Request request)
        {
            return Signed(request, member =>
            {
                string phone = request.Fields.GetValueOrDefault("phone", ""), area = request.Fields.GetValueOrDefault("area", "");
                string password = request.Fields.GetValueOrDefault("password", "");
                string code = SmsCode(area, phone);
                if (code == null || request.Fields.GetValueOrDefault("phonecode") != code)
                {
                    return Answer(1802, "The verification code is wrong.");
                }
                if (password.Length < 6)
                {
                    return Answer(1803, "The password is too short.");
                }
                member.Phone = phone;
                member.Area = area;
                member.Password = password;
                return Answer(1801, member);
            });
        }

        string ChangePassword(Request request)
        {
            return Signed(request, member =>
            {
                string newPassword = request.Fields.GetValueOrDefault("newpw", "");
                if (member.Phone.Length == 0 || request.Fields.GetValueOrDefault("currentpw") != member.Password)
                {
                    return Answer(602, "The current password is wrong.");
                }
                if (newPassword.Length < 6 || newPassword != request.Fields.GetValueOrDefault("verifypw"))
                {
                    return Answer(603, "The new password is not valid.");
                }
                member.Password = newPassword;
                return Answer(601, "The password is changed.");
            });
        }

        // adds a kid, or edits the kid at index; the kid saved becomes the selected one
        string MyKid(Request request)
        {
            return Signed(request, member =>
            {
                var kid = new Kid { Name = request.Fields.GetValueOrDefault("name", ""), Sex = request.Fields.GetValueOrDefault("sex", ""), Birthday = request.Fields.GetValueOrDefault("birthday", ""), Face = request.Fields.GetValueOrDefault("face", "") };
                if (kid.Name.Length == 0)
                {
                    return Answer(802, "The kid has no name.");
                }
                if (!request.Fields.TryGetValue("index", out string index))
                {
                    member.Children.Add(kid);
                    member.KidIndex = member.Children.Count - 1;
                }
                else if (int.TryParse(index, out int i) && i >= 0 && i < member.Children.Count)
                {
                    member.Children[i] = kid;
                    member.KidIndex = i;
                }
                else
                {
                    return Answer(803, "There is no such kid.");
                }
                return Answer(801, member);
            });
        }

        string Feedback(Request request)
        {
            return request.Fields.ContainsKey("id") && request.Fields.ContainsKey("reason") ? Answer(0, "Thank you.") : Answer(1702, "No reason given.");
        }

        string News(Request request)
        {
            return string.IsNullOrEmpty(request.Fields.GetValueOrDefault("gamekey")) ? "{\"News\": []}" : m_News;
        }

        // a member's request: the session cookie of loginbytoken
        string Signed(Request request, Func<Member, string> answer)
        {
            return m_Sessions.TryGetValue(request.Session ?? "", out Member member) ? answer(member) : "{err:\"no session\"}";
        }

        static string Answer(int code, string message)
        {
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "Code", code }, { "Message", message } }, s_Json);
        }

        // SGMember: the member's phone, linked accounts and kids
        static string Answer(int code, Member member)
        {
            Kid selected = member.KidIndex < member.Children.Count ? member.Children[member.KidIndex] : null;
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "Code", code }, { "Message", "" }, { "Phone", member.Phone }, { "Area", member.Area }, { "FBID", member.FBID },
                { "WeChatID", member.WeChatID }, { "KidIndex", member.KidIndex }, { "KidFace", selected?.Face ?? "" }, { "Children", member.Children }
            }, s_Json);
        }

        // TNews: kind and title per language (TW, CN, EN), the time it was posted, and its content or event page
        static Dictionary<string, string> NewsItem(string kind, string kindCN, string title, string titleCN, DateTime time, string field, string value)
        {
            return new Dictionary<string, string>
            {
                { "KindEN", kind }, { "KindCN", kindCN }, { "KindTW", kindCN }, { "TitleEN", title }, { "TitleCN", titleCN }, { "TitleTW", titleCN },
                { "Time", time.ToString("s") }, { field, value }
            };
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
            string cookie = context.Request.Headers["Cookie"] ?? "";
            int start = cookie.IndexOf(SessionCookie + "=", StringComparison.Ordinal);
            if (start >= 0)
            {
                request.Session = cookie.Substring(start + SessionCookie.Length + 1).Split(';')[0].Trim();
            }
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
                if (request.SetCookie != null)
                {
                    context.Response.AddHeader("Set-Cookie", request.SetCookie);
                }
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
