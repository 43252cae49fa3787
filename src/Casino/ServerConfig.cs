using System;
using Wellezo.Casino.Config;
using Wellezo.Zdk;

namespace Wellezo.Casino
{
    /// <summary>
    /// The backend every AJAX, EP, API and tracking call goes to. It starts as the first server of
    /// AppConfig's server list and can be switched at run time (SET_ACTIVE_SERVER): later requests
    /// go to the new one, and activeServerChanged tells the listeners.
    /// </summary>
    public static class ServerConfig
    {
        public const string Channel = "ServerConfig";

        private static Server active;

        public static event Action activeServerChanged;

        public static Server activeServer
        {
            get
            {
                if (active == null)
                {
                    ServerList configured = new ServerList();
                    if (configured.Servers.Count == 0)
                    {
                        Singleton<Log>.instance.Error("ServerConfig.activeServer found no server in AppConfig's serverList");
                        return null;
                    }
                    Use(configured.Servers[0]);
                }
                return active;
            }
            set
            {
                if (value == null)
                {
                    Singleton<Log>.instance.Error("ServerConfig.activeServer cannot be set to null, keeping {0}", active);
                    return;
                }
                Use(value);

                Action handler = activeServerChanged;
                if (handler != null)
                {
                    handler();
                }
            }
        }

        private static void Use(Server server)
        {
            active = server;
            WellezoConstants.ApiUrl = server.apiUrl;
            Singleton<Log>.instance.Channel(Channel, "Active server is now {0}", server);
        }

        /// <summary>
        /// One backend: full URLs of its web root (EP), its AJAX folder, its image folder and its
        /// API service. Read from AppConfig's serverList.
        /// </summary>
        [Serializable]
        public class Server
        {
            public string name;
            public string baseUrl;
            public string ajaxPath;
            public string imagePath;
            public string apiUrl;

            public Server()
            {
            }

            public Server(string name, string baseUrl, string ajaxPath, string imagePath, string apiUrl)
            {
                this.name = name;
                this.baseUrl = baseUrl;
                this.ajaxPath = ajaxPath;
                this.imagePath = imagePath;
                this.apiUrl = apiUrl;
            }

            /// <summary>
            /// imagePath, then the folder that the lever names (left out when empty), then the file:
            /// "avatars" and "a.png" give imagePath + "/avatars/a.png".
            /// </summary>
            public string GetFullImagePath(string folderLeverKey, string fileName)
            {
                string folder = CasinoApp.instance.levers.Get<string>(folderLeverKey, string.Empty);
                string path = imagePath;
                if (!string.IsNullOrEmpty(folder))
                {
                    path += "/" + folder;
                }
                return path + "/" + fileName;
            }

            public override string ToString()
            {
                return string.Format("[Server name={0} baseUrl={1} ajaxPath={2} imagePath={3} apiUrl={4}]", name, baseUrl, ajaxPath, imagePath, apiUrl);
            }
        }

        /// <summary>
        /// A slice (a test deployment) of the backend at host/slice. It keeps the layout of the
        /// first configured server: each of that server's URLs under its baseUrl moves under the
        /// slice's, the others (an image host of its own) stay. An empty host means the first of
        /// AppConfig's slicesHosts.
        /// </summary>
        public class SliceServer : Server
        {
            public SliceServer(string slice, string host)
            {
                if (string.IsNullOrEmpty(host))
                {
                    AppConfig config = AppConfig.instance;
                    if (config != null && config.slicesHosts != null && config.slicesHosts.Count > 0)
                    {
                        host = config.slicesHosts[0];
                    }
                    else
                    {
                        Singleton<Log>.instance.Error("ServerConfig.SliceServer got no host and AppConfig has no slicesHosts, slice={0}", slice);
                    }
                }

                ServerList configured = new ServerList();
                Server layout = configured.Servers.Count > 0 ? configured.Servers[0] : null;

                string scheme = "http";
                Uri layoutBase;
                if (layout != null && Uri.TryCreate(layout.baseUrl, UriKind.Absolute, out layoutBase))
                {
                    scheme = layoutBase.Scheme;
                }

                this.name = slice + "@" + host;
                this.baseUrl = scheme + "://" + host + "/" + slice;
                if (layout == null)
                {
                    Singleton<Log>.instance.Error("ServerConfig.SliceServer has no configured server to take the layout from, slice={0} host={1}", slice, host);
                    this.ajaxPath = this.baseUrl;
                    this.imagePath = this.baseUrl;
                    this.apiUrl = this.baseUrl;
                    return;
                }
                this.ajaxPath = Relocate(layout.ajaxPath, layout.baseUrl);
                this.imagePath = Relocate(layout.imagePath, layout.baseUrl);
                this.apiUrl = Relocate(layout.apiUrl, layout.baseUrl);
            }

            private string Relocate(string url, string layoutBaseUrl)
            {
                if (url != null && !string.IsNullOrEmpty(layoutBaseUrl) && url.StartsWith(layoutBaseUrl, StringComparison.Ordinal))
                {
                    return baseUrl + url.Substring(layoutBaseUrl.Length);
                }
                return url;
            }
        }
    }
}
