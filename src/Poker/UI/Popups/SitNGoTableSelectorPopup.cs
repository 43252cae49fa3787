/*
 * Lets the player pick a sit and go buy-in on a stakes slider, then starts the search for a
 * tournament. As in the hold'em selector, setup runs only after both the popup is displayed and
 * the slider has loaded, whichever happens last. The slider is limited to the seat count stored on
 * the cached sit and go feature and starts on that feature's buy-in. Play copies the chosen stake
 * and its fee, which comes from the table list, onto the feature, saves it, and routes to the
 * find-sit-and-go destination. A player who can't cover buy-in plus fee is routed to the buy page
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.BuyPage;
using Wellezo.Poker.Features.SitNGo;
using Wellezo.Poker.Features.TableList;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Picks the buy-in of the next sit and go among the table list's sit and go stakes (the
    /// slider's table type). It opens on the sit and go feature's stakes; Play sets the chosen
    /// stakes (buy-in, fee, blinds, seats) on the feature, saves them and finds a tournament. A
    /// buy-in and fee the player can't pay send the player to the buy page instead.
    /// </summary>
    public class SitNGoTableSelectorPopup : Popup
    {
        private const string ChipCountLocKey = "tableSelect.chipbalance";
        private const string BuyInLocKey = "tablestakes.sitngobuyin";

        public TableStakeSlider tableStakesSlider;
        public UIButton playButton;
        public GameObject closeWindowButton;
        public UILabel buyInValue;
        public UILabel chipCountLabel;

        private bool isSliderLoaded;
        private bool isDisplayed;

        private void Awake()
        {
            tableStakesSlider.OnLoad += OnSliderLoaded;
        }

        public override void OnDestroy()
        {
            tableStakesSlider.OnLoad -= OnSliderLoaded;
            base.OnDestroy();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            isDisplayed = true;
            if (isSliderLoaded)
            {
                FinishInitialization();
            }
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            EventDelegate.Remove(playButton.onClick, PlayButtonClicked);
            tableStakesSlider.StakesChanged -= OnStakesChanged;
            // Unlike the hold'em selector, every dismissal reports the same empty result, so a
            // close is not flagged as a cancel.
            return PopupDismissedEventArgs.EmptyInstance;
        }

        private void OnSliderLoaded(GameObject slider)
        {
            isSliderLoaded = true;
            if (isDisplayed)
            {
                FinishInitialization();
            }
        }

        private void FinishInitialization()
        {
            if (closeWindowButton != null)
            {
                UIEventListener.Get(closeWindowButton).onClick = go => Dismiss();
            }

            SitNGoFeature feature = CasinoApp.instance.features.GetCached<SitNGoFeature>();
            List<TableStakesSliderValue> stakes;
            // Only the feature's current seat count is offered. With no feature or no stakes for
            // that size, the popup closes instead of showing an empty slider.
            if (feature == null || !tableStakesSlider.playerCountToTableStakes.TryGetValue(feature.playerCount, out stakes))
            {
                Log.instance.Error("SitNGoTableSelectorPopup: no sit and go stakes to choose from");
                Dismiss();
                return;
            }

            long chips = ChipCount();
            if (chipCountLabel != null)
            {
                chipCountLabel.text = ChipCountLocKey.ZLocalize(StringFormatUtility.FormatLongForDollarCurrency(chips, true));
            }

            tableStakesSlider.currentPlayerCount = feature.playerCount;
            // Subscribed before InitSlider and before the starting value is set, so those steps
            // can update the buy-in label.
            tableStakesSlider.StakesChanged += OnStakesChanged;
            tableStakesSlider.InitSlider();
            EventDelegate.Add(playButton.onClick, PlayButtonClicked);

            // Matches the feature's saved buy-in exactly. Otherwise the default stake is chosen
            // from the player's balance.
            int index = stakes.FindIndex(stake => stake.minimumBuyIn == feature.minimumBuyIn);
            if (index < 0)
            {
                index = JumpPokerTableSelectorPopup.LoadDefaultStakes(stakes, chips);
            }
            // Converts the index to the 0..1 slider range. For example, index 1 of 3 stakes gives
            // 0.5, and a single stake gives 0.
            tableStakesSlider.value = stakes.Count <= 1 ? 0f : (float)index / (stakes.Count - 1);
        }

        private void OnStakesChanged(TableStakesSliderValue stake)
        {
            if (stake != null && buyInValue != null)
            {
                // The label shows both the buy-in and the fee looked up from the table list.
                buyInValue.text = BuyInLocKey.ZLocalize(StringFormatUtility.FormatLongForShortCurrency(stake.minimumBuyIn),
                    StringFormatUtility.FormatLongForShortCurrency(FeeOf(stake)));
            }
        }

        private void PlayButtonClicked()
        {
            TableStakesSliderValue stake = tableStakesSlider.currentStakeInfo;
            SitNGoFeature feature = CasinoApp.instance.features.GetCached<SitNGoFeature>();
            if (stake == null || feature == null)
            {
                return;
            }

            long fee = FeeOf(stake);
            // The popup closes on both branches below, before routing to either destination.
            Dismiss();
            // Buy-in and fee are paid together. For example, a 1000 buy-in with a 100 fee needs at
            // least 1100 chips, so a balance of 1050 goes to the buy page.
            if (stake.minimumBuyIn + fee > ChipCount())
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("destinationRequestor", "table_selector");
                PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(data));
                return;
            }

            feature.minimumBuyIn = stake.minimumBuyIn;
            feature.tournamentFee = fee;
            feature.smallBlind = stake.smallBlind;
            feature.bigBlind = stake.bigBlind;
            feature.playerCount = stake.playerCount;
            // A sit and go started here never carries a sub-game, which replaces any earlier
            // config on the feature.
            feature.subGameConfig = new SubGameConfig(SubGameMode.None, null);
            // Saved before routing so the find destination reads the new stakes.
            feature.SavePreferences();
            PokerRouter.instance.RequestDestination(SitNGoFeature.FindSitNGoDestinationName);
        }

        private static long ChipCount()
        {
            PokerUserData userData = CasinoApp.instance.user == null ? null : CasinoApp.instance.user.userData as PokerUserData;
            // No user or non-poker user data counts as 0 chips, which sends any paid stake to the
            // buy page.
            return userData == null ? 0L : userData.totalChips;
        }

        /// <summary>
        /// The fee of the table list's sit and go table of that buy-in and size (0 if none).
        /// </summary>
        private static long FeeOf(TableStakesSliderValue stake)
        {
            TableListFeature tableList = CasinoApp.instance.features.GetCached<TableListFeature>();
            List<object> tables = tableList == null || tableList.TableList == null ? null : tableList.TableList.GetArray(SitNGoFeature.TableStakeType);
            if (tables != null)
            {
                foreach (object table in tables)
                {
                    CheckableDictionary entry = new CheckableDictionary(table as Dictionary<string, object>);
                    // Missing keys fall back to the Invalid values, so the first entry whose
                    // buy-in and seat count both equal the stake's decides the fee.
                    if (entry.GetLong(TableListFeature.BuyInKey, TableListFeature.InvalidBuyIn) == stake.minimumBuyIn
                        && entry.GetInt(TableListFeature.PlayerCountKey, TableListFeature.InvalidPlayerCount) == stake.playerCount)
                    {
                        return entry.GetLong(TableListFeature.TournamentFeeKey, 0L);
                    }
                }
            }
            return 0L;
        }
    }
}
