/*
 * A button that opens the chip buy page through the poker router. Start registers the BuyPage
 * destination unless it is already valid, and only the instance that registered it removes it in
 * OnDestroy. A press notifies the parent popup, requests the destination with "buy_button" as
 * requestor, and dismisses the parent.
 */
using UnityEngine;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.UI.Payments
{
	public class ShowBuyPageButton : Behavior
	{
		public const string GetChipsDestination = "BuyPage";

		public NewBuyerPopup parentPopup;

		[SerializeField]
		private string buyPagePopupName = "BuyPagePopup";

		private bool isRouterDestination = false;

		public void Start()
		{
			AssertTrue(parentPopup != null, "There is no popup for ShowBuyPageButton");

			if (Singleton<PokerRouter>.instance.IsDestinationValid(GetChipsDestination))
			{
				return;
			}

			Singleton<PokerRouter>.instance.AddDestination(GetChipsDestination, ShowBuyPagePopup);
			isRouterDestination = true;
		}

		public void OnDestroy()
		{
			if (isRouterDestination)
			{
				Singleton<PokerRouter>.instance.RemoveDestination(GetChipsDestination);
			}
		}

		/// <summary>
		/// Router handler: sets the static category to chips before the popup is created and shows
		/// a loading overlay meanwhile.
		/// </summary>
		private void ShowBuyPagePopup(string destination, object data)
		{
			BuyPagePopup.desiredPurchaseCategory = BuyPagePopup.PurchaseCategories.Chips;
			PopupFactory.instance.CreateAndShowLoadingOverlay();
			CreateBuyPopupFromPrefabName(buyPagePopupName);
		}

		private void CreateBuyPopupFromPrefabName(string prefabName)
		{
			PopupFactory.instance.CreatePopup(prefabName);
		}

		public void OnPress(bool isDown)
		{
			if (this.PressInsideSelf(isDown))
			{
				parentPopup.OnBuyPageButtonClick();
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("destinationRequestor", "buy_button");
				Singleton<PokerRouter>.instance.RequestDestination(GetChipsDestination, new CheckableDictionary(data));
				parentPopup.Dismiss();
			}
		}

	}
}
