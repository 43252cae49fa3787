/*
 * Sit button for one seat: a press inside it opens the buy-in popup for that seat, then sends a
 * ZTrack "sit_at_table" click counter. The report carries the game mode, the table description,
 * the user's total chips as milestone and the table's big blind as value. The seat number arrives
 * through the SetSeatNumber override.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Auth;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;


namespace Wellezo.Poker.UI.Screens
{
    public class SitScript : SeatNumberListener
    {
        private const string ZTrackCounter
            = "counter";
        
        private const string ZTrackKingdom
            = "sit_at_table";
        
        private const string ZTrackGenus
            = "click";

        /// <summary>
        /// Stays -1 until SetSeatNumber is called.
        /// </summary>
        private int seatNumber
            = -1;

        public override void SetSeatNumber(int seatNumber)
        {
            this.seatNumber = seatNumber;
        }

        private void OnPress(bool isDown)
        {
            bool mouseUp = this.PressInsideSelf(isDown);
            if (false == mouseUp)
                return;

            CasinoApp app = CasinoApp.instance;

            PokerTableFeature tableFeature = app.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");

            // A seat number at or above the table's seat count is logged and ignored, with no
            // popup and no tracking.
            if (seatNumber >= tableFeature.GetNumberOfSeats())
            {
                Singleton<Log>.instance.Error("SitScript.OnPress: invalid seat at this table. seatNumber={0} tableNumberOfSeats={1}", seatNumber, tableFeature.GetNumberOfSeats());
                return;
            }

            // Display the pop-up...
            Singleton<PopupFactory>.instance.CreateBuyInPopup(seatNumber);

            // Each tracking field stays null when its source is missing, and the report is still
            // sent.
            string milestone = null;
            PokerUserData userData = app.user.userData as PokerUserData;
            if (null != userData)
            {
                milestone = userData.totalChips.ToString();
            }

            string val = null;
            TableConfiguration cfg = tableFeature.table.config;
            if (null != cfg)
            {
                val = cfg.bigBlind.ToString();
            }

            string phylumStrict = null;
            ZTrackTableDescription table = ZTrackUtil.CurrentTableDescription();
            if (null != table)
            {
                phylumStrict = table.description;
            }

            ZTrackReport report = new ZTrackReport();
            // The table description, held in phylumStrict, goes into ClassStrict, while the game
            // mode goes into PhylumStrict.
            report
                .Counter(ZTrackCounter)
                .Kingdom(ZTrackKingdom)
                .PhylumStrict(ZTrackUtil.CurrentGameMode())
                .ClassStrict(phylumStrict)
                .Genus(ZTrackGenus)
                .MilestoneStrict(milestone)
                .ValueStrict(val)
                .Report();
        }
    }
}
