using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Put on a popup prefab to hold its display back until something else is ready. PopupFactory
    /// keeps the new instance inactive, calls DoCustomLoad and shows the popup only when popupLoaded
    /// is called with success; on failure it destroys the instance. The base load is ready at once.
    /// </summary>
    public class PopupCustomLoad : Behavior
    {
        public delegate void PopupLoaded(GameObject popupInstance, bool loadSuccess);

        public virtual void DoCustomLoad(GameObject popupInstance, PopupLoaded popupLoaded)
        {
            AssertTrue(popupLoaded != null, "popupLoaded was null", "popup", "customLoad");
            popupLoaded(popupInstance, popupInstance != null);
        }
    }
}
