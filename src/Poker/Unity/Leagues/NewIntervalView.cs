/*
 * Runs the league week-change screen as a short sequence of states. Initialize loads the leagues
 * feature and picks two sets of stats: the current week's, and the latest earlier week that has
 * stats. The view first shows that earlier week. The first button press animates a tier swap, and
 * the end of that swap brings in the new week with a promotion, demotion or same-tier heading. The
 * next press records the week as viewed and refreshes the container. Missing feature, interval or
 * tier data logs an error and dismisses the view, and each step sends a tracking counter.
 */
namespace Wellezo.Poker.Unity.Leagues
{
    /// <summary>
    /// Initialize overrides a base member, and DismissSelf and RefreshContainer come from the base
    /// chain; every failure path below ends in DismissSelf.
    /// </summary>
    public class NewIntervalView : BaseLeaguesView
    {
        /// <summary>
        /// Groups the three widgets of one tier badge; SetupTierDescriptor sets the icon sprite,
        /// puts the sub-tier's display name in the label and tints the background with its colour.
        /// </summary>
        [System.Serializable]
        public class TierDescriptor
        {
            public global::UISprite tierBackground;
            public global::UISprite tierIcon;
            public global::UILabel tierLabel;
        }

        /// <summary>
        /// Clip names played on animComponent: the tier swap runs only while leaving the old week,
        /// the text swap runs then and again with changed settings when the new week fades in.
        /// </summary>
        private const string NewWeekTierSwap = "leagues_NewWeek_TiersSwap";
        private const string NewWeekTextSwap = "leagues_NewWeek_TextSwap";
        /// <summary>
        /// MasterAudio sound played together with the reward effects when the user was not demoted.
        /// </summary>
        private const string ChipWinMusic = "chip_win_music";
        /// <summary>
        /// Localization keys passed to ZLocalize; the old-week heading gets the old interval number
        /// and the new-week button the current interval number, both plus one.
        /// </summary>
        private const string OldIntervalButtonKey = "leagues.newinterval.oldButtonText";
        private const string NewIntervalButtonKey = "leagues.newinterval.newButtonText";
        private const string PreviousWeekHeading = "leagues.newinterval.prevHeading";
        private const string PromotionHeading = "leagues.newinterval.nextHeading.promotion";
        private const string DemotionHeading = "leagues.newinterval.nextHeading.demotion";
        private const string MaintainedHeading = "leagues.newinterval.nextHeading.same";
        /// <summary>
        /// Defaults to DisplayOldWeek, the first enum member, which Start depends on because it
        /// shows the old week without setting the state.
        /// </summary>
        private ControllerState currentState;
        public TierDescriptor oldWeekTier;
        public TierDescriptor newWeekTier;
        public global::UILabel heading;
        public global::Wellezo.Casino.UI.ButtonFSMDriver buttonDriver;
        public global::UILabel buttonLabel;
        /// <summary>
        /// previousWeekSource receives the old interval in SetupOldIntervalDisplay;
        /// currentWeekSource becomes the table's source in SetupNewIntervalDisplay and gets the old
        /// interval only when it is the week just before the current one.
        /// </summary>
        public IntervalDataSource previousWeekSource;
        public IntervalDataSource currentWeekSource;
        public global::Wellezo.Casino.Unity.UI.DynamicTable.DynamicTableView tableView;
        /// <summary>
        /// Null when seasonProgress has no entry for the current interval id, in which case the
        /// feature's targetTier is used as the new tier everywhere below.
        /// </summary>
        private global::Wellezo.Poker.Features.Leagues.PlayerIntervalStats newInterval;
        /// <summary>
        /// The latest week before the current one whose stats exist; every comparison in this view
        /// is made against it.
        /// </summary>
        private global::Wellezo.Poker.Features.Leagues.PlayerIntervalStats oldInterval;
        /// <summary>
        /// Becomes true only once an old interval has been found, and both setup methods return
        /// early while it is false.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// The most recently loaded badge atlas instance, handed back to the pool in OnDestroy.
        /// </summary>
        private global::UnityEngine.GameObject badgeImageAtlasPrefab;
        public global::UnityEngine.GameObject rewardsFXObject;
        public global::UnityEngine.GameObject tierOldObject;
        public global::UnityEngine.GameObject tierNewObject;
        private global::UnityEngine.Animation animComponent;
        public global::UnityEngine.GameObject oldIconObject;
        public global::UnityEngine.GameObject oldLabelObject;
        public global::UnityEngine.GameObject oldBGObject;
        public global::UnityEngine.GameObject glowFXObject;
        /// <summary>
        /// Starts as the empty cancelable so OnDestroy can call Cancel even when Initialize found
        /// the feature cached and made no request.
        /// </summary>
        private global::Wellezo.Casino.Utility.ICancelable leaguesFeatureRequest = global::Wellezo.Casino.Utility.EmptyCancelable.Instance;
        /// <summary>
        /// States advance only in declared order through HandleStateChange; Close has no outgoing
        /// transition, so later presses change nothing.
        /// </summary>
        private enum ControllerState
        {
            DisplayOldWeek,
            FadeOutOldWeek,
            FadeInNewWeek,
            Close
        }

