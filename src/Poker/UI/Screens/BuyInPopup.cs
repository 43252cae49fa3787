/*
 * Lets a player choose how many chips to bring to a poker seat, or leave to buy chips or pick
 * another table. Start reads the cached table feature and its config, sets the labels and the
 * starting amount, and listens for slider changes. Every frame, Update refreshes the amount label
 * and schedules a next-frame switch between the buy-in button and the buy-chips button. Each
 * button handler sends tracking and may set a flag. It then dismisses the popup, and OnDismissed
 * turns the flag into a result code.
 */
#define CASINO_LOG
using System;
using UnityEngine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.UI.Payments;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using Wellezo.Casino;

namespace Wellezo.Poker.UI.Screens
{
	public class BuyInPopup : Popup
	{
		/// <summary>
		/// Result codes passed in PopupDismissedEventArgs; any other exit reports -1.
		/// </summary>
		public const int DismissedByBuyIn = 2;
		public const int DismissedByBuyChips = 1;
		
		/// <summary>
		/// Lever giving the turn time limit that separates "normal" tables from "fast" ones in
		/// tracking; it defaults to 20 seconds.
		/// </summary>
		private const string TableSpeedThresholdKey = "feature.UnifiedClient.tableSpeedThresholdSeconds";

		public BuyInSlider buyInSlider;
		public GameObject newTableButton;
		public GameObject buttonLeftAnchor;
		public GameObject buttonCenterAnchor;
		public GameObject buttonRightAnchor;
		public GameObject tableFullTitleLabel;
		public UIButton buyInButton;
		public UIButton buyChipsButton;
		public UILabel tableFullSubTitleLabel;
		public UILabel buyInTitleLabel;
		public UILabel buyInAmountLabel; // current buy in amount text
		public UILabel minBuyInLabel;    // min buy in amount text
		public UILabel maxBuyInLabel;    // max buy in amount text
		public UILabel accountBalanceLabel; //player bank roll text
		/// <summary>
		/// Set in Start and replaced by slider events. Update, the button toggle and OnBuyInClick
		/// all read it.
		/// </summary>
		public long buyInAmount;
		/// <summary>
		/// Passed to feature.BuyIn; nothing in this class assigns it.
		/// </summary>
		public int seatNumber;
		/// <summary>
		/// Read only when the popup is displayed, to choose between the table-full layout and the
		/// normal layout.
		/// </summary>
		public bool showTableFull = false;
		/// <summary>
		/// Read once from totalChips in Start and never refreshed, so the buttons compare against
		/// the balance at open time.
		/// </summary>
		private long userBalance; //player bank roll amt
		private float valueDelta;
		private float defaultValueDelta;

		private bool isDismissedByBuyIn = false;
		private bool isDismissedByBuyChips = false;
		public BuyInPopup()
			: base()
		{}

		public void Awake()
		{
			Behavior.AssertTrue(null != buyInTitleLabel, "this.buyInTitleLabel was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != tableFullTitleLabel, "this.tableFullTitleLabel was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != tableFullSubTitleLabel, "this.tableFullSubTitleLabel was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != newTableButton, "this.newTableButton was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != buttonLeftAnchor, "this.buttonLeftAnchor was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != buttonCenterAnchor, "this.buttonCenterAnchor was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != buttonRightAnchor, "this.buttonRightAnchor was null",
				"BuyIn", "popup", "table");
			Behavior.AssertTrue(null != buyInSlider, "this.butInSlider was null",
				"BuyIn","popup","table");

            Behavior.AssertTrue(buyInButton != null, "this.buyInButton was null",
				"BuyIn","popup","table");
            Behavior.AssertTrue(buyInButton.gameObject != null, "this.buyInButton.gameObject was null",
				"BuyIn", "popup", "table");

            Behavior.AssertTrue(buyChipsButton != null, "this.buyChipsButton was null",
				"BuyIn","popup","table");
            Behavior.AssertTrue(buyChipsButton.gameObject != null, "this.buyChipsButton.gameObject was null",
				"BuyIn", "popup", "table");
        }

