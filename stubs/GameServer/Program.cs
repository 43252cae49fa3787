// Stand-in for the game's servers: the web API (AJAX, EP, tracking, API), the SmartFox game
// server and the Zoom presence server, all on 127.0.0.1 at the ports given on the command line.
// It answers each request of the client in the formats the client's response classes read, from
// the request and the small state it keeps (users, chips, rooms, seats). It is not a poker server.
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// dotnet run --project stubs/GameServer -- --http 8080 --sfx 9339 --zoom 9340
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServerOptions options;
            string error;
            if (!ServerOptions.TryParse(args, out options, out error))
            {
                Console.Error.WriteLine(error);
                Console.Error.WriteLine("usage: GameServer [--http PORT] [--sfx PORT] [--zoom PORT]");
                return 2;
            }

            using (GameServerHost host = new GameServerHost(options))
            {
                host.Start();
                ServerLog.Line("main", "listening on 127.0.0.1: http={0} sfx={1} zoom={2}; serverList baseUrl={3}",
                    host.httpPort, host.sfxPort, host.zoomPort, host.baseUrl);

                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                stop.WaitOne();
                ServerLog.Line("main", "stopping");
            }
            return 0;
        }
    }

    /// <summary>
    /// The ports of the three listeners. Port 0 takes a free port (for tests).
    /// </summary>
    public class ServerOptions
    {
        public int httpPort = 8080;
        public int sfxPort = 9339;
        public int zoomPort = 9340;

        public static bool TryParse(string[] args, out ServerOptions options, out string error)
        {
            options = new ServerOptions();
            error = null;
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                if (i + 1 >= args.Length)
                {
                    error = "missing value after " + name;
                    return false;
                }
                int port;
                if (!int.TryParse(args[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port < 0 || port > 65535)
                {
                    error = "not a port: " + args[i + 1];
                    return false;
                }
                switch (name)
                {
                    case "--http":
                        options.httpPort = port;
                        break;
                    case "--sfx":
                        options.sfxPort = port;
                        break;
                    case "--zoom":
                        options.zoomPort = port;
                        break;
                    default:
                        error = "unknown option " + name;
                        return false;
                }
                i++;
            }
            return true;
        }
    }

    /// <summary>
    /// One line per request and answer on the console.
    /// </summary>
    public static class ServerLog
    {
        private static readonly object consoleLock = new object();

        public static bool enabled = true;

        public static void Line(string channel, string format, params object[] args)
        {
            if (!enabled)
            {
                return;
            }
            string text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            if (text.Length > 400)
            {
                text = text.Substring(0, 400) + "...";
            }
            lock (consoleLock)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, channel, text.Replace("\0", string.Empty).Replace('\n', ' ').Replace('\r', ' '));
            }
        }
    }
}
