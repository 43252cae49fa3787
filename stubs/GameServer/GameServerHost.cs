// Stands in for the whole set of the game's servers in one process: starts the HTTP, SmartFox and
// Zoom listeners on 127.0.0.1 and tells the state the URLs and ports its answers point to.
using System;
using System.Globalization;

namespace GameServer
{
    public class GameServerHost : IDisposable
    {
        private readonly ServerOptions options;
        private Web.HttpServer http;
        private Sfx.SfxServer sfx;
        private Zoom.ZoomServer zoom;

        public GameServerHost(ServerOptions options)
        {
            this.options = options;
        }

        public int httpPort { get { return http == null ? 0 : http.port; } }
        public int sfxPort { get { return sfx == null ? 0 : sfx.port; } }
        public int zoomPort { get { return zoom == null ? 0 : zoom.port; } }
        public Sfx.SfxServer sfxServer { get { return sfx; } }
        public Zoom.ZoomServer zoomServer { get { return zoom; } }

        /// <summary>
        /// The serverList entry the client's AppConfig needs: every URL on this host's HTTP port.
        /// </summary>
        public string baseUrl { get { return "http://127.0.0.1:" + httpPort.ToString(CultureInfo.InvariantCulture); } }
        public string ajaxPath { get { return baseUrl + "/ajax"; } }
        public string imagePath { get { return baseUrl + "/images"; } }
        public string apiUrl { get { return baseUrl + "/api"; } }

        public void Start()
        {
            sfx = new Sfx.SfxServer();
            sfx.Start(options.sfxPort);
            zoom = new Zoom.ZoomServer();
            zoom.Start(options.zoomPort);
            http = new Web.HttpServer();
            http.Start(options.httpPort);

            GameState state = GameState.instance;
            lock (state.sync)
            {
                state.baseUrl = baseUrl;
                state.imageUrl = imagePath;
                state.sfxPort = sfxPort;
                state.zoomPort = zoomPort;
            }
        }

        public void Dispose()
        {
            if (http != null)
            {
                http.Dispose();
            }
            if (zoom != null)
            {
                zoom.Dispose();
            }
            if (sfx != null)
            {
                sfx.Dispose();
            }
        }
    }
}