        public override void Start()
		{
			PokerApp app = PokerApp.instance;

			PokerTableFeature feature = app.features.GetCached<PokerTableFeature>("PokerTableFeature");
			Behavior.AssertTrue(feature != null, "Failed to get loaded feature PokerTableFeature",
				"PokerTable", "table", "feature", "BuyIn", "popup");

			// Without a table or config, the popup logs an error and destroys itself before
			// base.Start, so it is never set up.
			if(feature.table == null)
			{
				Log.instance.Error("PokerTableModel is null in PokerApp");
				GameObject.Destroy(gameObject);
				return;
			}

			TableConfiguration config = feature.table.config;
			if(config == null)
			{
				Log.instance.Error("TableConfiguration is null in PokerApp");
				GameObject.Destroy(gameObject);
				return;
			}

			// A minimum above the maximum leaves no valid range, so the player is seated at the
			// minimum without seeing the popup. For example, min 5000 and max 2000 buys in 5000.
			if (config.minimumBuyIn > config.maximumBuyIn)
			{
				feature.BuyIn(seatNumber, config.minimumBuyIn);
				GameObject.Destroy(gameObject);
				return;
			}

			base.Start ();

			userBalance = (long)(app.user.userData as PokerUserData).totalChips;
			SetBankRollText(userBalance);

			minBuyInLabel.text = StringFormatUtility.FormatLongForShortCurrency(config.minimumBuyIn, true);
			maxBuyInLabel.text = StringFormatUtility.FormatLongForShortCurrency(config.maximumBuyIn, true);

			// The starting amount is capped by both the table maximum and the bankroll, but never
			// starts below the table minimum. For
			// example, a maximum of 10000 with a balance of 4000 starts at 4000.
			buyInAmount = Math.Max(config.minimumBuyIn, Math.Min(config.maximumBuyIn, userBalance));
			buyInSlider.BuyInAmountChanged += OnNewBuyInAmount;
		}

		/// <summary>
		/// Both buy buttons share the center anchor, because only one of them is active at a time.
		/// </summary>
		void ConfigBuyInNormal()
		{
			buyInTitleLabel.gameObject.SetActive(true);          
			tableFullTitleLabel.gameObject.SetActive(false);
			tableFullSubTitleLabel.gameObject.SetActive(false);
			newTableButton.SetActive(false);
			buyInButton.transform.position = buttonCenterAnchor.transform.position;
			buyChipsButton.transform.position = buttonCenterAnchor.transform.position;
		}

		/// <summary>
		/// The new table button takes the left anchor and whichever buy button is active sits on
		/// the right.
		/// </summary>
		void ConfigBuyInTableFull()
		{
			buyInTitleLabel.gameObject.SetActive(false);          
			tableFullTitleLabel.gameObject.SetActive(true);         
			tableFullSubTitleLabel.gameObject.SetActive(true);          
			newTableButton.SetActive(true);
			buyInButton.transform.position = buttonRightAnchor.transform.position;
			buyChipsButton.transform.position = buttonRightAnchor.transform.position;
			newTableButton.transform.position = buttonLeftAnchor.transform.position;
		}
		/// <summary>
		/// Cancelling this popup's CasinoUtility invocations drops any pending next-frame toggle
		/// queued by SetBuyButtonState.
		/// </summary>
		public override void OnDestroy()
		{
			buyInSlider.BuyInAmountChanged -= OnNewBuyInAmount;
			base.OnDestroy();
            StopCoroutine("ChangeValue");
            CasinoUtility.CancelInvokeByRequester(this);
		}

		void SetBuyButtonState()
		{ 
            // Deferred one frame; because Update calls this every frame, one toggle is queued per
            // frame.
            CasinoUtility.InvokeOnNextFrame(this, delegate ()
            {
				// An amount above the balance shows Buy Chips instead. For example, min 1000 with
				// a balance of 400 starts at 1000 and shows Buy Chips.
				ToggleBuyButtons (buyInAmount <= userBalance);
			});
		}

		void ToggleBuyButtons(bool buyIn)
		{
			buyInButton.gameObject.SetActive(buyIn);
			buyChipsButton.gameObject.SetActive(!buyIn);
		}

		/// <summary>
		/// The layout is chosen here, so showTableFull must be set before the popup is displayed.
		/// </summary>
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			TrackAction("view");

			if(showTableFull)
			{
				ConfigBuyInTableFull();
			}
			else
			{
				ConfigBuyInNormal();
			}

			return PopupDisplayedEventArgs.EmptyInstance;
		}

		void SetBankRollText(long bankrollAmt)
		{
			// The localized format string receives the balance already formatted as dollar
			// currency.
			accountBalanceLabel.text = String.Format("buyinmenu.chipbalance".ZLocalize(), StringFormatUtility.FormatLongForDollarCurrency(bankrollAmt, true));

		}
		void OnNewBuyInAmount(long newBuyIn)
		{
			buyInAmount = newBuyIn;
		}
		void Update()
		{
			SetBuyButtonState();
			if(buyInAmountLabel != null)
			{
				buyInAmountLabel.text = StringFormatUtility.FormatLongForDollarCurrency(buyInAmount, true);
			}
		}

		/// <summary>
		/// Buy-in is checked last, so it wins if both flags are set. Close and new table leave both
		/// flags false and report -1.
		/// </summary>
		protected override PopupDismissedEventArgs OnDismissed()
		{
			int value = -1;

			if(isDismissedByBuyChips)
			{
				value = DismissedByBuyChips;
			}

			if(isDismissedByBuyIn)
			{
				value = DismissedByBuyIn;
			}

			return new PopupDismissedEventArgs(value, null);
		}
		
