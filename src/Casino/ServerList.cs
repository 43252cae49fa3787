using System;
using System.Collections.Generic;
using Wellezo.Casino.Config;

namespace Wellezo.Casino
{
    /// <summary>
    /// The backends the app may use, first the one it starts with. AppConfig holds the list as
    /// data; a ServerList made in code (with no servers of its own) reads AppConfig's.
    /// </summary>
    [Serializable]
    public class ServerList
    {
        public List<ServerConfig.Server> servers = new List<ServerConfig.Server>();

        public List<ServerConfig.Server> Servers
        {
            get
            {
                if (servers != null && servers.Count > 0)
                {
                    return servers;
                }

                AppConfig config = AppConfig.instance;
                if (config != null && config.serverList != null && config.serverList != this && config.serverList.servers != null)
                {
                    return config.serverList.servers;
                }

                Singleton<Log>.instance.Error("ServerList.Servers: AppConfig holds no servers");
                return new List<ServerConfig.Server>();
            }
        }
    }
}
