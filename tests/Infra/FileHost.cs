/*
 * Serves fixed text on a loopback port and can pass every other request on to another HTTP server,
 * keeping each request's path and body for later checks. The constructor picks the port, starts
 * the listener and launches an accept loop that hands each request to Answer on its own task, so
 * requests are answered concurrently. Answer and BodiesTo share the received list under its lock.
 * Dispose closes the listener, which ends the accept loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Infra
{
    /// <summary>
    /// A web host on 127.0.0.1 standing between the game and the game server stand-in: Files maps
    /// a path to the text it serves (a CDN); with ForwardTo set, other requests go on to that
    /// server and its answer comes back, else they get 404. It keeps the path and body of every
    /// request.
    /// </summary>
    public sealed class FileHost : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Path and body pairs in arrival order, guarded by locking the list itself because Answer
        /// runs on several pool threads at once.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> received = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Checked before ForwardTo on every request, so an entry hides the forwarded route for
        /// that exact path and can be added while the host runs.
        /// </summary>
        public readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();
        public string ForwardTo;

        public FileHost()
        {
            // Binding port 0 lets the OS choose a free port; the probe is stopped so HttpListener
            // can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + Port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once Dispose closes the listener, which ends the
                    // loop.
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public int Port { get; private set; }
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Bodies of the requests made to the path, oldest first.
        /// </summary>
        public List<string> BodiesTo(string path)
        {
            lock (received)
            {
                // Matching is exact on AbsolutePath, so a query string plays no part; the result
                // is a new list built under the lock.
                return received.FindAll(r => r.Key == path).ConvertAll(r => r.Value);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            // The body is read and recorded before any answer is chosen, so 404 and served-file
            // requests also show up in BodiesTo.
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (received)
            {
                received.Add(new KeyValuePair<string, string>(path, body));
            }

            int status = 404;
            byte[] bytes = Encoding.UTF8.GetBytes("not found");
            string text;
            if (Files.TryGetValue(path, out text))
            {
                status = 200;
                bytes = Encoding.UTF8.GetBytes(text);
            }
            else if (ForwardTo != null)
            {
                HttpRequestMessage forward = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), ForwardTo + context.Request.Url.PathAndQuery);
                if (context.Request.HasEntityBody)
                {
                    forward.Content = new StringContent(body, Encoding.UTF8);
                    forward.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(context.Request.ContentType ?? "application/x-www-form-urlencoded");
                }
                // Blocks this request's task until the other server answers; only its status code
                // and body are passed back, not its headers.
                HttpResponseMessage answer = client.Send(forward);
                status = (int)answer.StatusCode;
                bytes = answer.Content.ReadAsByteArrayAsync().Result;
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
