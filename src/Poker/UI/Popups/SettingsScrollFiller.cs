/*
 * Each time the settings list is enabled, it shows only the logout entry that matches the current
 * user's type. For other user types it destroys the secure-guest reset entry, and it then asks the
 * grid to lay out the remaining rows again.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Auth;

namespace Wellezo.Poker.UI.Popups
{
	public class SettingsScrollFiller : Behavior 
	{
		public GameObject facebookLogoutEntry;
		public GameObject securedGuestLogoutEntry;
		public GameObject guestLogoutEntry;
		public GameObject secureGuestResetEntry;
		public UIGrid     objectGrid;

		void OnEnable()
		{
			User user = CasinoApp.instance.user;
			facebookLogoutEntry.SetActive(user is FacebookUser);
			securedGuestLogoutEntry.SetActive(user is SecureGuestUser);
			guestLogoutEntry.SetActive(user is GuestUser);

			if (user is SecureGuestUser == false)
			{
				Destroy(secureGuestResetEntry);
			}
			objectGrid.repositionNow = true;
		}
	}
}
