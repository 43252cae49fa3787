// Stands in for the game's web servers: one HTTP listener on 127.0.0.1 serving the AJAX actions
// (<ajaxPath>/<Action>.php), the EP commands (<baseUrl>/ep.php?cmd=...), the tracking endpoint
// (<baseUrl>/ztrack.php), the API service (<apiUrl>, answering GETs with a REQUEST-ID header) and
// the image folder (<imagePath>, with the pictures of AjaxService.Images and a blank picture for
// every avatar).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServer.Web
{
    /// <summary>
    /// What a handler needs of an HTTP request: its query and form fields, and the player it comes
    /// from when the request names one.
    /// </summary>
    public class WebRequest
    {
        public string method;
        public string path;
        public NameValueCollection query;
        public NameValueCollection form;

        /// <summary>
        /// A form field, else a query field, else the fallback.
        /// </summary>
        public string Get(string key, string fallback = null)
        {
            string value = form != null ? form[key] : null;
            if (value == null && query != null)
            {
                value = query[key];
            }
            return value ?? fallback;
        }

        /// <summary>
        /// The player the request comes from: by the signed request the login answer handed out,
        /// else by the Facebook access token, else by the zid field.
        /// </summary>
        public Player FindPlayer()
        {
            string signedRequest = Get("signed_request");
            if (!string.IsNullOrEmpty(signedRequest))
            {
                Player bySignedRequest = GameState.instance.FindPlayerBy(p => p.signedRequest == signedRequest);
                if (bySignedRequest != null)
                {
                    return bySignedRequest;
                }
            }
            string accessToken = Get("access_token");
            if (!string.IsNullOrEmpty(accessToken))
            {
                Player byToken = GameState.instance.FindPlayerBy(p => p.accessToken == accessToken);
                if (byToken != null)
                {
                    return byToken;
                }
            }
            return GameState.instance.FindPlayer(Get("zid"));
        }
    }

    public class HttpServer : IDisposable
    {
        public const string AjaxFolder = "/ajax/";
        public const string EpPath = "/ep.php";
        public const string ZTrackPath = "/ztrack.php";
        public const string ApiPath = "/api";
        public const string ImageFolder = "/images/";
        public const string AvatarFolder = ImageFolder + "avatars/";

        private readonly HttpListener listener = new HttpListener();
        private readonly AjaxService ajax = new AjaxService();
        private readonly EpService ep = new EpService();
        private readonly TrackingService tracking = new TrackingService();
        private Thread thread;

        public int port { get; private set; }

        public void Start(int requestedPort)
        {
            port = requestedPort == 0 ? FreePort() : requestedPort;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "GameServer.Http";
            thread.Start();
        }

        private static int FreePort()
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        private void Run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                WebRequest request = Read(context.Request);
                string path = request.path;
                if (path.StartsWith(AjaxFolder, StringComparison.Ordinal) && path.EndsWith(".php", StringComparison.Ordinal))
                {
                    string action = path.Substring(AjaxFolder.Length, path.Length - AjaxFolder.Length - ".php".Length);
                    WriteJson(response, ajax.Answer(action, request));
                }
                else if (path == EpPath)
                {
                    WriteJson(response, ep.Answer(request));
                }
                else if (path == ZTrackPath)
                {
                    WriteJson(response, tracking.AnswerZTrack(request));
                }
                else if (path == ApiPath || path == ApiPath + "/")
                {
                    response.AddHeader("REQUEST-ID", GameState.RandomToken(8));
                    WriteJson(response, request.method == "GET" ? new JsonObject { ["status"] = "ok" } : tracking.AnswerApi(request));
                }
                else if (path.StartsWith(ImageFolder, StringComparison.Ordinal) && AjaxService.Images.ContainsKey(path.Substring(ImageFolder.Length)))
                {
                    WriteBytes(response, "image/png", AjaxService.Images[path.Substring(ImageFolder.Length)]);
                }
                else if (path.StartsWith(AvatarFolder, StringComparison.Ordinal) && path.EndsWith(".png", StringComparison.Ordinal))
                {
                    // Every avatar's picture (avatar_N.png, avatar_N_big.png, ...) is blank.
                    WriteBytes(response, "image/png", AjaxService.BlankPicture);
                }
                else
                {
                    if (!path.StartsWith(ImageFolder, StringComparison.Ordinal))
                    {
                        ServerLog.Line("http", "{0} {1} -> 404 (no such endpoint)", request.method, path);
                    }
                    response.StatusCode = 404;
                    WriteText(response, "not found");
                }
            }
            catch (Exception e)
            {
                ServerLog.Line("http", "error serving {0}: {1}", context.Request.Url, e);
                try
                {
                    response.StatusCode = 500;
                    WriteText(response, "error");
                }
                catch (Exception)
                {
                }
            }
        }

        private static WebRequest Read(HttpListenerRequest httpRequest)
        {
            WebRequest request = new WebRequest();
            request.method = httpRequest.HttpMethod;
            request.path = httpRequest.Url.AbsolutePath;
            request.query = HttpUtility.ParseQueryString(httpRequest.Url.Query);
            request.form = new NameValueCollection();
            if (httpRequest.HasEntityBody)
            {
                string body;
                using (StreamReader reader = new StreamReader(httpRequest.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                request.form = HttpUtility.ParseQueryString(body);
            }
            return request;
        }

        private static void WriteJson(HttpListenerResponse response, JsonNode json)
        {
            response.ContentType = "application/json";
            WriteText(response, json == null ? "null" : json.ToJsonString());
        }

        private static void WriteBytes(HttpListenerResponse response, string contentType, byte[] bytes)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        private static void WriteText(HttpListenerResponse response, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
