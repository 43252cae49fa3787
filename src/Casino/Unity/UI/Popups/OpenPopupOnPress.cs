/*
 * Opens the named popup through PopupFactory when a press lands inside this object, logs an error
 * and does nothing if the name is empty, and optionally removes itself after one use.
 */
using UnityEngine;
using Wellezo.Core.Util;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class OpenPopupOnPress : Behavior
	{
		public string popupName;
		public bool isOneShot;

		void OnPress(bool isDown)
		{
			if (this.PressInsideSelf(isDown))
			{
				if (string.IsNullOrEmpty(this.popupName))
				{
					Log.instance.Error("Trying to open a popup with OpenPopupOnPress, but the popupname is null or empty. gameObject={0}", this.gameObject.name);
					return;
				}

				PopupFactory.instance.CreatePopup(this.popupName, null);

				if (this.isOneShot)
				{
					// Destroys only this component, not its GameObject, so later presses open no
					// more popups.
					Destroy(this);
				}
			}
		}
	}
}
