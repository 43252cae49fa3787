/*
 * Caps the manager at two concurrent requests and holds every /slow/ path on the listener. Of five
 * scheduled requests, only two reach the server until Release. Then all five finish with 200, and
 * the server never answered more than two at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Zdk;
using Xunit;

namespace Tests.Web
{
    public class WebRequestManagerTests : WebTestBase
    {
        [Fact]
        public void NoMoreThanMaxConcurrentRequestsAreOnTheWayAtOnce()
        {
            WebRequestManager manager = WebRequestManager.Singleton;
            manager.MaxConcurrentRequests = 2;
            server.Hold("/slow/");

            List<int> statuses = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                IWebRequest request = WebService.CreateRequest("GET", server.BaseUrl + "/slow/" + i, 10f, (sent, response) => statuses.Add(response.Status));
                manager.ScheduleRequest(request);
            }

            // After the first two arrive, extra frames with short sleeps give the manager time to
            // send a third if it ignored the cap.
            RunFramesUntil(() => server.RequestsTo("/slow/").Count >= 2, 5f);
            for (int frame = 0; frame < 10; frame++)
            {
                EngineHost.RunFrame(1f / 30f);
                System.Threading.Thread.Sleep(10);
            }
            // The first two scheduled are on the way (in either order); the rest wait.
            Assert.Equal(new[] { "/slow/0", "/slow/1" }, server.RequestsTo("/slow/").Select(r => r.Path).OrderBy(p => p));
            // No callback has run, because the held requests have not been answered.
            Assert.Empty(statuses);

            server.Release();
            RunFramesUntil(() => statuses.Count == 5);

            Assert.All(statuses, status => Assert.Equal(200, status));
            Assert.Equal(5, server.RequestsTo("/slow/").Count);
            // MaxInFlight counts only held paths, so 2 confirms the cap held throughout.
            Assert.Equal(2, server.MaxInFlight);
        }
    }
}
