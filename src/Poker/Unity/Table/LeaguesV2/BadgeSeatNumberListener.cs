/*
 * Shows the league badge and career button for whoever sits at one table seat. Start subscribes to
 * two static LeaguesV2Feature events and requests the feature. After a seat change, a feature load
 * or a user-info change, the listener resolves the seated player's zid, passes its sn and uid to
 * the career button, and looks up its tier in the feature's playerTiers by seat number. The career
 * button is hidden on each refresh request and shown again only when a tier is found. OnDestroy
 * removes the subscriptions and cancels the pending feature request.
 */
#define CASINO_LOG
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.LeaguesV2;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Poker.Unity.Table.LeaguesV2 
{
    public class BadgeSeatNumberListener : SeatNumberListener
    {
        public const string Channel = "BadgeSeatNumberListener";

        [RequireField][SerializeField] private BadgeDisplayer badgeDisplayer;
        [RequireField][SerializeField] private LeaguesCareerButton careerButton;

        /// <summary>
        /// Uid of the seated player last resolved; it is read only for logging.
        /// </summary>
        private Uid uidToUpdate;

        /// <summary>
        /// -1 means no seat has been assigned yet, and each refresh path stops on it.
        /// </summary>
        private int seatNumber = -1;
        /// <summary>
        /// Starts as an empty cancelable, so OnDestroy can cancel without a null check even if no
        /// request was ever made.
        /// </summary>
        private ICancelable leaguesV2FeatureRequest = EmptyCancelable.Instance;

        #region MonoBehavioiur Functions

        public void Start()
        {
            LeaguesV2Feature.LeaguesUserInfoChanged += OnLeaguesUserInfoChanged;
            LeaguesV2Feature.LeaguesUserUpdate += OnLeaguesUserUpdate;

            UpdateBadgeSprite();
        }

        public void OnDestroy()
        {
            leaguesV2FeatureRequest.Cancel();

            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            // The events are static, so without these removals they would keep calling a destroyed
            // listener.
            LeaguesV2Feature.LeaguesUserInfoChanged -= OnLeaguesUserInfoChanged;
            LeaguesV2Feature.LeaguesUserUpdate -= OnLeaguesUserUpdate;
        }

        #endregion

        public override void SetSeatNumber(int seatNumber)
        {
            Log.instance.Channel(Channel, "LeagueBadge.SetSeatNumber seatNumber={0}", seatNumber);

            this.seatNumber = seatNumber;
            UpdateBadgeSprite();
        }

        private void OnLeaguesUserInfoChanged(LeaguesV2Feature leaguesV2Feature)
        {
            UpdateBadgeSpriteForSeatNumber();
        }

        /// <summary>
        /// Pushes a new tier straight into the badge, but only when the seat holds the local user.
        /// The career button and playerTiers are left untouched.
        /// </summary>
        private void OnLeaguesUserUpdate(int leaguesTier)
        {
            if (seatNumber == -1)
            {
                return;
            }

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableFeature == null)
            {
                return;
            }

            PlayerData playerData = tableFeature.GetPlayerDataAtSeat(seatNumber);
            if (playerData == null)
            {
                return;
            }

            if (playerData.IsUser())
            {
                badgeDisplayer.SetupBadge(leaguesTier);
            }
        }

        public void UpdateBadgeSprite()
        {
            // Hides the button until LoadBadgeSprite finds a tier. The request's callback does the
            // actual refresh once the feature is available.
            careerButton.gameObject.SetActive(false);
            leaguesV2FeatureRequest = CasinoApp.instance.features.Request<LeaguesV2Feature>(OnLeaguesV2FeatureLoaded, false);
        }

        private void OnLeaguesV2FeatureLoaded(LeaguesV2Feature leaguesV2Feature)
        {
            UpdateBadgeSpriteForSeatNumber();
        }

        private void UpdateBadgeSpriteForSeatNumber()
        {
            Log.instance.Channel(Channel, "UpdateBadgeSpriteForSeatNumber(), this.seatNumber={0}", seatNumber);

            LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            // Nothing is shown for a user who has not opted in, which leaves the button hidden if
            // UpdateBadgeSprite hid it.
            if (leaguesV2Feature == null || !leaguesV2Feature.model.optStatus)
            {
                return;
            }

            if (seatNumber == -1)
            {
                Log.instance.Channel(Channel, "UpdateBadgeSpriteForSeatNumber(), no seat number");
                return;
            }

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableFeature == null)
            {
                Log.instance.Error("UpdateBadgeSpriteForSeatNumber(): Table feature is null");
                return;
            }

            PlayerData playerData = tableFeature.GetPlayerDataAtSeat(seatNumber);
            if (playerData == null)
            {
                return;
            }

            // Both ids come from the player's zid, and if either cannot be derived the badge is
            // left as it was.
            Uid playerUid = SnidUid.UidFromZid(playerData.zid);
            Snid playerSnid = SnidUid.SnidFromZid(playerData.zid);

            if (playerUid == null || playerSnid == null)
            {
                Log.instance.Error("UpdateBadgeSpriteForSeatNumber(): playerUid or playerSnid is null for zid={0}", playerData.zid);
                return;
            }

            uidToUpdate = playerUid;
            careerButton.SetSnUid(playerSnid.ToString(), playerUid.ToString());

            LoadBadgeSprite();
        }

        private void LoadBadgeSprite()
        {
            Log.instance.Channel(Channel, "LoadBadgeSprite(), uidToUpdate={0}", uidToUpdate);

            LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (leaguesV2Feature == null)
            {
                Log.instance.Channel(Channel, "LoadBadgeSprite(), leaguesV2Feature=null");
                return;
            }

            if (leaguesV2Feature.playerTiers == null)
            {
                Log.instance.Channel(Channel, "LoadBadgeSprite(), leaguesV2Feature.playerTiers=null");
            }

            int tierId = -1;
            // playerTiers is keyed by seat number, not by uid: with {3: 5} and seat 3, the badge
            // shows tier 5 and the button appears.
            if (leaguesV2Feature.playerTiers != null && leaguesV2Feature.playerTiers.TryGetValue(seatNumber, out tierId))
            {
                badgeDisplayer.SetupBadge(tierId);
            }
            else
            {
                // Resets any value a failed lookup may have written (0 for a standard Dictionary),
                // so a miss never counts as a real tier and never reveals the button.
                tierId = -1;
            }

            if (tierId != -1)
            {
                careerButton.gameObject.SetActive(true);
            }
        }
    }
}
