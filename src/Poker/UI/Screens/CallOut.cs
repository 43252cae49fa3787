using UnityEngine;
using System;
using Wellezo.Casino;
using Wellezo.Casino.Chat;
using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features;
using Wellezo.Poker.Features.Chat;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.Features.TableMessager;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.Unity.Table;
using Wellezo.Poker.Unity.Table.PlayerChiclet;

namespace Wellezo.Poker.UI.Screens
{
	/// <summary>
	/// Shows at most one of three banners: the normal banner (turn to act or a win), the high-hand
	/// banner, or the detailed win banner. Every table state machine event re-derives which one
	/// from the table model.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class CallOut : Behavior, Casino.StateMachine.IEventListener
	{
		enum State
		{
			Show_Nothing,
			Show_NormalBannerAction,
			Show_NormalBannerWin,
			Show_HighHandBannerWin,
		}
		
		const string AllInOrFold = "blackbar.allinorfold";
		const string CheckOrBet = "blackbar.checkorbet";
		const string CallOrRaise = "blackbar.callorraise";
		const string BannerFadeAnimation = "CalloutFadeIn";
		
		[SerializeField][RequireField] GameObject normalBannerObject;
		[Tooltip("Label for user's turn to act and normal wins")]
		[SerializeField][RequireField] UILabel normalWinLabel;
		[SerializeField][RequireField] UnityEngine.Font normalWinLabelFont;
		[SerializeField] int normalWinLabelSize;
		[SerializeField][RequireField] UnityEngine.Font normalActionLabelFont;
		[SerializeField] int normalActionLabelSize;
		
		[SerializeField][RequireField] GameObject highHandBannerObject;
		[SerializeField][RequireField] DetailedWinBanner detailedWinBanner;
		[Tooltip("Label for when a player wins with a high hand")]
		[SerializeField][RequireField] UILabel highHandWinLabel;
		[Tooltip("Prefab loader that will instantiate a prefab with WinAnimation")]
		[SerializeField][RequireField] PrefabLoaderDependency highHandWinAnimationLoader;
		WinAnimation highHandWinAnimation;
		
		[SerializeField][RequireField] Animation animComponent;
		
		float animationBlendTime = 0.3f;
		
		PokerHand winningHand = null;
		string winnerHandDescription = string.Empty;
		ICancelable tableMessengerFeatureRequest = EmptyCancelable.Instance;
		float actionBannerOffsetY = 90f;
		
		State currentState = State.Show_Nothing;
		ICancelable handClarityFeatureRequest = EmptyCancelable.Instance;
		
		Vector3 normalWinBannerLocalPosition;
		Vector3 normalBannerActionLocalPosition;
		bool useDetailedWinBanner = false;
		bool showKickerCardInfo = false;
		
		void Start()
		{
			this.highHandWinAnimationLoader.PrefabCreated += OnHighHandWinAnimationLoaded;
			
			this.animComponent = GetComponent<Animation>();
			AssertTrue(null != animComponent, "CallOut.Start encountered missing Animation component on game object={0}", this.gameObject.name);

			tableMessengerFeatureRequest = CasinoApp.instance.features.Request<TableMessagerFeature>(OnTableMessagerFeatureInitialized, false);
			handClarityFeatureRequest = CasinoApp.instance.features.Request<HandClarityFeature>(OnHandClarityFeatureInitialized, false);			

			// The action banner sits 90 units above the win banner's scene position. For example,
			// with the banner placed at y = -200, wins show at -200 and turn prompts at -110. This
			// must be read before any show call moves the object.
			normalWinBannerLocalPosition = normalBannerObject.transform.localPosition;
			Vector3 tmp = normalWinBannerLocalPosition;
			tmp.y += actionBannerOffsetY;
			normalBannerActionLocalPosition = tmp;

			normalWinLabel.text = string.Empty;
			highHandWinLabel.text = string.Empty;
			
			// Each hide call plays the shared fade clip in reverse, so all banners start hidden.
			ShowNormalBanner(false);
			ShowHighHandBanner(false);
			ShowDetailedWinBanner(false);
		}
		
		void OnHighHandWinAnimationLoaded(GameObject prefabInstance)
		{
			if (null == prefabInstance)
			{
				Casino.Singleton<Log>.instance.Error("OnHighHandWinAnimationLoaded: prefabInstance is null");
				return;
			}
			
			WinAnimation winAnimation = prefabInstance.GetComponent<WinAnimation>();
			if (null == winAnimation)
			{
				Casino.Singleton<Log>.instance.Error("OnHighHandWinAnimationLoaded: no WinAnimation on prefab name={0}", prefabInstance.name);
				return;
			}
			
			highHandWinAnimation = winAnimation;
		}
		
		#region Casino.Unity.Behavior Overrides 
		
		/// <summary>
		/// The subscription follows the active state. OnDisplayStateChanged deactivates this object
		/// while the table messenger is displayed, so no events arrive then.
		/// </summary>
		void OnEnable()
		{
			var tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (null == tableFeature || null == tableFeature.tableStateMachine)
			{
				Casino.Singleton<Log>.instance.Error("CallOut.OnEnable could not subscribe to table game events");
				return;
			}
			
			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}
		
		void OnDisable()
		{
			var tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (null != tableFeature && null != tableFeature.tableStateMachine)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}
		
		void OnDestroy()
		{
			this.highHandWinAnimationLoader.PrefabCreated -= OnHighHandWinAnimationLoaded;
			
			TableMessagerFeature tmf = CasinoApp.instance.features.GetCached<TableMessagerFeature>();
			if (tmf != null)
			{
				tmf.DisplayStateChanged -= OnDisplayStateChanged;
			}
			
			tableMessengerFeatureRequest.Cancel();
			if (null != handClarityFeatureRequest)
			{
				handClarityFeatureRequest.Cancel();
			}
		}
		
		#endregion Casino.Unity.Behavior Overrides
		
		#region Feature Initialization 
		
		void OnTableMessagerFeatureInitialized(TableMessagerFeature tableMessagerFeature)
		{
			// Removing the handler first keeps it attached only once, even if the initialization
			// callback runs more than once.
			tableMessagerFeature.DisplayStateChanged -= OnDisplayStateChanged;
			tableMessagerFeature.DisplayStateChanged += OnDisplayStateChanged;
		}
		
		/// <summary>
		/// Both flags stay false until this feature initializes, so earlier wins use the normal and
		/// high-hand banners.
		/// </summary>
		void OnHandClarityFeatureInitialized(HandClarityFeature handClarityFeature)
		{
			this.useDetailedWinBanner = handClarityFeature.showWinBanner();
			this.showKickerCardInfo = handClarityFeature.showWinKickerBanner();
		}
		
		#endregion Feature Initialization

		#region Game Events

		/// <summary>
		/// This is a state machine event handler
		/// </summary>
		public void OnGameEvent(string eventName, CheckableDictionary data)
		{

			// The event name and data are ignored. Every event triggers a full re-evaluation,
			// which returns early when nothing changed.
			UpdateState();
		}
		
		/*
		 * There are some things which we need to keep in mind for this state machine. These are
		 * 
		 * 1) The Hand Clarity model may be null. We so far do not have a null handler object
		 * which when used will always return the same default values. For now the way to 
		 * handle the null case has been to check for null every time and pick one of the
		 * Unity Lever values. We should add a null handler object so that the default value
		 * returned in the null case doesn't requiring duplicating lookups for Levers
		 * in each class
		 * 
		 * 2) Since hand clarity was introduced there is a call to ShowWinBanner()
		 * which can return false indicating the banner shouldn't be shown. This is different
		 * from all other classes where we need to check for this information, since it is based
		 * on what the server returns instead of the client sending different events. We have to
		 * be careful when returning false so that we don't end up hiding the Callout when another
		 * class causes the Callout to be shown. ShowDetailedWinBanner() needs a false check so
		 * that we can get proper lever values.
		 * 
		 * 3) We have to keep updating the UpdateState() function to make sure the new winnerHandDescription
		 * value gets reflected in the TFT or normal win banner. There may be scenarios where winning
		 * hands are improved but no banner got showbed initially.
		 */ 
		void UpdateState()
		{
			// DetermineState clears winnerHandDescription and GetWinType overwrites winningHand,
			// so the previous values must be read before the call.
			string oldWinnerHandDescription = winnerHandDescription;
			PokerHand oldWinningHand = winningHand;
			
			State newState = DetermineState();
			// Even when the state is unchanged, the banner is redrawn if a new non-empty hand
			// description arrives. It is also redrawn if the detailed banner is in use and the
			// winning hand compares differently from before.
			if (newState == currentState)
			{
				if (string.IsNullOrEmpty(winnerHandDescription) || oldWinnerHandDescription == winnerHandDescription)
				{
					if (null == winningHand || !useDetailedWinBanner || winningHand.CompareTo(oldWinningHand) == 0)
					{
						return;
					}
				}
			}
			
			// Set this before the switch, because ShowNormalBanner and ShowHighHandBanner pick
			// their label text from currentState.
			currentState = newState;
			
			switch (currentState)
			{
			case State.Show_Nothing:
				ShowNormalBanner(false);
				ShowHighHandBanner(false);
				ShowDetailedWinBanner(false);
				break;
				
			case State.Show_NormalBannerAction:
				// ShowNormalBanner(true) hides the high-hand and detailed banners itself.
				ShowNormalBanner(true);
				break;
				
			case State.Show_NormalBannerWin:
				/*
				 * Fix for cases where winning hand descriptions could come after banner has been shown.
				 * For now, this should be fine since UpdateState() will not get called multiple times once
				 * the winning hand has been resolved (winningHand will be non-null).
				 * 
				 * Also if we are showing possible hand strings inside DetailedWinBanner we only show the Normal
				 * Banner when hand data hasn't come from the server, after that the flow remains the same.
				 */ 
				if (useDetailedWinBanner)
				{
					ShowDetailedWinBanner(true);
				}
				else
				{
					ShowNormalBanner(true);
				}
				break;
				
			case State.Show_HighHandBannerWin:
				
				/*
				 * Same fix in Normal Win Banner case. Fix when hand data comes from the server. No need to cache
				 * state here. This is the same flow as earlier.
				 */ 
				if (useDetailedWinBanner)
				{
					ShowDetailedWinBanner(true);
				}
				else
				{
					ShowHighHandBanner(true);
				}
				break;
				
			default:
				Casino.Singleton<Log>.instance.Error("Callout.UpdateState encountered unhandled state={0}, ignoring", currentState);
				break;
			}
		}
		
		State DetermineState()
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (null == tableFeature || null == tableFeature.table)
			{
				return State.Show_Nothing;
			}
			
			PokerTableModel table = tableFeature.table;
			// Precedence is a high-hand win, then any other win, then the user's action prompt,
			// then nothing.
			State state = State.Show_Nothing;
			if (ShouldShowActionBanner(table))
			{
				state = State.Show_NormalBannerAction;
			}

			// winner hand description may come up after the banner shows.  We need to clear it
			// for every client decision to show the banner
			// for every server decision there is no need to clear it last time server gave some valid value 
			winnerHandDescription = string.Empty;

			//Identify if there are any winners and what type of banner should be shown
			WinAnimationProcessor.WinAnimationType winType = GetWinType(table);
			if (winType != WinAnimationProcessor.WinAnimationType.None)
			{
				// at showdown we show high hand win, either high hand or the detailed win banner the winner 
				if (winType == WinAnimationProcessor.WinAnimationType.HighHand)
				{
					state = State.Show_HighHandBannerWin;
				}
				else
				{
					state = State.Show_NormalBannerWin;
				}
			}
			
			return state;
		}
		
