/*
 * Holds back the popup system's load-complete callback for the buy page until the buy page raises
 * onBuyPageInitialized. DoCustomLoad only stores the instance and the callback. BuyPageInitialized
 * later passes them on with success true. DoCustomLoad must therefore run before the event fires,
 * or the callback assert fails.
 */
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Popups
{
	public class BuyPageCustomLoad : PopupCustomLoad
	{
		public BuyPagePopup buypagepopup;
		private PopupLoaded customLoadCompleteCallback;
		private UnityEngine.GameObject buypagePopupInstance;

		public BuyPageCustomLoad() : base() {}

		public void Awake()
		{
			Behavior.AssertTrue(null != buypagepopup, "this.buypagepopup was null",
			                    "BuyPage", "purchasing", "popup");
			
			buypagepopup.onBuyPageInitialized += BuyPageInitialized;
		}
		
		public void OnDestroy()
		{
			buypagepopup.onBuyPageInitialized -= BuyPageInitialized;
		}
		public override void DoCustomLoad(UnityEngine.GameObject popupInstance, PopupLoaded popupLoaded)
		{
			Behavior.AssertTrue(null != popupInstance, "popupInstance was null",
			                    "BuyPage", "purchasing", "popup");
			Behavior.AssertTrue(null != popupLoaded, "popupLoaded was null",
			                    "BuyPage", "purchasing", "popup");

			customLoadCompleteCallback = popupLoaded;
			buypagePopupInstance = popupInstance;
		}

		private void BuyPageInitialized()
		{
			Behavior.AssertTrue(null != customLoadCompleteCallback, "this.customLoadCompleteCallback was null",
			                    "BuyPage", "purchasing", "popup");
			// The popup reports itself loaded only at this point, not when DoCustomLoad returns.
			customLoadCompleteCallback(buypagePopupInstance, true);
		}
	}
}
