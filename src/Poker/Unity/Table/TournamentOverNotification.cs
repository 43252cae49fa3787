/*
 * Shows an end-of-tournament popup with the user's finishing place, chips won and, for competition
 * events, mastery progress. While enabled it listens to every table state machine event, and
 * DetermineState re-reads the table on each event as well as on Start and OnEnable. A place above
 * zero triggers the popup. A popupShown guard keeps it to one popup per finish, and the guard
 * clears only when the placement goes away. On competition events tables the popup waits for
 * mastery data, or for LevelUpTimeout to pass, before showing. GetPopupName picks the prefab from
 * server type, place and level-up, and one of two Create methods fills in its localized body text.
 */
using System;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using Wellezo.Casino.Unity.Dispatcher;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Wellezo.Poker.Features.GooglePlayAchievements;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Features.Shootout;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;

namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Provides the user notification that they've finished a tournament as well as information about their placement and any prizes they have won
    /// </summary>
    public class TournamentOverNotification : Wellezo.Casino.Unity.Behavior, Wellezo.Casino.StateMachine.IEventListener
    {
        /// <summary>
        /// Base keys with the finishing place appended, so a user who finished second gets
        /// "tourney.finished.2" or "tourney.finishedwithreward.2".
        /// </summary>
        private const string FinishedWithRewardBaseLocalizationKey = "tourney.finishedwithreward.";
        private const string FinishedBaseLocalizationKey = "tourney.finished.";
        /// <summary>
        /// Used when the user leveled up and masteryLevel is above 1; the next key is used at
        /// masteryLevel 1.
        /// </summary>
        private const string CompetitionEventsWinBraceletLocalizationKey = "competition.umt.SNGOutroPopupWonBracelet.StaticBody";
        private const string CompetitionEventsWinInitialBraceletLocalizationKey = "competition.umt.ShootoutOutroPopupWonInitialBracelet.StaticBody";
        /// <summary>
        /// Formatted with progress and progressMax for the wins-to-next label, shown only when
        /// chips were won.
        /// </summary>
        private const string CompetitionEventsWinsToNextLocalizationKey = "competition.umt.SNGOutroPopupFourToNinePlace.ToNextLevelLabel";
        private const int MinimumPlaceToShowProgress = 3;
        /// <summary>
        /// Delay handed to CasinoUtility.InvokeAfterDelay while a competition events table waits
        /// for progress data before showing the popup anyway.
        /// </summary>
        private const int LevelUpTimeout = 2500;
        /// <summary>
        /// Popup prefab names returned by GetPopupName and passed to PopupFactory.CreatePopup;
        /// "Normal" names are for non-competition tables.
        /// </summary>
        private const string NormalShootOutroPopupTopThreePlace = "NormalShootOutroPopupTopThreePlace";
        private const string NormalShootOutroPopupFourToNinePlace = "NormalShootOutroPopupFourToNinePlace";
        private const string ShootoutOutroPopupWonBracelet = "ShootoutOutroPopupWonBracelet";
        private const string ShootoutOutroPopupTopThreePlace = "ShootoutOutroPopupTopThreePlace";
        private const string ShootoutOutroPopupFourToNinePlace = "ShootoutOutroPopupFourToNinePlace";
        private const string NormalSngOutroPopupTopThreePlace = "NormalSNGOutroPopupTopThreePlace";
        private const string NormalSngOutroPopupFourToNinePlace = "NormalSNGOutroPopupFourToNinePlace";
        private const string SNgOutroPopupWonBracelet = "SNGOutroPopupWonBracelet";
        private const string SNgOutroPopupTopThreePlace = "SNGOutroPopupTopThreePlace";
        private const string SNgOutroPopupFourToNinePlace = "SNGOutroPopupFourToNinePlace";
        
        /// <summary>
        /// Set by ShowTournamentOverPopup and cleared in DetermineState only once placement data is
        /// gone, so the many events that follow a finish don't open the popup again.
        /// </summary>
        private bool popupShown;
        /// <summary>
        /// Non-null while a delayed show is pending, which stops later events from scheduling a
        /// second one; cleared when it fires or when progress data arrives and it is cancelled.
        /// </summary>
        private ScheduledAction scheduledShowPopupAction;

        #region Unity Methods

        private void Start()
        {
            // Start runs after the first OnEnable, so this is a second check; the popupShown guard
            // or the pending action stops it from duplicating the first.
            this.DetermineState();
        }
        
        private void OnDestroy()
        {
            // Cancels invocations this object requested, so a pending delayed show cannot run
            // after the object is destroyed.
            CasinoUtility.CancelInvokeByRequester(this);
        }

        private void OnEnable()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (pokerTableFeature == null || pokerTableFeature.tableStateMachine == null)
            {
                Log.instance.Error("TournamentOverNotification.OnEnable could not subscribe to table game events");
                return;
            }
            else
            {
                // From here on every table event reaches OnGameEvent and re-runs DetermineState.
                pokerTableFeature.tableStateMachine.SubscribeToAllEvents(this);
            }

            // Checks at once so a placement already on the table when the object is enabled still
            // produces the popup.
            this.DetermineState();
        }
        private void OnDisable()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (pokerTableFeature != null && pokerTableFeature.tableStateMachine != null)
            {
                pokerTableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }
        #endregion
        
        #region State Machine Methods

        /// <summary>
        /// The event name and data are ignored; only the table's current fields decide what
        /// happens.
        /// </summary>
        public void OnGameEvent (string eventName, CheckableDictionary data)
        {
            this.DetermineState();
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Check to see if we have tournament placement data, to see how the user finished the game.  If they have not yet finished the game, no information will be shown. 
        /// </summary> 
        private void DetermineState()
        {
            bool hasTournamentPlacementData = this.HaveTournamentPlacementData();
            // Example: after a popup, moving to a table whose placeInTournament is 0 makes
            // hasTournamentPlacementData false, which clears the guard so the next finish shows
            // again.
            if (this.popupShown)
            {
                // Make sure we reset the guard so that the popup can be shown again in the future
                if (!hasTournamentPlacementData)
                {
                    this.popupShown = false;
                }
                return;
            }
            
            //Determine whether we have the necessary information to attempt to display a popup
            if (!hasTournamentPlacementData)
            {
                return;
            }
            
            // attempt Google Play unlock
            this.AttemptUnlockGooglePlayAchievements();
            
            bool isCompetitionEventsGameType = this.IsCompetitionEventsGameType();
            bool hasCompetitionEventsProgressData = this.HaveCompetitionEventsProgressData();
            // Non-competition tables have no mastery data to wait for, so the popup shows at once.
            if (!isCompetitionEventsGameType)
            {
                //Don't worry about progress data in normal table stakes games.
                this.ShowTournamentOverPopup();
                return;
            }

            // Progress data has arrived, either before any wait or during one; a pending delayed
            // show is cancelled so the popup opens only once.
            if (hasCompetitionEventsProgressData)
            {
                //Got competition events data, pop up the popup and cancel the scheduled action.
                if (this.scheduledShowPopupAction != null)
                {
                    this.scheduledShowPopupAction.Cancel();
                    this.scheduledShowPopupAction = null;
                }
                this.ShowTournamentOverPopup();
                return;
            }

            // Reached only on competition events tables without progress data; the null check
            // means repeated events during the wait schedule nothing new.
            if (isCompetitionEventsGameType && this.scheduledShowPopupAction == null && !hasCompetitionEventsProgressData)
            {
                // When the delay ends the popup shows with whatever mastery fields the table holds
                // by then; progress data is not checked again.
                this.scheduledShowPopupAction = CasinoUtility.InvokeAfterDelay(this, LevelUpTimeout, () =>
                {
                    this.ShowTournamentOverPopup();
                    this.scheduledShowPopupAction = null;
                }
                );
                // A null result means nothing was scheduled, so no popup appears for this finish
                // until another event re-runs the check.
                if (this.scheduledShowPopupAction == null)
                {
                    Log.instance.Error("TournamentOverNotification.DetermineState: there was an error scheduling a later invocation of the ShowTournamentOverPopup method.  User may not see tournament over popup.");
                }
            }
        }

        /// <summary>
        /// Determine whether we have the necessary information to determine whether the user unlocked a popup
        /// </summary>
        /// <returns></returns>
        private bool HaveTournamentPlacementData()
        {
            PokerTableFeature pokerFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (pokerFeature == null || pokerFeature.table == null)
            {
                return false;
            }

            // If the user hasn't finished the tournament, do nothing
            if (pokerFeature.table.placeInTournament > 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Determine whether we have the competition events progress data for the user
        /// </summary>
        /// <returns></returns>
        private bool HaveCompetitionEventsProgressData()
        {
            PokerTableFeature pokerFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (pokerFeature == null || pokerFeature.table == null)
            {
                return false;
            }

            // A mastery level above zero is the sign that the competition events progress fields
            // have been filled.
            if (pokerFeature.table.eventMasteryLevel > 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Show the tournament over popup with the current user tournament progress
        /// </summary>
        private void ShowTournamentOverPopup()
        {
            // Make sure the popup is only shown once
            this.popupShown = true;
            
            PokerTableFeature pokerFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (pokerFeature == null || pokerFeature.table == null)
            {
                return;
            }

            ServerInformation.ServerType serverType = pokerFeature.table.config.tableServerType;
            // The variable holds the finishing place, e.g. 1 for the winner; every place
            // comparison and localization key below uses it.
            int playersLeftInRoom = pokerFeature.table.placeInTournament;
            bool isCompetitionEvent = this.MeetsRequirementsToDisplayCompetitionEventsOutro();
            string chipsWonString = pokerFeature.table.tournamentChipsWon.ToString();
            
            bool hasUserLeveledUp = pokerFeature.table.eventMasteryLevelUpdated;
            int masteryLevel = pokerFeature.table.eventMasteryLevel;
            int progress = pokerFeature.table.eventProgress;
            int progressMax = pokerFeature.table.eventProgressMax;
            
            // May be null for server types other than Shootout and SitNGo; both Create methods log
            // and return in that case.
            string popUpName = this.GetPopupName(isCompetitionEvent, serverType, playersLeftInRoom, hasUserLeveledUp);
            
            // Competition tables whose config has no outro, or that fail the place and progress
            // test below, fall back to the normal popup.
            if (isCompetitionEvent)
            {
                this.CreateCompetitionEventsPopup(popUpName, playersLeftInRoom, chipsWonString, hasUserLeveledUp, masteryLevel, progress, progressMax);
            }
            else
            {
                this.CreateNormalPopup(popUpName, playersLeftInRoom, chipsWonString);
            }
        }

        private bool MeetsRequirementsToDisplayCompetitionEventsOutro()
        {
            //If our config doesn't say that we are a competition event, don't show the outro popup
            if (!this.IsCompetitionEventsGameType())
            {
                return false;
            }

            //Get access to the required components for the table and get the outro config for this competition event
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            CompetitionEventsFeature competitionEventsFeature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>("feature.UnifiedClient.CompetitionEvents");
            if(competitionEventsFeature == null) { return false; }
                
            // If gameId does not parse as an integer, TryParse replaces the -1 with 0.
            int configId = -1;
            int.TryParse(pokerTableFeature.table.subGameConfig.gameId, out configId);
            CompetitionEventsConfigDataSource configDataSource = competitionEventsFeature.GetConfigDataSource(configId);
            bool hasOutroConfigPresent = configDataSource.hasOutro;

            // Example: with an outro configured, fifth place passes; second place passes only if
            // eventProgressMax is non-zero.
            return hasOutroConfigPresent && (pokerTableFeature.table.placeInTournament > 3 || pokerTableFeature.table.eventProgressMax != 0);
        }

        /// <summary>
        /// The checks run in order, so a top-three competition finish with a level-up gets the
        /// bracelet popup before the plain top-three one; places up to 3 count as top three.
        /// </summary>
        private string GetPopupName(bool isCompetitionEvent, ServerInformation.ServerType serverType, int playersLeftInRoom, bool leveledUpMastery)
        {
            if (serverType == ServerInformation.ServerType.Shootout && !isCompetitionEvent && playersLeftInRoom <= 3)
            {
                return NormalShootOutroPopupTopThreePlace;
            }
            if (serverType == ServerInformation.ServerType.Shootout && !isCompetitionEvent && playersLeftInRoom > 3)
            {
                return NormalShootOutroPopupFourToNinePlace;
            }
            if (serverType == ServerInformation.ServerType.Shootout && isCompetitionEvent && playersLeftInRoom <= 3 && leveledUpMastery)
            {
                return ShootoutOutroPopupWonBracelet;
            }
            if (serverType == ServerInformation.ServerType.Shootout && isCompetitionEvent && playersLeftInRoom <= 3)
            {
                return ShootoutOutroPopupTopThreePlace;
            }
            if (serverType == ServerInformation.ServerType.Shootout && isCompetitionEvent && playersLeftInRoom > 3)
            {
                return ShootoutOutroPopupFourToNinePlace;
            }
            if (serverType == ServerInformation.ServerType.SitNGo && !isCompetitionEvent && playersLeftInRoom <= 3)
            {
                return NormalSngOutroPopupTopThreePlace;
            }
            if (serverType == ServerInformation.ServerType.SitNGo && !isCompetitionEvent && playersLeftInRoom > 3)
            {
                return NormalSngOutroPopupFourToNinePlace;
            }
            if (serverType == ServerInformation.ServerType.SitNGo && isCompetitionEvent && playersLeftInRoom <= 3 && leveledUpMastery)
            {
                return SNgOutroPopupWonBracelet;
            }
            if (serverType == ServerInformation.ServerType.SitNGo && isCompetitionEvent && playersLeftInRoom <= 3)
            {
                return SNgOutroPopupTopThreePlace;
            }
            if (serverType == ServerInformation.ServerType.SitNGo && isCompetitionEvent && playersLeftInRoom > 3)
            {
                return SNgOutroPopupFourToNinePlace;
            }
            Log.instance.Error("TournamentOverNotification.GetPopupName: Unable to find popup name for tournament over flow.");
            return null;
        }

        /// <summary>
        /// Create a tournament over popup for a normal event
        /// </summary>
        /// <param name="popupName"></param>
        /// <param name="playersLeftInRoom"></param>
        /// <param name="chipsWonString"></param>
        private void CreateNormalPopup(string popupName, int playersLeftInRoom, string chipsWonString)
        {
            if (string.IsNullOrEmpty(popupName) || string.IsNullOrEmpty(chipsWonString))
            {
                Log.instance.Warning("TournamentOverNotification.CreateNormalPopup: Invalid popupName or chipsWonString. popupName={0}, chipsWonString={1}", popupName, chipsWonString);
                return;
            }
            // Parses back the string built from tournamentChipsWon, so the amount can be tested
            // against zero and formatted as short currency.
            long chipsWon = Convert.ToInt64(chipsWonString);
            string formattedChipAmount = StringFormatUtility.FormatLongForShortCurrency(chipsWon, false);
                
            Singleton<PopupFactory>.instance.CreatePopup(popupName, popup =>
            {
                NormalOutroPopup outroPopup = popup.GetComponent<NormalOutroPopup>();
                // Both keys are built inside the callback from the captured place, e.g. place 4
                // gives "tourney.finished.4".
                string outroStaticBodyKeyWithoutReward = FinishedBaseLocalizationKey + playersLeftInRoom;
                string outroStaticBodyKeyWithReward = FinishedWithRewardBaseLocalizationKey + playersLeftInRoom;
                // The reward key receives the formatted chip amount; the no-reward key takes no
                // argument.
                if (chipsWon > 0)
                {
                    outroPopup.staticBody.text = outroStaticBodyKeyWithReward.ZLocalize(formattedChipAmount);
                }
                else
                {
                    outroPopup.staticBody.text = outroStaticBodyKeyWithoutReward.ZLocalize();
                }
            }, false);
        }
        
        /// <summary>
        /// Create the tournament over popup for a competition events
        /// </summary>
        /// <param name="popupName"></param>
        /// <param name="playersLeftInRoom"></param>
        /// <param name="chipsWonString"></param>
        /// <param name="hasUserLeveledUp"></param>
        /// <param name="masteryLevel"></param>
        /// <param name="progress"></param>
        /// <param name="progressMax"></param>
        private void CreateCompetitionEventsPopup(string popupName, int playersLeftInRoom, string chipsWonString, bool hasUserLeveledUp, int masteryLevel, int progress, int progressMax)
        {
            if(string.IsNullOrEmpty(popupName) || string.IsNullOrEmpty(chipsWonString))
            {
                Log.instance.Warning("TournamentOverNotification.CreateCompetitionEventsPopup: Invalid popupName or chipsWonString. popupName={0}, chipsWonString={1}", popupName, chipsWonString);
                return;
            }
            long chipsWon = Convert.ToInt64(chipsWonString);
            string formattedChipAmount = StringFormatUtility.FormatLongForShortCurrency(chipsWon, false);
                
            Singleton<PopupFactory>.instance.CreatePopup(popupName, popup =>
            {
                CompetitionEventsOutroPopup outroPopup = popup.GetComponent<CompetitionEventsOutroPopup>();
                // A level-up takes priority: only the bracelet text is set, and the wins-to-next
                // label and progress bar are left as they are.
                if (hasUserLeveledUp)
                {
                    // Example: masteryLevel 1 selects the initial-bracelet key, and masteryLevel 3
                    // selects the general key, with the level passed as the argument.
                    string winBraceletLocalization = masteryLevel > 1 ? CompetitionEventsWinBraceletLocalizationKey : CompetitionEventsWinInitialBraceletLocalizationKey;
                    outroPopup.staticBody.text = winBraceletLocalization.ZLocalize(masteryLevel);
                    return;
                }

                string outroStaticBodyKeyWithoutReward = FinishedBaseLocalizationKey + playersLeftInRoom;
                string outroStaticBodyKeyWithReward = FinishedWithRewardBaseLocalizationKey + playersLeftInRoom;
                if (chipsWon > 0)
                {
                    outroPopup.staticBody.text = outroStaticBodyKeyWithReward.ZLocalize(formattedChipAmount);
                    outroPopup.winsToNext.text = CompetitionEventsWinsToNextLocalizationKey.ZLocalize(progress, progressMax);
                    // The float cast avoids integer division, e.g. 3 of 5 gives 0.6 instead of 0.
                    outroPopup.leaderboardProgressBar.value = (float)progress / progressMax;
                }
                else
                {
                    outroPopup.staticBody.text = outroStaticBodyKeyWithoutReward.ZLocalize();
                }
            }, false);
        }
        
        /// <summary>
        /// Attempt Google Play unlock
        /// </summary>
        private void AttemptUnlockGooglePlayAchievements()
        {
            PokerTableFeature pokerFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            // Achievements are reported only for a first-place finish and only for a signed-in
            // Google Play user.
            if (pokerFeature != null && pokerFeature.table != null && pokerFeature.table.placeInTournament == 1)
            {
                GooglePlayUser googlePlayUser = GooglePlayUser.instance;
                if (googlePlayUser.IsLoggedIn)
                {
                    if (pokerFeature.table.config.tableServerType == ServerInformation.ServerType.SitNGo)
                    {
                        SitNGoAchievement sitNgoAchievement = new SitNGoAchievement();
                        googlePlayUser.ReportAchievement(sitNgoAchievement);
                    }
                    else if (pokerFeature.table.config.tableServerType == ServerInformation.ServerType.Shootout)
                    {
                        ShootoutFeature shootoutFeature = CasinoApp.instance.features.GetCached<ShootoutFeature>("Shootout");
                        // A Shootout win reports an achievement only when the shootout config says
                        // the user is in round 3.
                        if (shootoutFeature != null && shootoutFeature.shootoutConfig != null && shootoutFeature.shootoutConfig.userData.currentRound == 3)
                        {
                            ShootoutAchievement shootoutAchievement = new ShootoutAchievement();
                            googlePlayUser.ReportAchievement(shootoutAchievement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine whether or not this is a Competition Events Game type
        /// </summary>
        /// <returns></returns>
        private bool IsCompetitionEventsGameType()
        {
            PokerTableFeature pokerFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            // Any missing link in the chain counts as not a competition event, so callers fall
            // back to the normal flow.
            if (pokerFeature == null || pokerFeature.table == null || pokerFeature.table.config == null || pokerFeature.table.subGameConfig == null)
            {
                return false;
            }

            return pokerFeature.table.subGameConfig.subGameMode == SubGameMode.CompetitionEvents;
        }

        #endregion
    }
}
