/*
 * Reports buy-page activity from a BuyPagePopup to ZTrackPhpWrapper as "purchases" counters under
 * the "store" kingdom. Start subscribes to the popup's displayed, dismissed and the two
 * button-click events, and OnDestroy removes the same four handlers. Each handler builds a source
 * string with GetSourceAsZTrackString. View events also pick a class from the popup's current
 * category and a family from its displaySuccess. The popup reference must be assigned before
 * Awake, because Start dereferences it without a check.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.UI.Payments;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Screens;

public class BuyPageTracker : Behavior
{
    #region Defines
    private const string counter         = "purchases";
    private const string kingdom         = "store";
    private const string sourceLobby     = "lobby";
    private const string sourceSuffixBustOutFlow = "_ooc";
    private const string classChips      = "chips";
    private const string classGold       = "gold";
    private const string classChipButton = "chip_button";
	private const string classGoldButton = "gold_button";
    private const string familyComplete = "complete";
    private const string familyPartial  = "partial";
    private const string familyFail     = "fail";
    private const string genusView        = "view";
    private const string genusClick       = "click";
    private const string genusClose       = "close";
    #endregion

    #region Object members
    public BuyPagePopup        buyPagePopup            = null;
    public GetChipsButton.BadgeState badgeState        = GetChipsButton.BadgeState.None;

    public string              buyPageSource           = null;
    #endregion

    #region Monobehaviour
    /// <summary>
    /// Start runs after Awake and subscribes through buyPagePopup without a null check, so this
    /// assertion is the only early report of a missing reference.
    /// </summary>
    private void Awake()
    {
        AssertTrue(buyPagePopup != null, "this.buyPagePopup was null", "BuyPage", "tracking", "popup");
    }

    private void Start()
    {
        buyPagePopup.displayed           += OnBuyPageDisplayed;
        buyPagePopup.dismissed           += OnBuyPageDismissed;
        buyPagePopup.ChipsButtonClicked  += OnChipsButtonClicked;
        buyPagePopup.GoldButtonClicked   += OnGoldButtonClicked;
    }

    private void OnDestroy()
    {            
        //make sure it is not null
        if (buyPagePopup != null)
        {
            // Removes exactly the handlers added in Start, so the popup does not keep calling into
            // this destroyed component.
            buyPagePopup.displayed           -= OnBuyPageDisplayed;
            buyPagePopup.dismissed           -= OnBuyPageDismissed;
            buyPagePopup.ChipsButtonClicked  -= OnChipsButtonClicked;
            buyPagePopup.GoldButtonClicked   -= OnGoldButtonClicked;
        }
    }
    #endregion

    #region Object methods
    /// <summary>
    /// The popup sets displaySuccess before it is shown, so it is read here at display time.
    /// Complete sends no error text, while Partial and Fail append the popup's ztrackErrorMessage.
    /// Any category other than Chips is reported as the "gold" class.
    /// </summary>
    private void OnBuyPageDisplayed(Popup sender, PopupDisplayedEventArgs e)
    {
        if (buyPagePopup.displaySuccess == BuyPagePopup.DisplaySuccess.Complete)
        {
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, GetElapsedTimeAsString(), kingdom, GetSourceAsZTrackString(), buyPagePopup.currentPurchaseCategory == BuyPagePopup.PurchaseCategories.Chips ? classChips : classGold, familyComplete, genusView);
        }
        else if (buyPagePopup.displaySuccess == BuyPagePopup.DisplaySuccess.Partial)
        {
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, GetElapsedTimeAsString(), kingdom, GetSourceAsZTrackString(), buyPagePopup.currentPurchaseCategory == BuyPagePopup.PurchaseCategories.Chips ? classChips : classGold, familyPartial, genusView, buyPagePopup.ztrackErrorMessage);
        }
        else
        {
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, GetElapsedTimeAsString(), kingdom, GetSourceAsZTrackString(), buyPagePopup.currentPurchaseCategory == BuyPagePopup.PurchaseCategories.Chips ? classChips : classGold, familyFail, genusView, buyPagePopup.ztrackErrorMessage);
        }
    }

    /// <summary>
    /// Dismissal passes null for the elapsed time and the family, and uses only the category class
    /// and the "close" genus.
    /// </summary>
    private void OnBuyPageDismissed(Popup sender, PopupDismissedEventArgs e)
    {
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, null, kingdom, GetSourceAsZTrackString(), buyPagePopup.currentPurchaseCategory == BuyPagePopup.PurchaseCategories.Chips ? classChips : classGold, null, genusClose);
    }

    /// <summary>
    /// Clicks report the button's own class, not the category. The popup switches its category
    /// before raising this event.
    /// </summary>
    private void OnGoldButtonClicked()
    {
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, null, kingdom, GetSourceAsZTrackString(), classGoldButton, null, genusClick);
    }

    private void OnChipsButtonClicked()
    {
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, null, kingdom, GetSourceAsZTrackString(), classChipButton, null, genusClick);
    }

    /// <summary>
    /// Resolves the source in priority order. A non-empty phylum name from BuyPageStatTrackManager
    /// is returned as is. Without an active PokerSession the result is null. Otherwise "lobby" is
    /// used, replaced by the current game mode when the room id is not 1 and a server is set. In
    /// bust-out flow "_ooc" is appended, so a lobby visit then gives "lobby_ooc". The early phylum
    /// return never gets that suffix.
    /// </summary>
    private string GetSourceAsZTrackString()
    {
	    string source = BuyPageStatTrackManager.instance.ZtrackPhylumName;
	
	    if (!string.IsNullOrEmpty(source))
	    {
		    return source;
	    }
	
	    // Smartfox Connection
        PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
        if (session == null)
        {
            return null;
        }
        else
        {
            source = sourceLobby;
        }

        if (session.roomId != 1 && session.currentServer != null)
        {
            source = ZTrackUtil.CurrentGameMode();
        }
                        
        if(buyPagePopup.IsInBustOutFlow())
        {
            // Buy page visited by a player during bust-out.
            source += sourceSuffixBustOutFlow;
        }
        
        return source;
    }

    /// <summary>
    /// Only view events send this elapsed value; dismiss and click events pass null in its place.
    /// </summary>
    private string GetElapsedTimeAsString()
    {
        return BuyPageStatTrackManager.instance.GetLapsedTime().ToString();
    }
    #endregion
}
