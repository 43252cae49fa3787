// Stand-in for the UniWebView plugin (UniWebView component): a web view that shows nothing and
// fetches nothing. It holds its url and insets and reports each load complete at once: a file://
// page loads when the file exists, any other address is taken as loaded. It sends no messages of
// its own, so OnReceivedMessage and OnWebViewShouldClose never fire, and it has no page history.
using System;
using System.IO;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);

    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    public event LoadCompleteDelegate OnLoadComplete;

    public event ReceivedMessageDelegate OnReceivedMessage;

    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    public string url;

    public UniWebViewEdgeInsets insets;

    public void Load()
    {
        Load(url);
    }

    public void Load(string aUrl)
    {
        url = aUrl;

        bool success = true;
        string error = null;
        if (string.IsNullOrEmpty(url))
        {
            success = false;
            error = "No url to load";
        }
        else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) && !File.Exists(new Uri(url).LocalPath))
        {
            success = false;
            error = "File not found: " + url;
        }

        if (OnLoadComplete != null)
        {
            OnLoadComplete(this, success, error);
        }
    }

    public void Show(bool fade = false)
    {
    }

    public void Hide()
    {
    }

    public void CleanCache()
    {
    }

    public void CleanCookie(string key = null)
    {
    }

    public bool CanGoBack()
    {
        return false;
    }

    /// <summary>
    /// There is no page to run script in.
    /// </summary>
    public void EvaluatingJavaScript(string javaScript)
    {
    }
}
