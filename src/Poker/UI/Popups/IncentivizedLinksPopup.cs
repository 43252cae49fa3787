/*
 * Fills an incentivized-link message popup from its payload dictionary, showing either the reward
 * or an expired notice. UpdateFromDictionary switches the two root objects and the title and body
 * texts. It picks the gold or chips image and caption, and sets the milestone to 1 or 0. All of
 * this runs before the base class finishes initialization.
 */
namespace Wellezo.Poker.UI.Popups {
  using Wellezo.Casino;
  using Wellezo.Casino.Unity.UI.Popups;
  using Wellezo.Casino.Utility;
  using Wellezo.Poker.UI.Messaging;
  using UnityEngine;

  public class IncentivizedLinksPopup : ZTrackMessagingPopup {
    [RequireField, SerializeField]
    private GameObject rewardValidRoot;

    [SerializeField, RequireField]
    private GameObject rewardInvalidRoot;

    [SerializeField, RequireField]
    private GameObject goldImage;

    [RequireField, SerializeField]
    private GameObject chipsImage;

    [SerializeField, RequireField]
    private UILabel rewardAmountLabel;

    private const string PayloadKey = "payload";
    private const string IsValidKey = "isValid";
    private const string AmountKey = "amount";
    private const string TypeKey = "type";
    private const string ExpirationHoursKey = "expirationHours";
    private const string RewardTypeGold = "gold";
    private const string TitleLocKey = "incentivizedLink.title";
    private const string TitleExpiredLocKey = "incentivizedLink.title.expired";
    private const string BodyExpiredLocKey = "incentivizedLink.body.expired";
    private const string ChipRewardCaptionLocKey = "incentivizedLink.chipReward.caption";
    private const string GoldRewardCaptionLocKey = "incentivizedLink.goldReward.caption";

    protected override void OnInitializeFinished(CheckableDictionary dictionary)
    {
      CheckableDictionary payloadDict = dictionary.GetDictionaryCheckable<CheckableDictionary>(PayloadKey);
      // Runs before the base implementation, so the labels and milestone are already set when it
      // is called.
      UpdateFromDictionary(payloadDict);
      base.OnInitializeFinished(dictionary);
    }

    private void UpdateFromDictionary(CheckableDictionary dictionary)
    {
      // A missing isValid counts as false and shows the expired view.
      bool isValid = dictionary.GetBool(IsValidKey, false);
      rewardValidRoot.SetActive(isValid);
      rewardInvalidRoot.SetActive(!isValid);

      if (isValid)
      {
        titleLabel.text = ExtensionMethods.ZLocalize(TitleLocKey);
        long rewardAmount = dictionary.GetLong(AmountKey, 0);
        string rewardType = dictionary.GetString(TypeKey, string.Empty);
        // Only the exact string gold selects the gold image and caption; any other or missing type
        // shows chips, e.g. type chips with amount 5000 gives the chip caption with 5000 formatted
        // as dollar currency.
        bool isRewardGold = rewardType == RewardTypeGold;
        rewardAmountLabel.text = isRewardGold ? ExtensionMethods.ZLocalize(GoldRewardCaptionLocKey, rewardAmount) : ExtensionMethods.ZLocalize(ChipRewardCaptionLocKey, rewardAmount.FormatLongForDollarCurrency(true));
        goldImage.SetActive(isRewardGold);
        chipsImage.SetActive(!isRewardGold);
      }
      else
      {
        titleLabel.text = ExtensionMethods.ZLocalize(TitleExpiredLocKey);
        // A missing expirationHours defaults to 24 in the expired body text.
        int expirationHours = dictionary.GetInt(ExpirationHoursKey, 24);
        bodyLabel.text = ExtensionMethods.ZLocalize(BodyExpiredLocKey, expirationHours);
      }

      // The milestone records validity as 1 or 0 for tracking.
      milestone = isValid? "1" : "0";
    }
  }
}
