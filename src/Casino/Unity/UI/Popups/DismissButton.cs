/*
 * Dismisses the assigned popup when dismissButton is released: Start adds an onPress handler that
 * calls popupScript.Dismiss only when isDown is false.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class DismissButton : Behavior
	{
		///	<summary>
		///	The button object that dismisses the popup when released
		/// </summary>
		public GameObject dismissButton;

		///	<summary>
		///	The popup script for this dismiss button
		/// </summary>
		public Popup popupScript;

		public void Start()
		{
			UIEventListener.Get(dismissButton).onPress += delegate(GameObject go, bool isDown)
			{
				if (!isDown)
				{
					popupScript.Dismiss();
				}
			};
		}
	}
}