        /// <summary>
        /// Asserts every serialized reference the flow uses, then caches the Animation component,
        /// which must sit on this same GameObject.
        /// </summary>
        private void Awake()
        {
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(oldWeekTier.tierBackground != null, "this.oldWeekTier.tierBackround was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(oldWeekTier.tierIcon != null, "this.oldWeekTier.tierIcon was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(oldWeekTier.tierLabel != null, "this.oldWeekTier.tierLabel was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(newWeekTier.tierBackground != null, "this.newWeekTier.tierBackground was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(newWeekTier.tierIcon != null, "this.newWeekTier.tierIcon was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(newWeekTier.tierLabel != null, "this.newWeekTier.tierLabel was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.heading != null, "this.heading was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.buttonLabel != null, "this.buttonLabel was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(previousWeekSource != null, "this.previousWeekSource was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.currentWeekSource != null, "this.currentWeekSource was null", new object[]
            {
                "Leagues",
                "NewInterval"
            });
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.buttonDriver != null, "NewIntervalView encountered invalid button driver instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.rewardsFXObject != null, "NewIntervalView encountered invalid rewardsFXObject instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.tierOldObject != null, "NewIntervalView encountered invalid tierOldObject instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.tierNewObject != null, "NewIntervalView encountered invalid tierNewObject instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.oldIconObject != null, "NewIntervalView encountered invalid oldIconObject instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.oldLabelObject != null, "NewIntervalView encountered invalid oldLabelObject instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.oldBGObject != null, "NewIntervalView encountered invalid oldBGObject instance");
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(this.glowFXObject != null, "NewIntervalView encountered invalid glowFXObject instance");

            this.animComponent = this.GetComponent<global::UnityEngine.Animation>();
            global::Wellezo.Casino.Unity.Behavior.AssertTrue(null != this.animComponent, "NewInterval.Awake encountered invalid animation component");
        }

        /// <summary>
        /// Shows the old week right away, without waiting for Initialize; the tier widgets and
        /// heading are filled whenever the leagues feature arrives.
        /// </summary>
        private void Start()
        {
            this.SubscribeButtonDriverEvents();
            this.State_DisplayOldWeek();
        }

        private void SubscribeButtonDriverEvents()
        {
            // Removing before adding keeps exactly one subscription even if this runs more than
            // once.
            this.buttonDriver.onPreciseUpPressed -= this.OnButtonPressed;
            this.buttonDriver.onPreciseUpPressed += this.OnButtonPressed;
        }

        private void OnButtonPressed()
        {
            // The tier swap animation advances the state itself when it ends.
            if (currentState == ControllerState.FadeOutOldWeek)
            {
                return;
            }

            // A press moves DisplayOldWeek to the fade-out and FadeInNewWeek to Close; in Close
            // the switch has no matching case and nothing happens.
            this.HandleStateChange();
        }

        private void UnsubscribeButtonDriverEvents()
        {
            this.buttonDriver.onPreciseUpPressed -= this.OnButtonPressed;
        }

        private void OnDestroy()
        {
            this.UnsubscribeButtonDriverEvents();
            // Cancels any feature request from Initialize that has not completed yet.
            leaguesFeatureRequest.Cancel();

            // The pool manager singleton is checked first because it may no longer exist when this
            // view is destroyed; the view itself is the value passed as requester in
            // SetupTierDescriptor.
            if (global::Wellezo.Casino.Unity.BehaviorSingleton<global::Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.IsInstanceValid())
            {
                global::Wellezo.Casino.Unity.BehaviorSingleton<global::Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.instance.RemovePrefabRequest(this);
                if (this.badgeImageAtlasPrefab != null)
                {
                    global::Wellezo.Casino.Unity.BehaviorSingleton<global::Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.instance.Recycle(this.badgeImageAtlasPrefab);
                }
            }
        }

        /// <summary>
        /// Clears earlier results, then either uses the cached leagues feature at once or requests
        /// it and waits for OnLeaguesFeatureInitialized or OnLeaguesFeatureFailed.
        /// </summary>
        public override void Initialize()
        {
            this.isInitialized = false;
            this.newInterval = null;
            this.oldInterval = null;

            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature != null)
            {
                this.OnLeaguesFeatureInitialized(leaguesFeature);
            }
            else
            {
                leaguesFeatureRequest = global::Wellezo.Casino.CasinoApp.instance.features.Request<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>(this.OnLeaguesFeatureInitialized, this.OnLeaguesFeatureFailed);
            }
        }

        /// <summary>
        /// Fills the previous-week source, heading and button text; it only proceeds after
        /// OnLeaguesFeatureInitialized has found an old interval.
        /// </summary>
        public void SetupOldIntervalDisplay()
        {
            if (!this.isInitialized)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: SetupOldIntervalDisplay called before the view is initialized");
                return;
            }

            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: SetupOldIntervalDisplay called with no loaded LeaguesFeature");
                this.DismissSelf();
                return;
            }

