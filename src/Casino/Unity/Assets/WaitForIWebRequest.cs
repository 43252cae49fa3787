using System.Collections;
using Wellezo.Zdk;

namespace Wellezo.Casino.Unity.Assets
{
    /// <summary>
    /// Lets a coroutine wait for a web request: SendAndWait schedules it on the WebRequestManager
    /// and ends once the answer is in the container (the request's own handler still runs).
    /// </summary>
    public static class WaitForIWebRequest
    {
        public class WebResponseContainer
        {
            public IWebResponse response;
        }

        public static IEnumerator SendAndWait(IWebRequest request, WebResponseContainer container)
        {
            bool answered = false;
            System.Action<IWebRequest, IWebResponse> handler = request.OnResponse;
            request.OnResponse = (sent, response) =>
            {
                container.response = response;
                answered = true;
                if (handler != null)
                {
                    handler(sent, response);
                }
            };

            MonoBehaviourSingleton<WebRequestManager>.Singleton.ScheduleRequest(request);
            while (!answered)
            {
                yield return null;
            }
        }
    }
}
