/*
 * Serves HTTP on a free loopback port: an accept loop hands each request to Answer on the thread
 * pool. Answer records the request, may block on the shared release event, and then writes
 * whatever Respond returns. Hold and Release share heldPath and that event. A request is held only
 * if Hold ran before it arrived. The received lock guards both the request list and the in-flight
 * count.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Tests.Web
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 for the web tests: it records every request and answers with
    /// what Respond returns. After Hold(path), requests to that path wait until Release;
    /// MaxInFlight is the most of them it was answering at once. (Features left subscribed by
    /// earlier tests may send their own requests here: tests look at their own paths.)
    /// </summary>
    public sealed class ListenerServer : IDisposable
    {
        /// <summary>
        /// A snapshot of one request. Form is the body parsed as URL-encoded text, so a JSON or
        /// empty body yields an empty or meaningless collection.
        /// </summary>
        public sealed class Received
        {
            public string Method;
            public string Path;
            public NameValueCollection Query;
            public NameValueCollection Form;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Received> received = new List<Received>();
        /// <summary>
        /// Starts signalled, so no request waits until Hold resets it.
        /// </summary>
        private readonly ManualResetEventSlim released = new ManualResetEventSlim(true);
        private string heldPath;
        /// <summary>
        /// Counts held requests that are waiting right now; it is only changed under the received
        /// lock.
        /// </summary>
        private int inFlight;

        /// <summary>
        /// Invoked on pool threads, possibly by several requests at once, and only after a held
        /// request is released.
        /// </summary>
        public Func<Received, KeyValuePair<int, string>> Respond = r => new KeyValuePair<int, string>(200, "{}");

        public ListenerServer()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped so HttpListener
            // can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once Dispose closes the listener, which ends this
                    // loop.
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // Answering on a separate task keeps held requests from blocking the
                    // acceptance of later ones.
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public string BaseUrl { get; private set; }

        public int MaxInFlight { get; private set; }

        public List<Received> RequestsTo(string pathStart)
        {
            lock (received)
            {
                // Returns a new list under the lock, so callers can enumerate it while requests
                // keep arriving.
                return received.FindAll(r => r.Path.StartsWith(pathStart, StringComparison.Ordinal));
            }
        }

        public void Hold(string pathStart)
        {
            heldPath = pathStart;
            released.Reset();
        }

        public void Release() { released.Set(); }

        private void Answer(HttpListenerContext context)
        {
            Received request = new Received();
            request.Method = context.Request.HttpMethod;
            request.Path = context.Request.Url.AbsolutePath;
            request.Query = context.Request.QueryString;
            request.Form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            // Whether a request is held is decided when it arrives. A request that came in before
            // Hold is answered at once.
            bool held = heldPath != null && request.Path.StartsWith(heldPath, StringComparison.Ordinal);
            lock (received)
            {
                received.Add(request);
                if (held)
                {
                    // For example, two held requests waiting together raise inFlight to 2, and
                    // MaxInFlight becomes 2.
                    MaxInFlight = Math.Max(MaxInFlight, ++inFlight);
                }
            }

            if (held)
            {
                // The 20-second cap means a test that never calls Release still gets answers
                // instead of hanging.
                released.Wait(TimeSpan.FromSeconds(20));
                lock (received)
                {
                    inFlight--;
                }
            }
            KeyValuePair<int, string> answer = Respond(request);
            byte[] bytes = Encoding.UTF8.GetBytes(answer.Value);
            context.Response.StatusCode = answer.Key;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            // Signalling first wakes any handler still waiting before the listener closes.
            released.Set();
            listener.Close();
        }
    }
}
