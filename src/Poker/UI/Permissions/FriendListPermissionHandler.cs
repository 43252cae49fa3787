/*
 * Requests the friend list feature on press, and if the request fails because permission was
 * denied, shows a permissions popup carrying the feature's declined texts. buttonInUse blocks
 * further presses while a request or popup creation is pending. It is released on success, on a
 * failure for another reason, or once the popup callback runs.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.FriendManagement;

namespace Wellezo.Poker.UI.Permissions
{
	public class FriendListPermissionHandler : Behavior
	{
		[SerializeField]
		public string originationLocation = "source";
		private bool buttonInUse = false;

		private string permissionDeclinedTitleText = string.Empty;
		private string permissionDeclinedBodyText = string.Empty;
		private string permissionDeclinedButtonText = string.Empty;
		
		public void OnPress(bool isDown)
		{
			if (!buttonInUse && this.PressInsideSelf(isDown))
			{
				buttonInUse = true;
				CasinoApp.instance.features.Request<FriendListFeature>(OnFriendFeatureInitialized, OnFriendFeatureFailed);
			}
		}

		private void OnFriendFeatureInitialized(FriendListFeature friendListFeature)
		{
			buttonInUse = false;
		}

		private void OnFriendFeatureFailed(FriendListFeature friendListFeature)
		{
			// The declined texts are kept in fields because the popup arrives later through
			// PopupCreated.
			if(friendListFeature.permissionDenied)
			{
				permissionDeclinedTitleText = friendListFeature.permissionDeclinedTitleText;
				permissionDeclinedBodyText = friendListFeature.permissionDeclinedBodyText;
				permissionDeclinedButtonText = friendListFeature.permissionDeclinedButtonText;

				PopupFactory.instance.CreatePopup("OneTimeFacebookPermissionsPopup", PopupCreated, true);
			}
			else
			{
				buttonInUse = false;
			}
		}

		/// <summary>
		/// Overrides only the labels whose stored text is non-empty, so the popup keeps its own
		/// text otherwise. The button is released even when no popup or component comes back.
		/// </summary>
		public void PopupCreated(GameObject popup)
		{
			if (popup != null) 
			{
				OneTimeFacebookPermissionsPopup permissionsPopup = popup.GetComponent<OneTimeFacebookPermissionsPopup>();

				if(permissionsPopup != null)
				{
					permissionsPopup.originationLocation = originationLocation;
					if(!string.IsNullOrEmpty(permissionDeclinedTitleText))
					{
						permissionsPopup.titleLabel.text = permissionDeclinedTitleText;
					}
					if(!string.IsNullOrEmpty(permissionDeclinedBodyText))
					{
						permissionsPopup.bodyLabel.text = permissionDeclinedBodyText;
					}
					if(!string.IsNullOrEmpty(permissionDeclinedButtonText))
					{
						permissionsPopup.buttonLabel.text = permissionDeclinedButtonText;
					}
				}
			}
			
			buttonInUse = false;
		}
	}
}
