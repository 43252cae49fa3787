/*
 * Fills a friend recommendation popup from a message payload and sends buddy requests for the
 * chosen recommendations. InitializeFromData checks each payload section and then fills one
 * picture, label set and name per slot. OnDisplayed reports a view listing every slot's filter
 * value. The add button sends a request for each selected picture, reports a click, then
 * dismisses. OnDismissed reports close or auto_close depending on whether cancel was pressed.
 * Awake requests BuddyRequestFeature up front so SendAddBuddyRequest can later read it from the
 * cache.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Buddies;
using Wellezo.Poker.Message;
using Wellezo.Poker.UI.Profile;
using Wellezo.Poker.Unity.Profile;
using UnityEngine;
using Authentication = Wellezo.Casino.Auth.Authentication;

namespace Wellezo.Poker.UI.Popups
{
    public class BuddyRecommenderPopup : DynamicDataPopup, IMessageInitializable
    {
        /// <summary>
        /// Used as the log channel name in LogAndDismiss.
        /// </summary>
        public const string Channel = "BuddyRecommenderPopup";

        private const string PayloadKey = "payload";
        private const string BuddiesKey = "buddies";
        private const string ButtonTextKey = "buttonText";
        private const string TitleKey = "title";
        private const string DescriptionKey = "description";
        /// <summary>
        /// This key appears at payload level, read here as myFilterValue, and inside each buddy
        /// entry, read by the clickable picture.
        /// </summary>
        private const string FilterValueKey = "fv";
        private const string FilterValueStringKey = "filterValue";
        private const string ValueKey = "value";

        private const string ZtrackCounterFlow = "flow";
        private const string ZtrackKingdomPopupDialog = "popup_dialog";
        private const string ZtrackClassBuddyRecommender = "buddy_recommender";
        private const string ZtrackGenusView = "view";
        private const string ZtrackGenusClose = "close";
        private const string ZtrackGenusAutoClose = "auto_close";
        private const string ZtrackGenusClick = "click";

        private const string PayloadName = "payload";
        private const string ButtonTextName = "buttonText";
        private const string TitleName = "title";
        private const string DescriptionTextName = "descriptionText";
        private const string BuddiesName = "buddies";

        [SerializeField]
        private UIButton addFriendsButton;

        [SerializeField]
        private UISprite backgroundUnpressed;

        [SerializeField]
        private UISprite backgroundPressed;

        [SerializeField]
        private UILabel addFriendsButtonLabel;

        [SerializeField]
        private List<BuddyRecommenderClickablePicture> recommendationClickablePictures;

        [SerializeField]
        private List<DynamicPlayerProfilePicture> recommendationPictures;

        [SerializeField]
        private List<UILabel> filterValueStringLabels;

        [SerializeField]
        private List<UILabel> nameLabels;

        /// <summary>
        /// Leads every tracked filter list. It stays 0 until the payload is read.
        /// </summary>
        private int myFilterValue;

        /// <summary>
        /// Blocks a second add click from sending the requests twice.
        /// </summary>
        private bool isAddButtonClicked;
        /// <summary>
        /// This flag alone selects close over auto_close in OnDismissed.
        /// </summary>
        private bool isCancelButtonClicked;

        /// <summary>
        /// Sections are checked in order, and the first empty one logs, dismisses and returns
        /// false. Any exception thrown while reading also dismisses and returns false. True is
        /// returned only after every label is filled.
        /// </summary>
        public bool InitializeFromData(CheckableDictionary data)
        {
            try
            {
                CheckableDictionary payload = data.GetDictionaryCheckable<JSONDictionary>(PayloadKey);

                if (payload.Count == 0)
                {
                    LogAndDismiss(PayloadKey);
                    return false;
                }

                CheckableList buddies = payload.GetArrayCheckable<CheckableList>(BuddiesKey);

                if(buddies.Count == 0)
                {
                    LogAndDismiss(BuddiesKey);
                    return false;
                }

                CheckableDictionary buttonText = payload.GetDictionaryCheckable<JSONDictionary>(ButtonTextKey);

                if(buttonText.Count == 0)
                {
                    LogAndDismiss(ButtonTextKey);
                    return false;
                }

                CheckableDictionary title = payload.GetDictionaryCheckable<JSONDictionary>(TitleKey);

                if(title.Count == 0)
                {
                    LogAndDismiss(TitleKey);
                    return false;
                }

                CheckableDictionary description = payload.GetDictionaryCheckable<JSONDictionary>(DescriptionKey);

                if(description.Count == 0)
                {
                    LogAndDismiss(DescriptionTextName);
                    return false;
                }

                myFilterValue = payload.GetIntStrict(FilterValueKey);

                // The loop count comes from the clickable pictures, and index i is used in buddies
                // and in the three parallel lists. A shorter C# list throws
                // ArgumentOutOfRangeException, which the catch turns into a dismissal. Buddies
                // past the slot count are ignored.
                for (int i = 0; i < recommendationClickablePictures.Count; i++)
                {
                    CheckableDictionary buddy = buddies.GetDictionaryCheckable<JSONDictionary>(i);

                    BuddyRecommenderClickablePicture buddyRec = recommendationClickablePictures[i];

                    buddyRec.UpdateFromDictionary(buddy);

                    filterValueStringLabels[i].text = buddy.GetStringStrict(FilterValueStringKey);

                    // This runs after UpdateFromDictionary because playerName is set there.
                    nameLabels[i].text = buddyRec.playerName;

                    DynamicPlayerProfilePicture picture = recommendationPictures[i];

                    picture.UpdateFromDictionary(buddy);
                } 

                titleLabel.text = title.GetStringStrict(ValueKey);

                bodyLabel.text = description.GetStringStrict(ValueKey);

                addFriendsButtonLabel.text = buttonText.GetStringStrict(ValueKey);
            }
            catch(System.Exception e)
            {
                Singleton<Log>.instance.Error("BuddyRecommenderPopup.InitializeFromData Failed: " + e);
                Dismiss();
                return false;
            }
            return true;
        }

        public void OnAddFriendsButtonClick()
        {
            if(isAddButtonClicked)
            {
                return;
            }

            isAddButtonClicked = true;

            int buddiesSent = 0;
            // Example: myFilterValue 3 with selected buddies whose filter values are 5 and 7 gives
            // "3_5_7" and buddiesSent 2.
            string filterList = myFilterValue.ToString();

            for(int buddyIndex = 0; buddyIndex < recommendationClickablePictures.Count; buddyIndex++)
            {
                BuddyRecommenderClickablePicture picture = recommendationClickablePictures[buddyIndex];

                // Pictures start selected in their Awake, so a click with no taps sends a request
                // to every slot.
                if (picture.isSelected)
                {
                    buddiesSent++;
                    filterList += "_" + picture.filterValue.ToString();

                    SendAddBuddyRequest(picture);
                }
            }

            // The click is reported before Dismiss, so it comes ahead of the dismissal report from
            // OnDismissed.
            TrackAction(ZtrackGenusClick, buddiesSent.ToString(), filterList);

            Dismiss();
        }

        public void OnCancelClick()
        {
            isCancelButtonClicked = true;
            Dismiss();
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // This runs for every dismissal, including after the add click and a failed
            // initialization, and all of those report auto_close.
            string genus = ZtrackGenusAutoClose;

            if(isCancelButtonClicked)
            {
                genus = ZtrackGenusClose;
            }

            TrackAction(genus);

            return base.OnDismissed();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            string filterList = myFilterValue.ToString();

            // Every slot is listed whether or not it is selected, unlike the click report.
            for(int i = 0; i < recommendationClickablePictures.Count; i++)
            {
                filterList += "_" + recommendationClickablePictures[i].filterValue.ToString();
            }

            TrackAction(ZtrackGenusView, null, filterList);

            return base.OnDisplayed();
        }

        private void Awake()
        {
            isAddButtonClicked = false;
            isCancelButtonClicked = false;
            myFilterValue = 0;

            // Only warms the feature; the result is not kept here.
            CasinoApp.instance.features.Request<BuddyRequestFeature>(false);
        }

        private void SendAddBuddyRequest(BuddyRecommenderClickablePicture clickablePicture)
        {
            // If the feature is not cached yet, this buddy is skipped with an error and the loop
            // continues with the others.
            BuddyRequestFeature buddyRequestFeature = CasinoApp.instance.features.GetCached<BuddyRequestFeature>("BuddyRequests");

            if (buddyRequestFeature == null)
            {
                Singleton<Log>.instance.Error("BuddyRecommenderPopup.SendAddBuddyRequest: Unable to load the Buddy Request Feature");
                return;
            }
            
            // snid and uid stay null until UpdateFromDictionary has run on the picture.
            if(clickablePicture.snid == null || clickablePicture.uid == null)
            {
                Singleton<Log>.instance.Error("BuddyRecommenderPopup.SendAddBuddyRequest: Snid or Uid is null");
                return;
            }

            string snidUid = SnidUid.CreateSnidUidString(clickablePicture.snid, clickablePicture.uid);
            
            buddyRequestFeature.SendBuddyRequest(snidUid, clickablePicture.playerName);
        }

        private void TrackAction(string action, string inputValue = null, string family = null)
        {
            // Null value or family arguments are passed through to the report unchanged. The
            // phylum comes from the inherited GetZTrackPhylum.
            new ZTrackReport()
                .Counter(ZtrackCounterFlow)
                .Value(inputValue)
                .Kingdom(ZtrackKingdomPopupDialog)
                .Phylum(GetZTrackPhylum())
                .Class(ZtrackClassBuddyRecommender)
                .Family(family)
                .Genus(action)
                .Report();
        }

        private void LogAndDismiss(string blobName)
        {
            // Logs to the popup's channel which blob was empty before dismissing.
            Singleton<Log>.instance.Channel(Channel, "BuddyRecommenderPopup: encountered empty blob name={0}, dismissing popup", blobName);
            Dismiss();
        }
    }
}