            this.previousWeekSource.SetInterval(this.oldInterval);
            // The interval number is passed one higher than its id, so an old intervalId of 3 is
            // passed as 4.
            this.heading.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(PreviousWeekHeading, new object[]
            {
                    this.oldInterval.intervalId + 1u
            });
            this.buttonLabel.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(OldIntervalButtonKey, new object[]
            {
            });
        }

        // Returns true if user was NOT demoted or they kept their same tier
        private bool UserWasNotDemoted()
        {
            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: UserWasNotDemoted called with no loaded LeaguesFeature");
                this.DismissSelf();
                return false;
            }

            if (this.oldInterval == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: UserWasNotDemoted called with null oldInterval");
                this.DismissSelf();
                return false;
            }

            // A larger tier value counts as higher, matching the headings in
            // SetupNewIntervalDisplay: old tier 2 against new tier 3 gives true, old 3 against new
            // 2 gives false, equal tiers give true.
            int intervalPromotion = this.newInterval != null ? this.newInterval.tier : leaguesFeature.targetTier;
            return this.oldInterval.tier <= intervalPromotion;
        }

        /// <summary>
        /// Switches the table to the current-week source and picks the heading by comparing the old
        /// tier with the new week's tier.
        /// </summary>
        private void SetupNewIntervalDisplay()
        {
            if (!this.isInitialized)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: SetupNewIntervalDisplay called before the view is initialized");
                return;
            }

            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: SetupNewIntervalDisplay called with no loaded LeaguesFeature");
                this.DismissSelf();
                return;
            }

            if (leaguesFeature.interval == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: LeaguesFeature has no current interval");
                this.DismissSelf();
                return;

            }

            // The current interval id is passed one higher, so id 5 is passed as 6.
            this.buttonLabel.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(NewIntervalButtonKey, new object[]
            {
                    leaguesFeature.interval.intervalId + 1
            });
            this.tableView.dataSource = this.currentWeekSource;

            // Can only compare intervals sequentially for the immediately previous interval
            if (this.oldInterval != null && leaguesFeature.interval.intervalId - 1 == this.oldInterval.intervalId)
            {
                // With a current id of 5, an old interval of id 4 is passed on; if week 4 had no
                // stats and the old interval is week 3, the source gets null instead.
                this.currentWeekSource.SetInterval(this.oldInterval);
            }
            else
            {
                this.currentWeekSource.SetInterval(null);
            }

            // HEADING
            if (this.oldInterval == null)
            {
                this.heading.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(MaintainedHeading, new object[]
                {
                });
            }
            else
            {
                // Same tier choice as UserWasNotDemoted; a smaller old tier means promotion, a
                // larger one demotion, equal means maintained.
                int intervalPromotion = this.newInterval != null ? this.newInterval.tier : leaguesFeature.targetTier;
                if (this.oldInterval.tier < intervalPromotion)
                {
                    this.heading.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(PromotionHeading, new object[]
                    {
                    });
                }
                else
                {
                    if (this.oldInterval.tier > intervalPromotion)
                    {
                        this.heading.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(DemotionHeading, new object[]
                        {
                        });
                    }
                    else
                    {
                        this.heading.text = global::Wellezo.Casino.Utility.ExtensionMethods.ZLocalize(MaintainedHeading, new object[]
                        {
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Final step of the flow, reached from State_Close.
        /// </summary>
        private void FinishNewIntervalFlow()
        {
            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: FinishNewIntervalFlow called with no loaded LeaguesFeature");
                this.DismissSelf();
                return;
            }

            // Marks the current interval as viewed on the feature before the container refreshes.
            leaguesFeature.UpdateLastViewedInterval();
            this.RefreshContainer();
        }

        /// <summary>
        /// Takes both weeks from seasonProgress, keyed by interval id, and fills their tier
        /// widgets; the view becomes usable only if an earlier week with stats exists.
        /// </summary>
        private void OnLeaguesFeatureInitialized(global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature)
        {
            if (leaguesFeature.interval == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: LeaguesFeature has no current interval");
                this.DismissSelf();
                return;
            }

            if (leaguesFeature.seasonProgress == null || leaguesFeature.seasonProgress.Count == 0)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: LeaguesFeature has no season progress history");
                this.DismissSelf();
                return;
            }

            // New Interval
            if (leaguesFeature.seasonProgress.ContainsKey(leaguesFeature.interval.intervalId))
            {
                this.newInterval = leaguesFeature.seasonProgress[leaguesFeature.interval.intervalId];
                // The new week's badge uses its stored tier, or targetTier when there is no entry.
                this.SetupTierDescriptor(leaguesFeature, this.newWeekTier, this.newInterval.tier);
            }
            else
            {
                this.newInterval = null;
                this.SetupTierDescriptor(leaguesFeature, this.newWeekTier, leaguesFeature.targetTier);
            }

            // Old Interval
            for (int i = leaguesFeature.interval.intervalId - 1; i >= 0; --i)
            {
                // Walks back from the previous id toward 0 and keeps the first stored week whose
                // statsExist flag is set: with current id 5 and week 4 missing or without stats,
                // week 3 is tried next.
                if (leaguesFeature.seasonProgress.ContainsKey(i))
                {
                    global::Wellezo.Poker.Features.Leagues.PlayerIntervalStats s = leaguesFeature.seasonProgress[i];
                    if (s.statsExist)
                    {
                        this.oldInterval = leaguesFeature.seasonProgress[i];
                        this.SetupTierDescriptor(leaguesFeature, this.oldWeekTier, this.oldInterval.tier);
                        break;
                    }
                }
            }

            if (this.oldInterval != null)
            {
                this.isInitialized = true;
                this.SetupOldIntervalDisplay();
            }
            else
            {
                // With no earlier week there is nothing to compare against, so the view closes.
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Warning("NewIntervalView: Unable to find a previous interval to compare against");
                this.DismissSelf();
            }
        }

        private void OnLeaguesFeatureFailed()
        {
            global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: Unable to get a reference to the leagues feature");
            this.DismissSelf();
        }

        /// <summary>
        /// Fills one badge; the label and colour are set at once, while the icon may wait on an
        /// asynchronous atlas load.
        /// </summary>
        private void SetupTierDescriptor(global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature, TierDescriptor tierDescriptor, int subTier)
        {
            // Rejects -1 and any index at or past subTiers.Count before subTiers is indexed
            // further down.
            if (subTier == -1 || subTier >= leaguesFeature.subTiers.Count)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("NewIntervalView: SetupTierDescriptor called with an invalid tier={0}", subTier);
                this.DismissSelf();
                return;
            }

            global::Wellezo.Poker.Features.Leagues.LeaguesFeature.BadgeImageData imageData = leaguesFeature.GetImageForSubTier(false, subTier);
            // A missing image returns before the label and background are set, so they keep their
            // previous values.
            if (imageData == null)
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("Badge image data for subtier={0} is null", subTier);
                return;
            }

            // A new atlas instance is requested only when the icon has no atlas or one with a
            // different name; otherwise only the sprite name changes.
            if (tierDescriptor.tierIcon.atlas == null || tierDescriptor.tierIcon.atlas.name != imageData.atlas)
            {
                // The instance is parented under this view's transform, and this view is passed as
                // requester, the same value OnDestroy gives to RemovePrefabRequest.
                global::Wellezo.Casino.Unity.BehaviorSingleton<global::Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.instance.RequestInstance(this, imageData.atlas, this.transform, delegate (global::UnityEngine.GameObject prefab)
                {
                    if (prefab == null)
                    {
                        global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("Badge atlas={0} could not be loaded", imageData.atlas);
                        return;
                    }

                    global::UIAtlas prefabAtlas = prefab.GetComponent<global::UIAtlas>();
                    if (prefabAtlas == null)
                    {
                        global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("Could not find atlas component on badge atlas prefab={0}", prefab.name);
                        // An instance without a UIAtlas component is returned to the pool at once.
                        global::Wellezo.Casino.Unity.BehaviorSingleton<global::Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.instance.Recycle(prefab);

                        return;
                    }

                    // Stored so OnDestroy can recycle it; atlas and sprite are assigned together
                    // once the load succeeds.
                    this.badgeImageAtlasPrefab = prefab;
                    tierDescriptor.tierIcon.atlas = prefabAtlas;
                    tierDescriptor.tierIcon.spriteName = imageData.sprite;
                });
            }
            else
            {
                tierDescriptor.tierIcon.spriteName = imageData.sprite;
            }

            global::Wellezo.Poker.Features.Leagues.LeaguesSubTierData subTierData = leaguesFeature.subTiers[subTier];
            tierDescriptor.tierLabel.text = subTierData.displayName;
            // Set whether or not the icon atlas has finished loading.
            tierDescriptor.tierBackground.color = global::Wellezo.Casino.Unity.ConversionExtensionMethods.ToColor(subTierData.tierColor);
        }

        /// <summary>
        /// Sends one counter per flow step with fixed planet, galaxy and object id and an empty
        /// location; phylum and genus name the step, such as new_week and click. The tier family
        /// comes from the feature, and without a cached feature the call goes to
        /// FailedToMakeZTrackCall with a null family.
        /// </summary>
        private void TrackNewIntervalStat(string phylum, string genus)
        {
            bool failedToMakeCall = false;
            string galaxy = "new_week_flow";
            string starSystem = null;
            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature != null)
            {
                starSystem = leaguesFeature.tierAsZtrackFamily;
            }
            else
            {
                failedToMakeCall = true;
            }

            string planet = "leagues";
            string objectID = "1";
            string location = string.Empty;

            // track counter
            if (failedToMakeCall)
            {
                global::Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.FailedToMakeZTrackCall(planet, objectID, galaxy, phylum, location, starSystem, genus, null);
            }
            else
            {
                global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper>.instance.AppendCounter(planet, objectID, galaxy, phylum, location, starSystem, genus, null);
            }
        }

        /// <summary>
        /// Sets currentState before calling the entry method, so OnButtonPressed already ignores
        /// presses while the fade-out animation runs.
        /// </summary>
        private void HandleStateChange()
        {
            switch (currentState)
            {
                case ControllerState.DisplayOldWeek:
                    currentState = NewIntervalView.ControllerState.FadeOutOldWeek;
                    State_FadeOutOldWeek();
                    break;
                case ControllerState.FadeOutOldWeek:
                    currentState = NewIntervalView.ControllerState.FadeInNewWeek;
                    State_FadeInNewWeek();
                    break;
                case ControllerState.FadeInNewWeek:
                    currentState = NewIntervalView.ControllerState.Close;
                    State_Close();
                    break;
            }
        }

        /// <summary>
        /// Hides the reward effects, shows the old tier and sets the AnimatedAlpha of the old icon,
        /// label and background to 1 so they start fully visible; each of those objects needs that
        /// component.
        /// </summary>
        private void State_DisplayOldWeek()
        {
            global::Wellezo.Casino.Utility.CasinoUtility.SetActiveRecursively(this.rewardsFXObject, false);
            this.tierOldObject.SetActive(true);
            this.TrackNewIntervalStat("previous_week", "view");

            // Initialize animation settings.
            global::Wellezo.Casino.Utility.CasinoUtility.SetAnimationSettings(this.animComponent, NewWeekTierSwap, global::UnityEngine.WrapMode.Default, global::UnityEngine.AnimationBlendMode.Blend, 1.0f, 0);
            global::Wellezo.Casino.Utility.CasinoUtility.SetAnimationSettings(this.animComponent, NewWeekTextSwap, global::UnityEngine.WrapMode.Default, global::UnityEngine.AnimationBlendMode.Blend, 1.0f, 1);

            AnimatedAlpha iconsAlpha = this.oldIconObject.GetComponent<AnimatedAlpha>();
            iconsAlpha.alpha = 1.0f;
            iconsAlpha = this.oldLabelObject.GetComponent<AnimatedAlpha>();
            iconsAlpha.alpha = 1.0f;
            iconsAlpha = this.oldBGObject.GetComponent<AnimatedAlpha>();
            iconsAlpha.alpha = 1.0f;
        }

        /// <summary>
        /// Starts both clips and a coroutine that moves on to FadeInNewWeek once playback ends, and
        /// turns on the glow effect.
        /// </summary>
        private void State_FadeOutOldWeek()
        {
            this.TrackNewIntervalStat("new_week", "click");
            // Declining swap animation:
            this.animComponent.Play(NewWeekTierSwap, global::UnityEngine.PlayMode.StopSameLayer);
            this.StartCoroutine(this.WaitForAnimation(this.animComponent));

            global::Wellezo.Casino.Utility.CasinoUtility.SetActiveRecursively(this.glowFXObject, true);

            this.animComponent.Play(NewWeekTextSwap, global::UnityEngine.PlayMode.StopSameLayer);
        }


        /// <summary>
        /// Yields at least one frame before testing isPlaying, which covers every clip on the
        /// component, so the wait lasts until both the tier swap and the text swap have stopped.
        /// </summary>
        private System.Collections.IEnumerator WaitForAnimation(global::UnityEngine.Animation anim)
        {
            do
            {
                yield return null;
            } while (anim.isPlaying);

            this.animComponent.Stop(NewWeekTierSwap);
            // Moves from FadeOutOldWeek to FadeInNewWeek without a button press.
            this.HandleStateChange();
        }

        /// <summary>
        /// Fills the new week's heading, button and table, replays the text swap with changed
        /// settings and, unless the user was demoted, turns on the reward effects and plays the win
        /// sound.
        /// </summary>
        private void State_FadeInNewWeek()
        {
            this.TrackNewIntervalStat("new_week", "view");
            this.SetupNewIntervalDisplay();

            // Evaluated after the setup; it may itself dismiss the view if the feature or old
            // interval is gone, and then returns false.
            bool bNotDemoted = this.UserWasNotDemoted();
            // Incline swap animation:
            global::Wellezo.Casino.Utility.CasinoUtility.SetAnimationSettings(this.animComponent, NewWeekTextSwap, global::UnityEngine.WrapMode.Default, global::UnityEngine.AnimationBlendMode.Blend, -1.0f, 1);
            global::Wellezo.Casino.Utility.CasinoUtility.SetAnimationTime(this.animComponent, NewWeekTextSwap, 1.0f, true);
            this.animComponent.Play(NewWeekTextSwap, global::UnityEngine.PlayMode.StopSameLayer);

            //trigger fx
            if (bNotDemoted)
            {
                global::Wellezo.Casino.Utility.CasinoUtility.SetActiveRecursively(this.rewardsFXObject, true);
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(ChipWinMusic);
            }
        }

        /// <summary>
        /// Tracks the confirm press and ends the flow; the state stays Close afterwards.
        /// </summary>
        private void State_Close()
        {
            this.TrackNewIntervalStat("confirm", "click");
            this.FinishNewIntervalFlow();
        }
    }
}
