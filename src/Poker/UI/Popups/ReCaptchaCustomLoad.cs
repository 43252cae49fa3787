/*
 * Custom loaders for the reCAPTCHA popups that move the popup and all of its children onto a layer
 * chosen by the current screen before base loading continues. The web-view and contact-CS loaders
 * inherit this unchanged.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.Popups
{
	public class ReCaptchaPopupCustomLoad : PopupCustomLoad
	{
		private const string DefaultLayerName = "Default";
		private const string LoadingScreenLayerName = "Loading Screen";
		
		public ReCaptchaPopupCustomLoad()
		{
		
		}
		
		public override void DoCustomLoad(GameObject popupInstance, PopupLoaded popupLoaded)
		{
			SetPopupLayer(popupInstance);
			base.DoCustomLoad(popupInstance, popupLoaded);
		}
		
		private void SetPopupLayer(GameObject popup)
		{
			string currentScreen = ScreenManager.instance.GetCurrentScreen();
			// On the "Bootstrap" screen the popup goes to the "Loading Screen" layer, and on any
			// other screen to "Default".
			string layer = currentScreen == "Bootstrap" ? LoadingScreenLayerName : DefaultLayerName;
			
			CasinoUtility.SetLayerOfGameObjectAndChildren(popup, LayerMask.NameToLayer(layer));
		}
	}
	
	public class ReCaptchaWebViewCustomLoad : ReCaptchaPopupCustomLoad
	{
	
	}
	
	public class ReCaptchaContactCSCustomLoad : ReCaptchaPopupCustomLoad
	{
		
	}
}
