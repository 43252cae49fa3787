// Stand-in for the UniWebView plugin (UniWebViewEdgeInsets): the margins of the web view, in
// points.
public struct UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;
}
