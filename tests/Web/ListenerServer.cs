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
    /// what Respond returns. After Hold, answers wait until Release; MaxInFlight is the most
    /// requests it was answering at once.
    /// </summary>
    public sealed class ListenerServer : IDisposable
    {
        public sealed class Received
        {
            public string Method;
            public string Path;
            public NameValueCollection Query;
            public NameValueCollection Form;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Received> received = new List<Received>();
        private readonly ManualResetEventSlim released = new ManualResetEventSlim(true);
        private int inFlight;

        public Func<Received, KeyValuePair<int, string>> Respond = r => new KeyValuePair<int, string>(200, "{}");

        public ListenerServer()
        {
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
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public string BaseUrl { get; private set; }

        public int MaxInFlight { get; private set; }

        public List<Received> Requests
        {
            get { lock (received) { return new List<Received>(received); } }
        }

        public void Hold() { released.Reset(); }

        public void Release() { released.Set(); }

        private void Answer(HttpListenerContext context)
        {
            Received request = new Received();
            request.Method = context.Request.HttpMethod;
            request.Path = context.Request.Url.AbsolutePath;
            request.Query = context.Request.QueryString;
            request.Form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            lock (received)
            {
                received.Add(request);
                MaxInFlight = Math.Max(MaxInFlight, ++inFlight);
            }

            released.Wait(TimeSpan.FromSeconds(20));
            KeyValuePair<int, string> answer = Respond(request);
            lock (received)
            {
                inFlight--;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.Value);
            context.Response.StatusCode = answer.Key;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            released.Set();
            listener.Close();
        }
    }
}
