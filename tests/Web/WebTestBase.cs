using System;
using UnityEngine;
using Wellezo.Casino;
using Xunit;

namespace Tests.Web
{
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// Each web test gets a fresh engine scene, a listener on 127.0.0.1 and the active server
    /// pointed at it (the one before is put back afterwards).
    /// </summary>
    [Collection("Engine")]
    public abstract class WebTestBase : IDisposable
    {
        protected readonly ListenerServer server = new ListenerServer();
        private readonly ServerConfig.Server previousServer = ServerConfig.activeServer;

        protected WebTestBase()
        {
            EngineHost.Reset();
            string root = server.BaseUrl;
            ServerConfig.activeServer = new ServerConfig.Server("listener", root, root + "/ajax", root + "/img", root + "/api");
        }

        protected static void RunFramesUntil(Func<bool> done, float seconds = 15f)
        {
            Assert.True(EngineHost.RunUntil(done, seconds), "condition not met within " + seconds + "s");
        }

        public void Dispose()
        {
            ServerConfig.activeServer = previousServer;
            EngineHost.Reset();
            server.Dispose();
        }
    }
}
