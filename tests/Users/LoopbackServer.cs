/*
 * Runs a small HTTP server on a free loopback port for tests: a background loop accepts each
 * request, parses its path, query and form body into a Received record, stores it, then answers
 * with whatever the replaceable Respond delegate returns. Requests are handled one at a time in
 * arrival order, and Requests hands out a copy taken under the same lock the loop uses when
 * adding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Users
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that records each request (path, query, form body) and
    /// answers it with Respond's status and body.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        public sealed class Received
        {
            public string Path;
            public Dictionary<string, string> Query = new Dictionary<string, string>();
            public Dictionary<string, string> Form = new Dictionary<string, string>();
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Received> received = new List<Received>();

        /// <summary>
        /// Called on the listener's thread after the request is recorded; a null body is sent as
        /// empty. The default answers 200 with "{}".
        /// </summary>
        public Func<Received, KeyValuePair<int, string>> Respond = r => new KeyValuePair<int, string>(200, "{}");

        public LoopbackServer()
        {
            // Binding to port 0 lets the OS pick a free port, which is read back and then given to
            // the HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public string BaseUrl { get; private set; }

        public List<Received> Requests
        {
            // Returns a snapshot so callers can iterate while the loop keeps adding.
            get { lock (received) { return new List<Received>(received); } }
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Stopping the listener makes this wait throw, which ends the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Received request = new Received();
            request.Path = context.Request.Url.AbsolutePath;
            foreach (string key in context.Request.QueryString.AllKeys)
            {
                // AllKeys holds null for a query part with no '=', such as "?flag"; such parts are
                // dropped.
                if (key != null)
                {
                    request.Query[key] = context.Request.QueryString[key];
                }
            }
            if (context.Request.HasEntityBody)
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // A pair without '=' becomes a key with an empty value and a repeated key keeps
                // its last value: "a=1&b&a=2" gives a = "2", b = "".
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    request.Form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            lock (received)
            {
                received.Add(request);
            }

            // Recording first means Respond and any waiting test already see this request in
            // Requests.
            KeyValuePair<int, string> answer = Respond(request);
            byte[] bytes = Encoding.UTF8.GetBytes(answer.Value ?? string.Empty);
            context.Response.StatusCode = answer.Key;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
