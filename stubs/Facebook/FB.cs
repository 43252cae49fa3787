// Stand-in for the Facebook SDK for Unity (static FB API with FB.AppEvents). A plain sign-in
// service: Init succeeds; Login signs in the user named by the environment variables
// FB_TEST_USER_ID and FB_TEST_ACCESS_TOKEN (or by a test's call to SetTestUser) and otherwise
// answers as a user who cancelled. For the signed-in user, /me/invitable_friends lists the friends
// FB_TEST_INVITABLE_FRIENDS names ("id:First name,..."; none when unset) and AppRequest answers as
// the request sent to the recipients it names; otherwise API, AppRequest and Feed answer with an
// error result unless a test set the answer with SetTestAnswer. Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using Facebook;

public static class FB
{
    private const string NoAnswerError = "Facebook is not available";

    private static string testUserId = Environment.GetEnvironmentVariable("FB_TEST_USER_ID");
    private static string testAccessToken = Environment.GetEnvironmentVariable("FB_TEST_ACCESS_TOKEN");
    private static string testAnswer;

    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn { get; private set; }

    public static string AppId { get; private set; } = string.Empty;

    public static string UserId { get; private set; } = string.Empty;

    public static string AccessToken { get; private set; } = string.Empty;

    /// <summary>
    /// Sets the user whom Login signs in; a null or empty id makes Login answer cancelled.
    /// </summary>
    public static void SetTestUser(string userId, string accessToken)
    {
        testUserId = userId;
        testAccessToken = accessToken;
    }

    /// <summary>
    /// Sets the response text that API, AppRequest and Feed answer with; null makes them answer
    /// with an error result again.
    /// </summary>
    public static void SetTestAnswer(string text)
    {
        testAnswer = text;
    }

    public static void Init(InitDelegate onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml,
        bool frictionlessRequests, HideUnityDelegate onHideUnity, string authResponse)
    {
        // The app id is fixed by the first Init, as the SDK keeps it for the life of the app.
        if (!IsInitialized)
        {
            AppId = appId;
            IsInitialized = true;
        }

        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        FBResult result;
        if (string.IsNullOrEmpty(testUserId))
        {
            result = new FBResult("{\"is_logged_in\":false,\"cancelled\":true}");
        }
        else
        {
            IsLoggedIn = true;
            UserId = testUserId;
            AccessToken = testAccessToken ?? string.Empty;
            result = new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + UserId + "\",\"access_token\":\"" + AccessToken + "\"}");
        }

        if (callback != null)
        {
            callback(result);
        }
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = string.Empty;
        AccessToken = string.Empty;
    }

    public static void ActivateApp()
    {
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
    {
        if (query == "/me/invitable_friends" && IsLoggedIn && testAnswer == null && callback != null)
        {
            List<string> friends = new List<string>();
            foreach (string friend in (Environment.GetEnvironmentVariable("FB_TEST_INVITABLE_FRIENDS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] idAndName = friend.Split(new[] { ':' }, 2);
                friends.Add("{\"id\":\"" + idAndName[0].Trim() + "\",\"first_name\":\"" + (idAndName.Length > 1 ? idAndName[1].Trim() : string.Empty) + "\"}");
            }
            callback(new FBResult("{\"data\":[" + string.Join(",", friends) + "]}"));
            return;
        }
        Answer(callback);
    }

    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients,
        string data, string title, FacebookDelegate callback)
    {
        if (IsLoggedIn && testAnswer == null && to != null && to.Length > 0 && callback != null)
        {
            callback(new FBResult("{\"request\":\"1\",\"to\":[\"" + string.Join("\",\"", to) + "\"]}"));
            return;
        }
        Answer(callback);
    }

    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
        string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties,
        FacebookDelegate callback)
    {
        Answer(callback);
    }

    private static void Answer(FacebookDelegate callback)
    {
        if (callback == null)
        {
            return;
        }

        callback(testAnswer == null ? new FBResult(string.Empty, NoAnswerError) : new FBResult(testAnswer));
    }

    /// <summary>
    /// App event logging; the stand-in reports nothing.
    /// </summary>
    public static class AppEvents
    {
        public static void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
        }
    }
}
