/*
 * Sends real ajax and EP requests through the test base's listener and drives engine frames until
 * one of the callbacks fires. It checks the page and method each request posts to, the device
 * query parameters, and the tracking payloads in the form. It also checks how each answer is
 * unwrapped, and that a failing EP request is retried before its failure callback runs.
 */
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino.Config;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Requests;
using Xunit;

namespace Tests.Web
{
    public class ServerRequestTests : WebTestBase
    {
        [Fact]
        public void AjaxRequestPostsItsPayloadToTheActionPageAndUnwrapsTheAnswer()
        {
            // The answer is wrapped in an action envelope; the test expects responseData to be
            // exposed with levers.x equal to 7.
            server.Respond = r => new KeyValuePair<int, string>(200,
                "{\"action\":\"Config_Levers\",\"responseSuccess\":true,\"responseCode\":0,\"responseData\":{\"levers\":{\"x\":7}}}");

            AjaxResponse answer = null;
            bool failed = false;
            // Exactly one of the two callbacks is expected to fire, and RunFramesUntil stops on
            // either.
            new GetLeversRequest().Send(null, r => answer = r, r => failed = true);
            RunFramesUntil(() => answer != null || failed);

            Assert.False(failed);
            Assert.True(answer.success);
            Assert.Equal(7, answer.responseData.GetDictionaryCheckable<Wellezo.Casino.Utility.CheckableDictionary>("levers").GetInt("x", 0));

            // Single asserts that the action produced exactly one request to its own page.
            ListenerServer.Received sent = server.RequestsTo("/ajax/Config_Levers.php").Single();
            Assert.Equal("POST", sent.Method);
            Assert.Equal(((int)DeviceInfo.currentDevice.platformId).ToString(), sent.Query["platformid"]);
            Assert.Equal(DeviceInfo.currentDevice.uniqueDeviceId, sent.Query["ipid"]);
            Assert.Equal(DeviceInfo.currentDevice.resolutionSize, sent.Query["resolution"]);

            // The whole request travels as a JSON string in the zpAjaxRequest form field, with
            // tracking nested under requestData.
            Dictionary<string, object> payload = (Dictionary<string, object>)Json.Deserialize(sent.Form["zpAjaxRequest"]);
            Assert.Equal("Config_Levers", payload["action"]);
            Dictionary<string, object> requestData = (Dictionary<string, object>)payload["requestData"];
            Dictionary<string, object> tracking = (Dictionary<string, object>)requestData["trackRequest"];
            Assert.Equal("levers", tracking["step"]);
        }

        [Fact]
        public void EpRequestSendsTheCommandAndUnwrapsItsElement()
        {
            // The EP answer is keyed by the command name, and the response's payload is expected
            // to be that inner object.
            server.Respond = r => new KeyValuePair<int, string>(200,
                "{\"SFX\":{\"err\":1,\"sfxlist\":[{\"sfx\":\"127.0.0.1\",\"port\":9339}]}}");

            EPResponse answer = null;
            bool failed = false;
            new GetSfxServersEpRequest().Send(null, r => answer = r, r => failed = true);
            RunFramesUntil(() => answer != null || failed);

            Assert.False(failed);
            Assert.True(answer.wasSuccessful);
            Assert.Equal(1, answer.payload.GetArrayCheckable("sfxlist").Count);

            ListenerServer.Received sent = server.RequestsTo("/ep.php").Single();
            Assert.Equal("POST", sent.Method);
            Assert.Equal("SFX", sent.Query["cmd"]);
            // zsig is only required to be present, not checked for a particular value.
            Assert.False(string.IsNullOrEmpty(sent.Query["zsig"]));
            // Commas are stripped from the device model before it goes into the query.
            Assert.Equal(DeviceInfo.currentDevice.deviceModel.Replace(",", string.Empty), sent.Query["model"]);
            Dictionary<string, object> tracking = (Dictionary<string, object>)Json.Deserialize(sent.Form["trackEP_SFX"]);
            Assert.Equal("fetch_sfx", tracking["step"]);
        }

        [Fact]
        public void EpRequestRetriesAFailingAnswerThenFails()
        {
            // Every attempt, including retries, receives a 500 with a body that is not JSON.
            server.Respond = r => new KeyValuePair<int, string>(500, "oops");

            EPResponse failure = null;
            bool succeeded = false;
            new GetSfxServersEpRequest().Send(null, r => succeeded = true, r => failure = r);
            RunFramesUntil(() => failure != null || succeeded);

            Assert.False(succeeded);
            Assert.False(failure.wasSuccessful);
            // The failure reports error code 0 when no EP element could be read.
            Assert.Equal(0, failure.errorCode);
            // The first attempt and the three retries of the default backoff.
            List<ListenerServer.Received> sent = server.RequestsTo("/ep.php");
            Assert.Equal(4, sent.Count);
            Assert.All(sent, r => Assert.Equal("SFX", r.Query["cmd"]));
        }
    }
}
