namespace Zap
{
    /// <summary>
    /// Why the ad server chose no ad for a slot.
    /// </summary>
    public class AdError
    {
        public AdError(long code, string message)
        {
            Code = code;
            Message = message;
        }

        public long Code { get; private set; }

        public string Message { get; private set; }
    }
}
