using System.Collections;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Base for screens driven by ScreenManager. Load receives the manager's loaded and canceled
    /// callbacks, and the notify methods below raise the matching events.
    /// </summary>
    public abstract class IScreen : Behavior
    {
        #region Public events

        public event ScreenLoadCanceledHandler  ScreenLoadCanceled;
        public event OnScreenLoadedHandler      ScreenLoaded;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read by ScreenManager after the transition: when set, onScreenLoadFailed is raised and
        /// onScreenLoaded is not.
        /// </summary>
        public bool     loadFailed { get; set; }

        /// <summary>
        /// When true, ScreenManager does not hide the loading overlay after the transition, leaving
        /// that to the screen.
        /// </summary>
        public virtual bool doesControlLoadingScreen
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Public abstract methods

        abstract public IEnumerator Load(GameObject screenObject, OnScreenLoadedHandler screenLoaded);
        abstract public IEnumerator Load(GameObject screenObject, OnScreenLoadedHandler screenLoaded, ScreenLoadCanceledHandler screenLoadCanceled);
        abstract public void        DoTransitionOn();
        abstract public void        DoTransitionOff();
        abstract public void        OnDoneTransitioningOn();
        abstract public void        OnDoneTransitioningOff();

        #endregion

        #region Protected methods

        /// <summary>
        /// Invokes the hander for OnScreenLoaded on its subscribers. This method should be called at the point
        /// in the load where the screen is basically ready for presentation, although it doesn't have
        /// to be completely loaded such that the screen could be looked at yet.
        /// </summary>
        protected void NotifyScreenLoaded()
        {
            // An event with no subscribers is null, so invoking it unguarded would throw.
            if (ScreenLoaded != null)
            {
                ScreenLoaded();
            }
        }

        /// <summary>
        /// Invokes the method for ScreenLoadCanceled on its subscribers. This method should be called when
        /// the screen's Load() method encounters some error that stops the screen loading process.
        /// </summary>
        protected void NotifyScreenLoadCanceled()
        {
            if (ScreenLoadCanceled != null)
            {
                ScreenLoadCanceled();
            }
        }

        #endregion
    }
}
