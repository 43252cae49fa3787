using UnityEngine;
using System.Collections.Generic;
using Wellezo.Poker.Unity.JumpPoker;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.Features.TableList;
using Wellezo.Casino;
using Wellezo.Poker.Auth;
using Wellezo.Casino.Unity;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Wellezo.Poker.UI.Screens
{
    /**
     * JumpCard.cs
     *
     * Card on lobby carousel.
     * Player can edit their preferred blind level from the popup.
     * */
    public class JumpCard : SmartLobbyCard
    {
        private const string BlindsLocKey = "tablestakes.blinds";

        [Tooltip("Label for displaying the currently selected blinds. Dynamically updated")]
        public UILabel blindsLabel;

        private ICancelable jumpPokerFeatureRequest = EmptyCancelable.Instance;
        private ICancelable tableListFeatureRequest = EmptyCancelable.Instance;

        private JumpPokerFeature jumpPoker;

        public delegate void ExecuteAction();

        private void Start()
        {
            cardName = "Jump";

            if (CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.JumpPoker", false))
            {
                jumpPokerFeatureRequest = PokerApp.instance.features.Request<JumpPokerFeature>(SetupJumpFeature);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            jumpPokerFeatureRequest.Cancel();
            tableListFeatureRequest.Cancel();
        }

        protected override void ExecutePlayAction()
        {
            LaunchJumpPoker();
        }

        protected void LaunchJumpPoker()
        {
            SmartLobbyCard.isStartingPlay = true;
            PokerUserData user = CasinoApp.instance.user.userData as PokerUserData;
            Behavior.AssertTrue(user != null, "PokerUserData was null", "Jump", "LobbyCard");

            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
                "table", jumpPoker.bigBlind.ToString(),
                "play_now", "jump_poker", null, null,
                "click", user.totalChips.ToString());

            if (user.totalChips < jumpPoker.minBuyIn)
            {
                SmartLobbyCard.isStartingPlay = false;
                CheckableDictionary buyPageDestinationData = new CheckableDictionary(
                        new Dictionary<string, object> { { "destinationRequestor", "lobby_card" } });

                Singleton<PokerRouter>.instance.RequestDestination("BuyPage", buyPageDestinationData);
            }
            else
            {
                Singleton<PokerRouter>.instance.RequestDestination("jumpNow", null);
            }

        }

        protected override string GetEditPopupName()
        {
            return "JumpTableSelectorPopup";
        }

        protected override void HandleEditPopupClosed()
        {
            base.HandleEditPopupClosed();

            UpdateUI();
        }

        protected override bool HandleEditPressed()
        {
            PokerUserData user = CasinoApp.instance.user.userData as PokerUserData;
            Behavior.AssertTrue(user != null, "PokerUserData was null", "Jump", "LobbyCard");

            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
                "table", jumpPoker.bigBlind.ToString(),
                "play_now_edit", "jump_poker", null, null,
                "click", user.totalChips.ToString());

            return true;
        }

        private void SetTableStakes(TableListFeature tableListFeature)
        {
            jumpPoker.UpdateJumpTableList(tableListFeature);

            UpdateUI();
        }

        private void SetupJumpFeature(JumpPokerFeature jumpPoker)
        {
            this.jumpPoker = jumpPoker;
            UpdateUI();

            tableListFeatureRequest = CasinoApp.instance.features.Request<TableListFeature>(SetTableStakes);
        }

        private void UpdateUI()
        {
            if (jumpPoker == null)
            {
                return;
            }

            if (blindsLabel != null)
            {
                blindsLabel.text = BlindsLocKey.ZLocalize(
                    jumpPoker.smallBlind.FormatLongForShortCurrency(),
                    jumpPoker.bigBlind.FormatLongForShortCurrency());
            }
        }
    }
}