		bool ShouldShowActionBanner(PokerTableModel table)
		{
			/*
			 * Users whose tables stack is zero should not show the CallOut 
			 * Post-showdown there is no need to show the CallOut
			 * 
			 * When we show the CallOut for the user seat, we show it only when the user has not performed any action
			 * instead of what the server tells us
			 */
			return (null != table.UserPlayer) && (table.UserPlayer.tableStack > 0) &&
				   table.isHandInProgress && table.isUserSeatWithAction && !table.hasUserPerformedActionOnClient;
		}

		WinAnimationProcessor.WinAnimationType GetWinType(PokerTableModel table)
		{
			// A null table returns None without touching winningHand or winnerHandDescription.
			if (null == table)
			{
				return WinAnimationProcessor.WinAnimationType.None;
			}

			WinAnimationProcessor.WinAnimationType best = WinAnimationProcessor.WinAnimationType.None;

			// grab the first winner, to get the winner's winning card for showing the FT
			if (null != table.winnerList && 0 < table.winnerList.Count)
			{
				// The banner hand and text always come from the first winner, even when a later
				// winner decides the banner type. With no winners, the previous winningHand is
				// kept.
				winningHand = table.winnerList[0].pokerHand;
				winnerHandDescription = table.winnerList[0].GetLocalHandDescription();

				// Fix for cases where there are multiple winners but the Detailed Winner Banner has only
				// 1 winner. In the past, if we had 2 winners (for example), with
				// 1.) WinAnimationProcessor.WinAnimationType = HighHand
				// 2.) WinAnimationProcessor.WinAnimationType = RegularWin
				// the way we handled this was in the way of HighHand wins only and other wins were ignored.
				// 
				// Now if that win also happens to be the Detailed win, that means that detailed win banner isn't
				// shown for that user. This meant that wins like straights (assuming higher than the highhand level)
				// were being ignored.
				WinAnimationProcessor.WinAnimationType curWin = WinAnimationProcessor.WinAnimationType.None;
				// The result is the last non-None type seen, except that HighHand stops the loop.
				// For example, [RegularWin, HighHand] and [HighHand, RegularWin] both give
				// HighHand, while [RegularWin, None] gives RegularWin.
				foreach (var winner in table.winnerList)
				{
					curWin = WinAnimationProcessor.GetWinTypeForShowdown(winner);
					if (curWin != WinAnimationProcessor.WinAnimationType.None)
					{
						best = curWin;

						if (best == WinAnimationProcessor.WinAnimationType.HighHand)
						{
							break;
						}
					}
				}
			}
			
			return best;
		}
		
