using System.Collections;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Provides common services for LoadingScreen behavior, such as the ability to show / hide the screen, as well as notifying 
    /// other scripts when the screen has been shown or hidden (such as PokerBootstrap).
    /// Actual implementation of how the screen is displayed is left to subclasses.
    /// </summary>
    public abstract class LoadingScreenDisplayController : Wellezo.Casino.Unity.Behavior
    {
        public delegate void ShownHandler(LoadingScreenDisplayController sender);
        public event ShownHandler Shown;

        public delegate void HiddenHandler(LoadingScreenDisplayController sender);
        public event HiddenHandler Hidden;

        public bool isHiding { get; private set; }

        private bool blocked;

        /// <summary>
        /// Shows the Loading Screen
        /// </summary>
        /// <returns>An IEnumerator</returns>
        public IEnumerator Show()
        {
            // Activated first, because a coroutine cannot be started on an inactive GameObject and
            // PerformShow runs on this object.
            this.gameObject.SetActive(true);
            yield return StartCoroutine(PerformShow());

            if (this.Shown != null)
            {
                this.Shown(this);
            }
        }

        /// <summary>
        /// Hides the Loading Screen
        /// </summary>
        /// <returns>An IEnumerator</returns>
        public IEnumerator Hide()
        {
            // Hide waits here until Unblock is called. Show does not check the block.
            yield return StartCoroutine(WaitWhileBlocked());

            // isHiding is true only while PerformHide runs. The object is deactivated before
            // Hidden is raised.
            this.isHiding = true;
            yield return StartCoroutine(PerformHide());
            this.gameObject.SetActive(false);
            this.isHiding = false;
            if (this.Hidden != null)
            {
                this.Hidden(this);
            }
        }

        /// <summary>
        /// Makes a later Hide call wait until Unblock. A hide already past the wait is not stopped.
        /// </summary>
        public void Block()
        {
            this.blocked = true;
        }

        public void Unblock()
        {
            this.blocked = false;
        }

        private IEnumerator WaitWhileBlocked()
        {
            while (this.blocked)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Performs the Show behavior for the display object defined by this class.
        /// </summary>
        /// <returns>An IEnumerator</returns>
        protected abstract IEnumerator PerformShow();

        /// <summary>
        /// Performs the Hide behavior for the display object defined by this class.
        /// </summary>
        /// <returns>An IEnumerator</returns>
        protected abstract IEnumerator PerformHide();
    }
}
