// Stand-in for the UniWebView plugin (UniWebViewMessage): a message a page sends through a
// uniwebview:// link; path is the part after the scheme.
public struct UniWebViewMessage
{
    public string path;
}