		void OnDisplayStateChanged(bool isDisplayed)
		{
			// This is the inverse of the messenger: the callout is shown while the messenger is
			// hidden. Deactivation runs OnDisable and unsubscribes. Reactivation resubscribes in
			// OnEnable, and UpdateState then catches up on events missed while inactive.
			gameObject.SetActive(!isDisplayed);
			if (gameObject.activeSelf)
			{
				UpdateState();
			}
		}
		
		public void UpdateActionText()
		{
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			AssertTrue(null != tableFeature, "PokerTableFeature was null", "feature", "PokerTable", "table");
			AssertTrue(null != tableFeature.table, "tableFeature.table was null", "feature", "PokerTable", "table");
			
			PlayerData user = tableFeature.table.UserPlayer;
			if (null == user)
			{
				Casino.Singleton<Log>.instance.Error("CallOut.UpdateActionText encountered invalid user player instance");
				return;
			}
			
			string actionType = string.Empty;
			long amount = 0;
			
			// amount stays 0 when the user cannot call, which gives the check-or-bet prompt with
			// no amount.
			if (tableFeature.table.canCall)
			{
				amount = tableFeature.table.callAmount;
				
				// A call that costs the whole stack or more becomes all-in-or-fold. For example,
				// callAmount 500 with tableStack 400 shows the 500 figure with the all-in text.
				if (amount >= user.tableStack)
				{
					actionType = AllInOrFold;
				}
				else
				{
					actionType = CallOrRaise;
				}
			}
			else
			{
				actionType = CheckOrBet;
			}
			
			// A callable amount of 0 also uses the text without an amount.
			if (amount > 0)
			{
				normalWinLabel.text = actionType.ZLocalize(StringFormatUtility.FormatLongForShortCurrency(amount, true));
			}
			else
			{
				normalWinLabel.text = actionType.ZLocalize();
			}
		}
		
