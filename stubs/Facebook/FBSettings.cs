// Stand-in for the Facebook SDK for Unity: the SDK's project settings. The app id comes from the
// environment variable FB_APP_ID (empty when unset); the Init
// flags are fixed: cookie, logging, status and frictionless requests on, xfbml off.
using System;

public static class FBSettings
{
    public static string AppId
    {
        get { return Environment.GetEnvironmentVariable("FB_APP_ID") ?? string.Empty; }
    }

    public static bool Cookie
    {
        get { return true; }
    }

    public static bool Logging
    {
        get { return true; }
    }

    public static bool Status
    {
        get { return true; }
    }

    public static bool Xfbml
    {
        get { return false; }
    }

    public static bool FrictionlessRequests
    {
        get { return true; }
    }
}
