/*
 * Builds an envelope popup showing the friend who sent it, their picture, the chips won and an
 * optional list of previous winners. InitializeFromData validates the payload and starts loading
 * the sender picture. It fills the labels and hands the winners list to
 * PokerEnvelopeLeaderboardDataSource, which copies each entry and asks its table to refresh.
 * AssetLoadCallback falls back once to a default avatar, and the close path plays a slide-out
 * animation before dismissing.
 */
namespace Wellezo.Poker.UI.Popups {
  using System.Collections;
  using System.Collections.Generic;
  using DarkTonic.MasterAudio;
  using Wellezo.Casino;
  using Wellezo.Casino.Unity;
  using Wellezo.Casino.Unity.Assets;
  using Wellezo.Casino.Unity.UI.DynamicTable;
  using Wellezo.Casino.Unity.UI.Popups;
  using Wellezo.Casino.Utility;
  using Wellezo.Poker.UI.Messaging;
  using UnityEngine;

  public class PokerEnvelopeLeaderboardDataSource : DynamicPropertyDataSource {
    /// <summary>
    /// Null until SetEnvelopeLeaderboardData runs, so RefreshItems returns null before then.
    /// </summary>
    private IList<CheckableDictionary> envelopeLeaderboardData;

    protected override IList<CheckableDictionary> RefreshItems() {
      return envelopeLeaderboardData;
    }

    public void SetEnvelopeLeaderboardData(CheckableList data) {
      // A fresh list on each call replaces earlier data instead of appending to it.
      envelopeLeaderboardData = new List<CheckableDictionary>();
      for (int i = 0; i < data.Count; i++) {
        envelopeLeaderboardData.Add(data.GetDictionaryCheckable<CheckableDictionary>(i));
      }
      NotifyShouldRefresh(true);
    }
  }

  public class PokerEnvelopesPopup : ZTrackMessagingPopup {
    private const string ChipsWonKey = "cw";
    private const string SenderProfilePicKey = "sp";
    private const string SenderNameKey = "sn";
    private const string PayloadKey = "payload";
    private const string PreviousWinnersKey = "pw";

    [SerializeField, RequireField]
    private PokerEnvelopeLeaderboardDataSource leaderboardDataSource;

    [SerializeField, RequireField]
    private GameObject leaderboardContainer;

    [SerializeField, RequireField]
    private UILabel chipsWonLabel;

    [RequireField, SerializeField]
    private UILabel friendNameLabel;

    [SerializeField, RequireField]
    private UITexture friendProfilePic;

    [SerializeField, RequireField]
    private string clipName = "UI_chip_purchase_Short";

    [SerializeField]
    private float fadeOutTime = 1f;

    [SerializeField, RequireField]
    private string closeAnimationClipName = "PopUpParentSlideOut";

    private bool triedToLoadFriendPic;

    protected override PopupDisplayedEventArgs OnDisplayed() {
      return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed() {
      return PopupDismissedEventArgs.EmptyInstance;
    }

    public void PlayAnimationOnDismissed() {
      StartCoroutine(PlayCloseAnimationAndDismiss());
    }

    public override bool InitializeFromData(CheckableDictionary dictionary) {
      CheckableDictionary postDictionary = dictionary.GetDictionaryCheckable<CheckableDictionary>(PayloadKey);

      string senderPicUrl = postDictionary.GetString(SenderProfilePicKey, string.Empty);
      string senderName = postDictionary.GetString(SenderNameKey, string.Empty);
      long chipsWon = postDictionary.GetLong(ChipsWonKey, 0);

      // An empty picture URL, an empty name, or zero chips won (including a missing value) rejects
      // the popup with false.
      if (string.IsNullOrEmpty(senderPicUrl) || string.IsNullOrEmpty(senderName) || chipsWon == 0) {
        Singleton<Log>.instance.Error("PokerEnvelopesPopup msg=\"Bad or missing essential payload data\" senderPicUrl={0} senderName={1} chipsWon={2}", senderPicUrl, senderName, chipsWon);
        return false;
      }
      // The picture arrives later through AssetLoadCallback; the labels are filled without waiting
      // for it.
      BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(gameObject, senderPicUrl, AssetLoadCallback, ProfilePictureCacheStrategy.Name);
      friendNameLabel.text = senderName;
      chipsWonLabel.text = chipsWon.FormatLongForDollarCurrency(true);
      CheckableList previousWinners = postDictionary.GetArrayCheckable<CheckableList>(PreviousWinnersKey);
      leaderboardDataSource.SetEnvelopeLeaderboardData(previousWinners);
      // Shown by default and hidden again when the winners list is empty.
      leaderboardContainer.SetActive(true);
      if (previousWinners.Count == 0) {
        leaderboardContainer.SetActive(false);
      }
      return true;
    }

    private void AssetLoadCallback(string path, object asset) {
      Texture2D picTexture = asset as Texture2D;
      if (asset != null) {
        friendProfilePic.mainTexture = picTexture;
      } else {
        // The retry uses this same callback, so the flag limits the fallback to one attempt; a
        // further failure only logs.
        if (!triedToLoadFriendPic) {
          string picUrl = CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.defaultAvatarPictureBig", null);
          BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(gameObject, picUrl, AssetLoadCallback, ProfilePictureCacheStrategy.Name);
          triedToLoadFriendPic = true;
        }
        Singleton<Log>.instance.Warning("DynamicPlayerProfilePicture failing to load asset, and default has already been attempted.");
      }

      // Enable profile image.
      friendProfilePic.enabled = true;
    }

    public void PlayChipAudio() {
      // The clip starts and is immediately faded to silence over fadeOutTime seconds; if no
      // variation is playing, nothing is faded.
      var playSoundResult = MasterAudio.PlaySound(clipName);

      if (playSoundResult.ActingVariation != null) {
        playSoundResult.ActingVariation.FadeToVolume(0f, fadeOutTime);
      }
    }

    private IEnumerator PlayCloseAnimationAndDismiss() {
      popupAnimation.Play(closeAnimationClipName);
      // Waits the clip's full length before Dismiss, so the slide-out finishes on screen first.
      yield return new WaitForSeconds(popupAnimation[closeAnimationClipName].length);
      Dismiss();
    }
  }
}