		void ShowNormalBanner(bool show)
		{
			// Hiding plays the shared fade clip backward, starting from time 1 at speed -1.
			// Showing plays it forward, starting from 0 at speed 1.
			float fromF = 1.0f;
			float toF = -1f;
			
			if (show)
			{
				// Hide the other banners first. All three banners drive the same
				// BannerFadeAnimation clip, and the last speed and time written decide the fade,
				// so the forward settings below must come after these calls. The hide paths call
				// no other banner method, so the mutual calls stop after one level.
				ShowHighHandBanner(false);
				ShowDetailedWinBanner(false);
				
				fromF = 0.0f;
				toF = 1.0f;
				
				if (currentState == State.Show_NormalBannerAction)
				{
					UpdateActionText();
					normalWinLabel.SetFontAndSize(normalActionLabelFont, normalActionLabelSize);
					normalBannerObject.transform.localPosition = normalBannerActionLocalPosition;
				}
				else if (currentState == State.Show_NormalBannerWin)
				{
					normalWinLabel.text = winnerHandDescription;
					normalWinLabel.SetFontAndSize(normalWinLabelFont, normalWinLabelSize); 
					normalBannerObject.transform.localPosition = normalWinBannerLocalPosition;
				}
			}
			
			normalBannerObject.SetActive(show);
			CasinoUtility.SetAnimationSpeed(animComponent, BannerFadeAnimation, toF);
			CasinoUtility.SetAnimationTime(animComponent, BannerFadeAnimation, fromF, true);
			animComponent.CrossFade(BannerFadeAnimation, animationBlendTime);
		}
		
