using System;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// A full-screen ad for one ad slot. Precache asks the started AdsRunner for the slot's ad;
    /// Show plays a loaded ad once. Every answer comes on a later frame, as the ad SDK's callbacks
    /// do, and none comes after Dispose.
    /// </summary>
    public abstract class FullScreenAd : IDisposable
    {
        public event EventHandler AdLoaded;
        public event EventHandler AdFailedToLoad;
        public event EventHandler AdDisplayed;
        public event EventHandler AdClicked;
        public event EventHandler AdSkipped;
        public event EventHandler AdDismissed;
        public event EventHandler AdFailedToDisplay;

        private bool isLoading;
        private bool isLoaded;
        private bool isShown;
        private bool isDisposed;

        protected FullScreenAd(string slotName)
        {
            this.slotName = slotName;
        }

        public string slotName { get; private set; }

        /// <summary>
        /// True while a loaded ad waits to be shown.
        /// </summary>
        public bool Available
        {
            get { return isLoaded && !isShown && !isDisposed; }
        }

        /// <summary>
        /// The reward of the loaded ad, if it carries one.
        /// </summary>
        private Credit reward;

        public void Precache()
        {
            if (isDisposed || isLoading || isLoaded)
            {
                return;
            }

            isLoading = true;
            AdsRunner runner = AdsRunner.current;
            Credit adReward = null;
            bool hasAd = runner != null && runner.TryTakeAd(slotName, out adReward);

            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                isLoading = false;
                if (!hasAd)
                {
                    Singleton<Log>.instance.Channel(AdsRunner.Channel, "No ad available for slot={0}", slotName);
                    Raise(AdFailedToLoad);
                    return;
                }

                reward = adReward;
                isLoaded = true;
                Raise(AdLoaded);
            });
        }

        public void Show()
        {
            if (isDisposed)
            {
                return;
            }

            if (!Available)
            {
                CasinoUtility.InvokeOnNextFrame(this, () => Raise(AdFailedToDisplay));
                return;
            }

            isShown = true;
            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                Raise(AdDisplayed);
                // Watched to its end: an ad that carries a reward hands it out.
                if (reward != null)
                {
                    Credit.RaiseCreditAvailable(reward);
                }
                Raise(AdDismissed);
            });
        }

        public void Dispose()
        {
            isDisposed = true;
            CasinoUtility.CancelInvokeByRequester(this);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
