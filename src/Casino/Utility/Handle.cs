namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// A cancel flag handed to a caller: callbacks check canceled and drop their work once the
    /// caller has canceled. Also used as a requester key for CasinoUtility and AssetManager.
    /// </summary>
    public class Handle : ICancelable
    {
        public bool canceled { get; private set; }

        public void Cancel()
        {
            canceled = true;
        }
    }
}
