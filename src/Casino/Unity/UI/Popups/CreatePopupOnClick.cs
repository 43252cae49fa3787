/*
 * Opens a popup by prefab name through the PopupFactory singleton when clicked, either as an
 * overlay or as a normal popup. The loaded popup is parented under an optional object, and the
 * show behavior limits how often clicks create popups.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class CreatePopupOnClick : Behavior
	{
		public enum ShowBehavior
		{
			OneShot,
			OneAtATime,
			NoLimit
		}

		public string popupPrefabName;

		public ShowBehavior showBehavior;

		private GameObject currentlyShowingPopup;

		[SerializeField]
		private bool allowMultipleLoading;

		[SerializeField]
		private bool overlay;

		[SerializeField]
		private GameObject parentObject;

		public void OnClick()
		{
			switch (showBehavior)
			{
			case ShowBehavior.OneShot:
				CreatePopup();
				// OneShot removes this component after requesting the popup, so later clicks
				// create nothing.
				Object.Destroy(this);
				break;
			case ShowBehavior.OneAtATime:
				// The loaded popup is stored only in the load callback. Once that popup is
				// destroyed, Unity's null comparison succeeds and another popup can be created.
				if (currentlyShowingPopup == null)
				{
					CreatePopup();
				}
				break;
			case ShowBehavior.NoLimit:
				CreatePopup();
				break;
			}
		}

		private void CreatePopup()
		{
			if (overlay)
			{
				Singleton<PopupFactory>.instance.OverlayPopup(popupPrefabName, OnPopupLoaded, allowMultipleLoading);
			}
			else
			{
				Singleton<PopupFactory>.instance.CreatePopup(popupPrefabName, OnPopupLoaded, allowMultipleLoading);
			}
		}

		private void OnPopupLoaded(GameObject loadedPopup)
		{
			currentlyShowingPopup = loadedPopup;
			if (parentObject != null)
			{
				currentlyShowingPopup.transform.parent = parentObject.transform;
			}
		}
	}
}
