/*
 * Fills and drives a pooled tooltip popup for loyalty content: SetTooltipData checks a
 * LoyaltyTooltip, writes its header and body into labels, shows at most one of two buttons based
 * on the tooltip's action string, and records a view event. The action string is kept in a field
 * so PerformButtonAction can later map it to a buy page category and route there, recording a
 * click. SetTooltipData must therefore run before PerformButtonAction for a button press to do
 * anything.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.Loyalty.VipHub;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.Unity.Loyalty
{
    public class LoyaltyTooltipController : Wellezo.Casino.Unity.UI.DynamicTable.TooltipController
    {
        /// <summary>
        /// Members are compared as strings, through ToString, against the action text in the
        /// tooltip data, so renaming a member changes which action strings are recognized.
        /// </summary>
        public enum SupportedActions
        {
            openChipBuyPage,
            openGoldBuyPage
        }

        public const string TooltipPrefabName = "LoyaltyButtonTooltip";

        /// <summary>
        /// Cell dictionary keys written by LoyaltyTierBenefitsDataSource: a bool telling whether a
        /// tooltip is enabled, and the tooltip object itself under ToolTipKey.
        /// </summary>
        public const string IsTooltipEnabledKey = "isTooltipEnabled";
        public const string ToolTipKey = "tooltip";
        /// <summary>
        /// Phylum passed to every tracking call here, and also sent as the destination requestor
        /// when the buy page is opened.
        /// </summary>
        public const string ToolTipZtrackPhylum = "loyalty_tooltip";

        [SerializeField]
        [RequireField]
        private UILabel header;

        [RequireField]
        [SerializeField]
        private UIButton buyButton;

        [RequireField]
        [SerializeField]
        private UILabel buyButtonText;

        [RequireField]
        [SerializeField]
        private UIButton genericButton;

        [RequireField]
        [SerializeField]
        private UILabel genericButtonText;

        /// <summary>
        /// Action string from the last SetTooltipData call that got past the text checks. It is
        /// null until then, and in that case PerformButtonAction only logs.
        /// </summary>
        private string tooltipButtonAction;

        public void SetTooltipData(LoyaltyTooltip tooltipData)
        {
            if (tooltipData == null)
            {
                Log.instance.Error("TooltipController got null tooltipData. Tooltip won't be shown.");
                gameObject.SetActive(false);
                return;
            }

            // The object is activated before the text checks and deactivated again if they fail,
            // so a rejected tooltip ends up hidden.
            gameObject.SetActive(true);
            UICamera.selectedObject = buttonDriver;
          
            string headerText = tooltipData.tooltipHeader;
            string bodyText = tooltipData.tooltipText;

            if (string.IsNullOrEmpty(headerText) || string.IsNullOrEmpty(bodyText))
            {
                Log.instance.Error("TooltipController has received empty headerText or empty contentText. Tooltip won't be shown");
                gameObject.SetActive(false);
                return;
            }

            header.text = headerText;
            contentLabel.text = bodyText;

            tooltipButtonAction = tooltipData.tooltipButtonAction;
            // The button is chosen by action. An empty action or missing button text shows no
            // button, either buy action shows the buy button, and any other action string shows
            // the generic button.
            if (string.IsNullOrEmpty(tooltipButtonAction))
            {
                DisableButtons();
            }
            else if (tooltipButtonAction == SupportedActions.openChipBuyPage.ToString()
                 || tooltipButtonAction == SupportedActions.openGoldBuyPage.ToString())
            {
                string buyButtonTextValue = tooltipData.tooltipButtonText;

                if (string.IsNullOrEmpty(buyButtonTextValue))
                {
                    DisableButtons();
                }
                else
                {
                    buyButtonText.text = buyButtonTextValue;
                    buyButton.gameObject.SetActive(true);
                    genericButton.gameObject.SetActive(false);
                }
            }
            else
            {
                string tooltipButtonTextValue = tooltipData.tooltipButtonText;

                if (string.IsNullOrEmpty(tooltipButtonTextValue))
                {
                    DisableButtons();
                }
                else
                {
                    genericButtonText.text = tooltipButtonTextValue;
                    buyButton.gameObject.SetActive(false);
                    genericButton.gameObject.SetActive(true);
                }
            }

            // Only reached when header and body were both present, so a view is tracked only for
            // tooltips that stay visible.
            LoyaltyHubPopup.TrackPopupAction(ToolTipZtrackPhylum, Wellezo.Casino.Tracking.ZTrack.ZTrackConst.Genus.view.ToString(), tooltipData.tooltipIdentifier);
        }

        private void DisableButtons()
        {
            buyButton.gameObject.SetActive(false);
            genericButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Any action other than the two buy actions is only logged here.
        /// </summary>
        public void PerformButtonAction()
        {
            if (tooltipButtonAction == SupportedActions.openChipBuyPage.ToString())
            {
                OpenBuyPage(BuyPagePopup.PurchaseCategories.Chips);
            }
            else if (tooltipButtonAction == SupportedActions.openGoldBuyPage.ToString())
            {
                OpenBuyPage(BuyPagePopup.PurchaseCategories.Gold);
            }
            else
            {
                Log.instance.Channel("LoyaltyFeature", "TooltipController recieved unsupported button action={0}", tooltipButtonAction);
            }
        }

        private void OpenBuyPage(BuyPagePopup.PurchaseCategories purchaseCategory)
        {
            LoyaltyHubPopup.TrackPopupAction(ToolTipZtrackPhylum, Wellezo.Casino.Tracking.ZTrack.ZTrackConst.Genus.click.ToString(), purchaseCategory.ToString());
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["purchaseCategory"] = purchaseCategory;
            properties["shouldOverlay"] = true;
            properties["destinationRequestor"] = ToolTipZtrackPhylum;
            PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(properties));
        }
    }
}
