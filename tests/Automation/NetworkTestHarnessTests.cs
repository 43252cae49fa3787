using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Xunit;
using UserInfoResponse = Wellezo.Casino.Platform.SmartFox.Packets.Response.UserInfo;

namespace Tests.Automation
{
    /// <summary>
    /// J86 from the start: the Bootstrap view's NetworkTestHarness draws its buttons each frame; a
    /// host presses them by their text.
    /// </summary>
    [Collection(AutomationCollection.Name)]
    public sealed class NetworkTestHarnessButtonTests : Tests.Infra.ProgramStartTestBase
    {
        [Fact]
        public void HarnessButtonsSetTheDropRateSuspendAndResumeAndReloadTheBootstrap()
        {
            // A driver connected keeps the automation server from closing its window on a slow login.
            using TcpClient driver = new TcpClient("127.0.0.1", 9001);
            TapGuestLogin();
            int paused = 0, resumed = 0;
            Bootstrap.instance.AppPaused += () => paused++;
            Bootstrap.instance.AppResumed += () => resumed++;
            try
            {
                EngineHost.PressGuiButton("Set Packet Drop Rate to 10%");
                EngineHost.RunFrame(1f / 30f);
                Assert.Equal(0.1f, TestSmartfoxConnection.FailureRate);

                EngineHost.PressGuiButton("Suspend Application");
                EngineHost.RunFrame(1f / 30f);
                Assert.Equal((1, 0), (paused, resumed));
                EngineHost.PressGuiButton("Resume Application");
                EngineHost.RunFrame(1f / 30f);
                Assert.Equal(1, paused);
                Assert.Equal(1, resumed);

                // The reloaded Bootstrap's automation server leaves the port to the one serving.
                HierarchyManager serving = HierarchyManager.Instance;
                EngineHost.PressGuiButton("Load Bootstrap");
                Assert.True(EngineHost.RunUntil(() => Find("LobbyScreen") == null, 10f), "the Bootstrap scene was not loaded");
                Assert.Same(serving, HierarchyManager.Instance);
            }
            finally
            {
                TestSmartfoxConnection.FailureRate = 0f;
            }
        }
    }

    [Collection(AutomationCollection.Name)]
    public sealed class NetworkTestHarnessTests
    {
        /// <summary>
        /// The harness's "Set Packet Drop Rate" button sets TestSmartfoxConnection.FailureRate (its
        /// buttons are drawn, so the test sets the rate as the button does): at 100% the session,
        /// connected to a game server on 127.0.0.1, drops what it receives; back at 0% it hands it
        /// on.
        /// </summary>
        [Fact]
        public void PacketDropRateMakesTheSessionDropWhatItReceives()
        {
            EngineHost.Reset();
            SmartFoxPacketCollection.Release();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var session = new SmartfoxSession();
            TcpClient server = null;
            try
            {
                UserInfoResponse received = null;
                session.AddResponseHandler(UserInfoResponse.Command, (commandName, packet) => received = packet as UserInfoResponse);
                Task<TcpClient> accept = listener.AcceptTcpClientAsync();
                session.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(EngineHost.RunUntil(() => session.isConnected && accept.IsCompleted));
                server = accept.Result;
                Action<int> sendUserInfo = level =>
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("%xt%userInfo%1%{\"level\":" + level + ",\"xp\":3400,\"xpLevelEnd\":5000,\"casino_gold\":20,\"rake\":true}%\0");
                    server.GetStream().Write(bytes, 0, bytes.Length);
                };

                TestSmartfoxConnection.FailureRate = 1f;
                sendUserInfo(3);
                // Short frames, so that the wait stays short in game time too.
                Assert.False(EngineHost.RunUntil(() => received != null, 0.5f, 0.001f));

                TestSmartfoxConnection.FailureRate = 0f;
                sendUserInfo(12);
                Assert.True(EngineHost.RunUntil(() => received != null));
                Assert.Equal(12, received.level);
            }
            finally
            {
                TestSmartfoxConnection.FailureRate = 0f;
                session.Dispose();
                if (server != null)
                {
                    server.Close();
                }
                listener.Stop();
                EngineHost.Reset();
            }
        }
    }
}
