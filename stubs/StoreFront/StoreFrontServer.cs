// Stand-in: a small Citrix StoreFront store with an optional NetScaler gateway in front of it, for this machine,
// which has neither. It answers the requests the shell's CitrixStoreFrontConnector sends (accounts, discovery,
// token service, logon form, resource list with icons, ICA file, disconnect, gateway login), computed from a store
// description: user, password, domain, resources. Nothing it serves is canned; a wrong password is refused.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Web;

namespace StoreFront
{
    /// <summary>
    /// What the store holds, read from lines of key=value: the store's name, user, password, domain, gateway (yes or
    /// no), and one resource=Title or resource=Title|Desktop line per published resource.
    /// </summary>
    public class StoreDescription
    {
        public string Name = "Store";
        public string User = "";
        public string Password = "";
        public string Domain = "";
        public bool Gateway;
        public List<string[]> Resources = new List<string[]>();

        public static StoreDescription Parse(IEnumerable<string> lines)
        {
            StoreDescription store = new StoreDescription();
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1].Trim() : "";
                switch (pair[0].Trim().ToLower())
                {
                    case "store": store.Name = value; break;
                    case "user": store.User = value; break;
                    case "password": store.Password = value; break;
                    case "domain": store.Domain = value; break;
                    case "gateway": store.Gateway = value.ToLower() == "yes"; break;
                    case "resource": store.Resources.Add((value + "|Application").Split('|').Take(2).ToArray()); break;
                }
            }
            return store;
        }
    }

    public class StoreFrontServer : IDisposable
    {
        const string TokenService = "/Citrix/Authentication/auth/v1/token";
        const string LogonForm = "/Citrix/Authentication/ExplicitForms/Login";
        const string Store = "/Citrix/Store";

        private readonly StoreDescription store;
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// In this stub, tokens and gateway sessions are never removed and stay valid until the
        /// process stops, whereas StoreFront and NetScaler expire them.
        /// </summary>
        private readonly HashSet<string> logonTokens = new HashSet<string>();
        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private readonly HashSet<string> gatewaySessions = new HashSet<string>();

        /// <summary>
        /// The address of the store, to give a Citrix profile as its host.
        /// </summary>
        public string BaseUrl { get; private set; }

        public string StoreUrl
        {
            get { return BaseUrl + Store; }
        }

        public StoreFrontServer(StoreDescription store, int port)
        {
            this.store = store;
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                // One request at a time keeps the token sets consistent.
                lock (store)
                {
                    Answer(context.Request, context.Response);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (path == "/vpn/index.html")
            {
                if (store.Gateway)
                {
                    Send(response, "text/html", GatewayLoginPage());
                }
                else
                {
                    response.StatusCode = 404;
                }
                return;
            }
            if (path == "/cgi/login")
            {
                Dictionary<string, string> form = Form(body);
                if (ValidUser(Value(form, "login"), Value(form, "passwd")))
                {
                    string session = NewToken(gatewaySessions);
                    response.AppendHeader("Set-Cookie", "NSC_AAAC=" + session + "; Path=/");
                    Send(response, "text/html", "<html><body>Login Successful.</body></html>");
                }
                else
                {
                    Send(response, "text/html", GatewayLoginPage());
                }
                return;
            }
            if (store.Gateway && !(request.Cookies["NSC_AAAC"] != null && gatewaySessions.Contains(request.Cookies["NSC_AAAC"].Value)))
            {
                // Without a gateway session every request gets the gateway's login page.
                Send(response, "text/html", GatewayLoginPage());
                return;
            }
            if (path == TokenService)
            {
                string token = Authorization(request);
                if (token != null && logonTokens.Contains(token))
                {
                    Send(response, "text/xml", "<requesttokenresponse><token>" + NewToken(accessTokens) + "</token></requesttokenresponse>");
                }
                else if (store.Gateway)
                {
                    // The gateway has signed the user in already.
                    Send(response, "text/xml", "<requesttokenresponse><token>" + NewToken(logonTokens) + "</token></requesttokenresponse>");
                }
                else
                {
                    Send(response, "text/xml", "<requesttokenresponse><PostBack>" + LogonForm + "</PostBack></requesttokenresponse>");
                }
                return;
            }
            if (path == LogonForm)
            {
                Dictionary<string, string> form = Form(body);
                Send(response, "text/xml", ValidUser(Value(form, "username"), Value(form, "password"))
                    ? "<AuthenticationStatus><Result>success</Result><token>" + NewToken(logonTokens) + "</token></AuthenticationStatus>"
                    : "<AuthenticationStatus><Result>fail</Result></AuthenticationStatus>");
                return;
            }
            if (path == Store + "/discovery")
            {
                Send(response, "text/xml", "<discovery><AuthEnd-point>" + BaseUrl + TokenService + "</AuthEnd-point><End-point>" + StoreUrl + "/endpoints</End-point></discovery>");
                return;
            }
            if (path == Store + "/endpoints")
            {
                Send(response, "text/xml", "<endpoints><endpoint><url>" + StoreUrl + "/resources/v2</url></endpoint><endpoint><url>" + StoreUrl + "/sessions/v1/disconnect</url></endpoint></endpoints>");
                return;
            }
            if (!accessTokens.Contains(Authorization(request) ?? ""))
            {
                response.StatusCode = 401;
                response.AppendHeader("WWW-Authenticate", "CitrixAuth realm=\"Store\", serviceroot-hint=\"" + StoreUrl + "\", locations=\"" + BaseUrl + TokenService + "\"");
                return;
            }
            if (path == "/Citrix/Roaming/accounts")
            {
                string name = SecurityElement.Escape(store.Name);
                Send(response, "text/xml", "<accounts><account><Service><SRID>" + name.Replace(" ", "") + "</SRID><Name>" + name + "</Name><Address>" + StoreUrl + "/discovery</Address></Service></account></accounts>");
            }
            else if (path == Store + "/resources/v2")
            {
                Send(response, "text/xml", "<resources>" + string.Concat(store.Resources.Select((r, i) =>
                    "<resource><title>" + SecurityElement.Escape(r[0]) + "</title><resourcetype>" + SecurityElement.Escape(r[1]) + "</resourcetype><publisherresourceid>" + SecurityElement.Escape(PublisherId(i))
                    + "</publisherresourceid><image>" + StoreUrl + "/resources/v2/" + i + "/image</image><launchica>" + StoreUrl + "/resources/v2/" + i + "/launch/ica</launchica></resource>")) + "</resources>");
            }
            else if (path.StartsWith(Store + "/resources/v2/") && path.EndsWith("/image"))
            {
                Send(response, "image/png", Icon(store.Resources[ResourceIndex(path)][0]));
            }
            else if (path.StartsWith(Store + "/resources/v2/") && path.EndsWith("/launch/ica"))
            {
                Send(response, "text/xml", "<launchdata><ica>" + SecurityElement.Escape(Ica(ResourceIndex(path), body, request.Url.Host)) + "</ica></launchdata>");
            }
            else if (path == Store + "/sessions/v1/disconnect")
            {
                // This stub ignores the request and disconnects nothing, unlike StoreFront, which
                // disconnects the user's sessions.
                Send(response, "text/xml", "<sessionresults />");
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// The account is domain\user (or user alone); the domain is checked when the store has one.
        /// </summary>
        private bool ValidUser(string account, string password)
        {
            string[] parts = (account ?? "").Split('\\');
            string user = parts[parts.Length - 1];
            string domain = parts.Length > 1 ? parts[0] : "";
            return string.Equals(user, store.User, StringComparison.OrdinalIgnoreCase) && password == store.Password
                && (store.Domain == "" || string.Equals(domain, store.Domain, StringComparison.OrdinalIgnoreCase));
        }

        private string GatewayLoginPage()
        {
            return "<html><head><title>NetScaler Gateway</title></head><body><form method=\"post\" action=\"/cgi/login\">"
                + "<input name=\"login\"/><input name=\"passwd\" type=\"password\"/></form></body></html>";
        }

        private string PublisherId(int index)
        {
            return "Store." + store.Resources[index][0].Replace(" ", "");
        }

        private static int ResourceIndex(string path)
        {
            return int.Parse(path.Substring((Store + "/resources/v2/").Length).Split('/')[0]);
        }

        /// <summary>
        /// The launch file of a resource, for the client the launch parameters name; the session runs on the host the
        /// store was asked on.
        /// </summary>
        private string Ica(int index, string launchParams, string host)
        {
            string title = store.Resources[index][0];
            string client = "";
            int start = launchParams.IndexOf("<clientName>");
            if (start >= 0)
            {
                start += "<clientName>".Length;
                client = launchParams.Substring(start, launchParams.IndexOf("</clientName>", start) - start);
            }
            return "[Encoding]\r\nInputEncoding=UTF8\r\n\r\n[WFClient]\r\nVersion=2\r\nConnectionBar=0\r\n\r\n[ApplicationServers]\r\n" + title + "=\r\n\r\n["
                + PublisherId(index) + "]\r\nAddress=" + host + ":1494\r\nInitialProgram=#" + title + "\r\nTitle=" + title + "\r\nClientName=" + client
                + "\r\nDesktopViewer-ForceFullScreenStartup=" + (store.Resources[index][1] == "Desktop" ? "On" : "Off") + "\r\n";
        }

        /// <summary>
        /// A square icon in a colour of its own for each title.
        /// </summary>
        private static byte[] Icon(string title)
        {
            using (Bitmap bitmap = new Bitmap(32, 32))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream png = new MemoryStream())
            {
                // The icon is a generated colour square, not the published application's own icon
                // that StoreFront serves.
                int hash = title.GetHashCode();
                graphics.Clear(Color.FromArgb(255, hash & 0xFF, (hash >> 8) & 0xFF, (hash >> 16) & 0xFF));
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        private static string Authorization(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            return header != null && header.StartsWith("CitrixAuth ") ? header.Substring("CitrixAuth ".Length) : null;
        }

        private static Dictionary<string, string> Form(string body)
        {
            return body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => HttpUtility.UrlDecode(g.First().Length > 1 ? g.First()[1] : ""));
        }

        private static string Value(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : null;
        }

        private static string NewToken(HashSet<string> tokens)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return token;
        }

        private static void Send(HttpListenerResponse response, string contentType, string text)
        {
            Send(response, contentType, Encoding.UTF8.GetBytes(text));
        }

        private static void Send(HttpListenerResponse response, string contentType, byte[] data)
        {
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
