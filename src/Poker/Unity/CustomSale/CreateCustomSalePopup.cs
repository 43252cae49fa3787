using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Utility;

using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.Unity.CustomSale
{
    /// <summary>
    /// Creates the custom sale popup from the configured prefab and passes it the inspector-set
    /// creator, feature name and sale type.
    /// </summary>
    public class CreateCustomSalePopup : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// The custom sale popup prefab name
        /// </summary>
        [SerializeField, RequireField]
        string customSalePopupPrefab = "CustomizedSalePopup";

        /// <summary>
        /// The custom sale feature name, this should end with a sufix based on the lobby associated, see BaseCustomizedSaleFeature for more info
        /// </summary>
        [SerializeField]
        string customSaleFeatureName = "feature.UnifiedClient.CustomizedSale";

        /// <summary>
        /// The type of the sale we want to trigger.
        /// </summary>
        [SerializeField, RequireField]
        string type;

        /// <summary>
        /// The popup creator sets the subscription verifier to make sure a subscriber user does not see a sale for a non-subscriber, example: LobbyButton
        /// </summary>
        [SerializeField, RequireField]
        string popupCreator;

        /// <summary>
        /// Asks the popup factory to create the custom sale popup and initializes it with the configured sale type.
        /// </summary>
        public void Create()
        {
            PopupFactory.instance.CreatePopup(this.customSalePopupPrefab, (GameObject gameObject) =>
            {
                if (gameObject == null)
                {
                    // May not get created due to ineligibility, if trigger is not met in the popup script
                    Singleton<Log>.instance.Warning("CreateCustomSalePopup.Create: Custom sale popup failed to load.");
                    return;
                }

                CustomSalePopup popup = gameObject.GetComponent<CustomSalePopup>();
                if (popup == null)
                {
                    Singleton<Log>.instance.Error("CreateCustomSalePopup.Create: No custom sale popup script in loaded popup.");
                    return;
                }

                // Both values must be set before InitializeFromType. That call starts the feature
                // request using customSaleFeatureName, and the creator is read when the popup is
                // displayed and tracked.
                popup.SetPopupCreator(this.popupCreator);
                popup.customSaleFeatureName = this.customSaleFeatureName;

                // Fails for a null or empty sale type. The popup is then dismissed instead of
                // shown.
                if (!popup.InitializeFromType(this.type))
                {
                    Singleton<Log>.instance.Error("CreateCustomSalePopup.Create: Custom sale popup initialization failed. Not showing popup.");
                    popup.Dismiss();
                }
            }, false);
        }
    }
}
