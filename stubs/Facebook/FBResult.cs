// Stand-in for the Facebook SDK for Unity: the result handed to a FacebookDelegate (error text or
// null, and the response text).
public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}
