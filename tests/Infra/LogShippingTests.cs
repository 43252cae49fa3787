using System;
using System.Web;
using UnityEngine;
using Wellezo.Casino;
using Xunit;

namespace Tests.Infra
{
    /// <summary>
    /// J79 from the start the player makes: the crash reporter that Bootstrap sets going ships the
    /// errors logged afterwards with its log reporter. The reporter keeps what it cannot hold in
    /// memory in an ObjectCache file written with BinaryFormatter, which runs only where the program
    /// enables it (EnableUnsafeBinaryFormatterSerialization in the project of the program).
    /// </summary>
    public class LogShippingTests : ProgramStartTestBase
    {
        /// <summary>
        /// Errors logged once the start has set the crash reporters going are shipped by the
        /// log reporter to Log_PublishLogs, also those beyond the few it keeps in
        /// memory (they wait in its ObjectCache file, which needs BinaryFormatter enabled).
        /// </summary>
        [Fact]
        public void LoggedErrorsAreShippedToPublishLogs()
        {
            for (int i = 1; i <= 12; i++)
            {
                Log.instance.Error("LogShippingTests logged error #{0}#", i);
            }

            Func<string> published = () => string.Join("\n", web.BodiesTo("/ajax/Log_PublishLogs.php").ConvertAll(HttpUtility.UrlDecode));
            // The reporter sends what waits on disk along with the next lines logged, as a running
            // game keeps logging: a line every 2 s of game time.
            int frames = 0;
            Assert.True(EngineHost.RunUntil(() =>
            {
                if (++frames % 60 == 0)
                {
                    Log.instance.Warning("LogShippingTests still running");
                }
                return published().Contains("logged error #12#");
            }, 30f), "the errors were not published");
            string all = published();
            for (int i = 1; i <= 12; i++)
            {
                Assert.Contains("logged error #" + i + "#", all);
            }
        }
    }
}