		/// <summary>
		/// Called by click
		/// </summary>
		public void OnClose()
		{
			TrackAction("close");
			Dismiss();
		}
		
		/// <summary>
		/// Called by buyInButton click.
		/// </summary>
		public void OnBuyInClick()
		{
			TrackAction("click");

			PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			Behavior.AssertTrue(feature != null, "Failed to load PokerTableFeature", "BuyIn", "popup", "table", "feature", "PokerTable");
			// When the table is missing, the remembered amount is not stored, but the buy-in
			// request below is still sent.
			if(feature.table != null)
			{
				TableConfiguration config = feature.table.config;
				SetSelectedBuyIn(config);
			}

			feature.BuyIn(seatNumber, buyInAmount);

			// Set before Dismiss so OnDismissed reports DismissedByBuyIn.
			isDismissedByBuyIn = true;
			Dismiss();
		}

		public void OnBuyChipsClick()
		{
			TrackAction("get_chips");

			// The shared BuyPageStatTrackManager gets its timer started and the phylum "buy_in"
			// before the BuyPage destination is requested.
			BuyPageStatTrackManager.instance.StartTimer();
			BuyPageStatTrackManager.instance.ZtrackPhylumName = "buy_in";
			ZTrackPhpWrapper.instance.AppendCounter(
				"purchases", null, "store", "buy_in", "none", null, "click");

			PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(new System.Collections.Generic.Dictionary<string, object>() {
				{"destinationRequestor", "buy_in"}
			}));

			isDismissedByBuyChips = true;
			Dismiss();
		}
		
		/// <summary>
		/// Called by new table click.
		/// </summary>
		public void OnNewTableClick()
		{
			PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			Behavior.AssertTrue(feature != null, "Failed to get loaded feature PokerTableFeature",
				"PokerTable", "table", "feature", "BuyIn", "popup");
			
			TableConfiguration config = feature.table.config;
			Behavior.AssertTrue(null != (feature.table), "PokerTableFeature had no table",
				"PokerTable", "table", "feature", "BuyIn", "popup");
			Behavior.AssertTrue(null != (feature.table.config), "PokerTableFeature.table.config was null",
				"PokerTable", "table", "feature", "BuyIn", "popup");
			Behavior.AssertTrue(Wellezo.Poker.Smartfox.ServerInformation.ServerType.Normal == config.tableServerType,
				"config.tableServerType={0} != ServerInformation.ServerType.Normal={1}",
				config.tableServerType, Wellezo.Poker.Smartfox.ServerInformation.ServerType.Normal);

			// Opens the table selector and dismisses with no flag set, so the result is -1.
			Singleton<PopupFactory>.instance.CreatePopup(SelectNewTableScript.GetHoldemSelectorPopupName(), null);
			Dismiss();
		}

		private void SetSelectedBuyIn(TableConfiguration config)
		{
			if(config != null)
			{
				// Stores the chosen amount on the table config as prevSelectedBuyIn.
				config.prevSelectedBuyIn = buyInAmount;
			}
		}

		/// <summary>
		/// Builds the table counter: family is seats plus speed and genes is the big blind. If the
		/// feature is missing or the game mode is null, the same fields go to
		/// FailedToMakeZTrackCall instead.
		/// </summary>
		private void TrackAction(string genus)
		{
			bool callHelperMethod = false;

			string kingdom = "table";
			string genes = null;
			string phylum = "buy_in";
			string species = ZTrackUtil.CurrentGameMode();
			string family = null;
			string value = null;

			PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

			if(feature == null)
			{
				callHelperMethod = true;
			}
			else
			{
				TableConfiguration config = feature.table.config;
				long tableSpeedThresholdSeconds = CasinoApp.instance.levers.Get<long>(TableSpeedThresholdKey, 20L);
				// A limit equal to the threshold counts as normal. With the default of 20, six
				// seats and 15 seconds give "6-fast", while 30 seconds gives "6-normal".
				string tableSpeed = (config.timeLimitPerTurn >= tableSpeedThresholdSeconds) ? "normal" : "fast";
				family = config.numberOfSeats + "-" + tableSpeed;
				genes = config.bigBlind.ToString();
			}

			if(species == null)
			{
				callHelperMethod = true;
			}

			if(callHelperMethod)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(kingdom, genes, phylum, species, family, value, genus);
			}
			else
			{
				// The current buyInAmount goes along as an extra field on every tracked action.
				ZTrackPhpWrapper.instance.AppendCounter(
					kingdom, genes, phylum, species, family, value, genus, buyInAmount.ToString());
			}
		}
	}
}
