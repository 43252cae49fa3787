namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// An ICancelable that stands for "nothing to cancel": fields start with Instance so that
    /// Cancel can be called without a null check before any request was made.
    /// </summary>
    public sealed class EmptyCancelable : ICancelable
    {
        public static readonly EmptyCancelable Instance = new EmptyCancelable();

        private EmptyCancelable()
        {
        }

        /// <summary>
        /// There is no operation behind this object, so there is nothing to stop.
        /// </summary>
        public void Cancel()
        {
            // Intentionally nothing: see the class summary.
        }
    }
}
