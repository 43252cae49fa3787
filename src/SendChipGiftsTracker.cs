/*
 * Records tracking counters for a gift-chips popup: a view each time this component is enabled, a
 * cancel when the popup is dismissed with no button clicked, and a send click carrying the number
 * of friends selected. It subscribes to the popup's events in Start and unsubscribes in OnDestroy.
 * Every counter is tagged lobby or table from the active connection session.
 */
#define CASINO_LOG
using System;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;
using Wellezo.Poker.UI.Popups;
using Action = System.Action;

public class SendChipGiftsTracker : Behavior
{
    public SendChipGiftsPopup popup;

    private void Awake()
    {
        AssertTrue(popup != null, "this.popup was null", "ChipGifts", "tracking", "popup");
    }

    private void Start()
    {
        popup.dismissed += PopupDismissed;
        popup.giftsSent += GiftsSent;
    }

    private void OnDestroy()
    {
        if(popup != null)
        {
            popup.dismissed -= PopupDismissed;
            popup.giftsSent -= GiftsSent;
        }
    }

    private void OnEnable()
    {
        TrackAction("view");
    }

    private void PopupDismissed(Popup sender, PopupDismissedEventArgs eventArgs)
    {
        if(eventArgs.buttonClicked == -1)
        {
            TrackAction("cancel");
        }
    }

    private void GiftsSent(int numFriendsSelected)
    {
        TrackAction("click", "send_chips", numFriendsSelected.ToString());
    }

    private string GetZtrackClass()
    {
        var ztrackClass = "lobby";
        var session = Singleton<SmartfoxConnectionManager>.instance.activeSession;
        // A missing session, or room id 1, counts as lobby; any other room counts as table.
        if(session != null && session.roomId != 1)
        {
            ztrackClass = "table";
        }

        return ztrackClass;
    }

    private void TrackAction(string genus, string family = null, string value = null)
    {
        var trackingGroup = "mfs";
        var page = "gift_chips";
        // The optional family and value arguments stay null for view and cancel and are filled
        // only for the send click.
        ZTrackPhpWrapper.instance.AppendCounter("social", value, page, trackingGroup, GetZtrackClass(), family, genus);
    }
}
