/*
 * Turns a wallet label into a tap area that behaves like a neighbouring get-chips button. Setup
 * waits one frame, then moves this object under the sibling named GetChipsButtonSimple and fits
 * the box collider to the label. After that, presses are forwarded to that button, which may open
 * the chip store. RefreshWallet writes the user's chip total into the bankroll label.
 */
using ECasinoCurrencyType = Wellezo.Casino.Payments.ECasinoCurrencyType;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using UnityEngine;
using System;

namespace Wellezo.Poker.UI.Screens
{
    [RequireComponent(typeof(BoxCollider))]
    public class AddWalletToGetChipsButton : Wellezo.Casino.Unity.Behavior
    {
        public UIWidget walletLabel;
        public UILabel bankrollLabel;
        private GameObject getChipsButton;

        private void Start()
        {
            // Deferred to the next frame so the parent hierarchy exists before it is searched;
            // OnDestroy cancels the pending call if the object goes away first.
            CasinoUtility.InvokeOnNextFrame(this, ExecuteInitialization);
        }

        private void OnDestroy()
        {
            CasinoUtility.CancelInvokeByRequester(this);
        }

        public void ExecuteInitialization()
        {
            AssertTrue(this.walletLabel != null, "No Label has been assigned to this component");

            //If I obtained the parent before start() (i.e LobbyScreenController) the parent object will not be initialized yet, so I wait until the frame ends to obtain it
            if (base.transform.parent == null)
            {
                // With no parent there is nothing to forward presses to, so only this component is
                // removed and the GameObject stays.
                UnityEngine.Object.Destroy(this);
                return;
            }
            // The search runs over the current parent's children, so it must happen before this
            // object is reparented below.
            Transform parentTransform = base.transform.parent.FindChild("GetChipsButtonSimple");
            if (parentTransform == null)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }
            var colliderZero = GetComponent<Collider>() as BoxCollider;

            transform.parent = parentTransform;
            getChipsButton = parentTransform.gameObject;
            colliderZero.size = new Vector3(this.walletLabel.width, this.walletLabel.height, 1.0f);
            // For a label 200 wide and 40 high the collider becomes 200 by 40 by 1, centred 100
            // units right of the label's local position.
            colliderZero.center = this.walletLabel.transform.localPosition + (Vector3.right * this.walletLabel.width / 2.0f);
        }

        public void OnPress(bool isDown)
        {
            if (this.getChipsButton == null)
            {
                Wellezo.Casino.Singleton<Log>.instance.Error("getChipsButton is null");
                return;
            }

            // Every press and release is relayed; the chip store popup is requested only when
            // PressInsideSelf accepts this event.
            this.getChipsButton.SendMessage("OnPress", isDown, SendMessageOptions.DontRequireReceiver);
            if (this.PressInsideSelf(isDown) && this.getChipsButton != null)
				{
				this.getChipsButton.SendMessage("GenerateChipStorePopup", SendMessageOptions.DontRequireReceiver);
			}

        }

        public void RefreshWallet()
        {
			var user = CasinoApp.instance.user;
			AssertTrue(user != null, "CasinoApp.instance.user was null", "purchasing");

			var userData = user.userData as Wellezo.Poker.Auth.PokerUserData;
			AssertTrue(userData != null, "PokerUserData was null", "purchasing");

            long newWalletValue = userData.totalChips;
			bankrollLabel.text = StringFormatUtility.FormatLongForDollarCurrency(newWalletValue, true);
        }
    }
}
