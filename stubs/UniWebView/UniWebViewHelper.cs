// Stand-in for the UniWebView plugin (UniWebViewHelper): the screen in points and points to
// pixels; here one point is one pixel of the Screen stand-in.
using UnityEngine;

public static class UniWebViewHelper
{
    public static int screenWidth
    {
        get { return Screen.width; }
    }

    public static int screenHeight
    {
        get { return Screen.height; }
    }

    public static int screenScale
    {
        get { return 1; }
    }
}