		void ShowHighHandBanner(bool show)
		{
			float fromF = 1.0f;
			float toF = -1f;
			
			if (show)
			{
				ShowNormalBanner(false);	
				
				fromF = 0.0f;
				toF = 1.0f;
				
				if (currentState == State.Show_NormalBannerWin)
				{
					normalWinLabel.text = winnerHandDescription;
				}
				else
				{
					highHandWinLabel.text = winnerHandDescription;
				}
			}
			
			highHandBannerObject.SetActive(show);

			// highHandWinAnimation is null until the loader delivers a valid instance, and until
			// then the banner shows without the animation.
			if ((null != highHandWinAnimation))
			{
				if (show)
				{
					highHandWinAnimation.Play();
				}
				else
				{
					highHandWinAnimation.Stop();
				}
			}
			
			CasinoUtility.SetAnimationSpeed(animComponent, BannerFadeAnimation, toF);
			CasinoUtility.SetAnimationTime(animComponent, BannerFadeAnimation, fromF, true);
			animComponent.CrossFade(BannerFadeAnimation, animationBlendTime);
		}

		void ShowDetailedWinBanner(bool show)
		{
			float fromF = 1.0f;
			float toF = -1f;
			
			if (show)
			{
				ShowNormalBanner(false);
				
				fromF = 0.0f;
				toF = 1.0f;

				/*
				 * Set winner hand description on DetailedWinBanner and show it.
				 */ 
				this.detailedWinBanner.ShowWinDescription(this.showKickerCardInfo);
			}
			
			this.detailedWinBanner.gameObject.SetActive(show);
			CasinoUtility.SetAnimationSpeed(animComponent, BannerFadeAnimation, toF);
			CasinoUtility.SetAnimationTime(animComponent, BannerFadeAnimation, fromF, true);
			animComponent.CrossFade(BannerFadeAnimation, animationBlendTime);
		}

		#endregion Game Events
	}
}
