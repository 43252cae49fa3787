// Stand-in for the Facebook SDK for Unity: the callback types and the Graph API method of the
// Facebook namespace.
namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isGameShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
