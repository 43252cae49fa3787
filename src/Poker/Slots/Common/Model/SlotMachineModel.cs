/*
 * Keeps one slot machine's client state: the active configuration, paylines, bet model, spin mode
 * and bonus spin count, and raises events as these change. JoinGame sends the join request. Its
 * success handler stores the game id and smart bet, then calls SetMachineType. That call applies a
 * configuration cached in machineTypes, or fetches one through the feature's asynchronous
 * callbacks; ApplyNewMachineInfo then sets up bets and paylines and raises ReadyToSpin. Spin sends
 * the bet and keeps the server's reply. UpdateSpinMode later reads that stored reply to either
 * re-announce the current configuration or switch to the one mapped to the new mode.
 * isLoadingMachineInfo and requestedMachineType carry the load across the callbacks.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Slots.Common.Auth;
using Wellezo.Poker.Slots.Common.MachineInfoFeature;
using Wellezo.Poker.Slots.Common.Smartfox;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Poker.Slots.Common.Model
{
	public class SlotMachineModel
	{
		#region Public Types

		public const string LogChannel = "SlotsDebug";

		/// <summary>
		/// Handlers receive the previous value first and the new value second.
		/// </summary>
		public delegate void PropertyChangedEventHandler<in T>(T oldValue, T newValue);
		public delegate void ReadyToSpinHandler();
		public delegate void SpinInitiatedHandler();
		public delegate void SpinStartingHandler();
		public delegate void UsagedChangedEventHandler(bool flag);
		
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Null until the first configuration has been applied.
		/// </summary>
		public SlotMachineInfo currentMachineInfo { get; protected set; }
		public List<PayLineModel> payLines { get; protected set;}
		public string currentSpinMode { get; protected set; }
		/// <summary>
		/// -1 is the value UpdateSpinMode expects while in NORMAL mode.
		/// </summary>
		public long bonusSpinsLeft { get; protected set; }
		public SlotsSession slotsSession { get; protected set; }
		public string gameId { get; protected set; }
		public string currentMachine { get; protected set; }
		public SlotMachineBetModel betModel { get; protected set;}
		/// <summary>
		/// Cache of parsed configurations, keyed by the requested machine type. Shown code adds
		/// entries but never removes them.
		/// </summary>
		public readonly Dictionary<string, SlotMachineInfo> machineTypes;

		public bool isInUse;
		
		/// <summary>
		/// Reset to 0 whenever a configuration is applied.
		/// </summary>
		public long runningTotal;
		/// <summary>
		/// Set when a spin reply arrives and read by UpdateSpinMode; shown code never clears it.
		/// </summary>
		public SlotsSpin spinResponse;
		/// <summary>
		/// Received on joining and passed to the bet model each time a configuration is applied.
		/// </summary>
		public long smartBet;
		public long winnings;

		#endregion
		 
		#region Public Events
		
		public event PropertyChangedEventHandler<SlotMachineInfo> MachineTypeChanged;
		public event PropertyChangedEventHandler<List<PayLineModel>> PayLinesChanged;
		public event PropertyChangedEventHandler<long> WinningsChanged;		
		public event SpinInitiatedHandler SpinInitiated;
		public event ReadyToSpinHandler ReadyToSpin;
		public event UsagedChangedEventHandler MachineUsageChanged;
		public event SpinStartingHandler SpinStartingEvent;

		#endregion
		
		#region Constructors

		public SlotMachineModel()
		{
			// Default values
			this.slotsSession = Casino.Singleton<SlotsSession>.instance;
			this.betModel = new SlotMachineBetModel();
			this.payLines = new List<PayLineModel>();
			this.machineTypes = new Dictionary<string, SlotMachineInfo>();
			// Starts at -1 to match the NORMAL mode expectation in UpdateSpinMode.
			this.bonusSpinsLeft = -1;
			this.isInUse = false;
		}
		
		#endregion
		
		#region Public Methods

		public void SetMachineType(string type)
		{
			// Ignores the call while a load is running, when the type is null, or when that type
			// is already active.
			if (isLoadingMachineInfo || type == null || (currentMachineInfo != null && type == currentMachineInfo.machineType))
			{
				return;
			}

			// The flag is set before the lookup because a cached hit applies at once and clears
			// the flag again before this call returns.
			this.isLoadingMachineInfo = true;
			this.GetMachineInfo(type);
		}

		/// <summary>
		/// Takes a spin mode name, compares it with the current machine type, and turns it into a
		/// machine type through the configuration's mappings. A mode without a mapping becomes
		/// null, so the current configuration stays.
		/// </summary>
		private void ChangeMachineType(string type)
		{
			if (isLoadingMachineInfo || type == null || (currentMachineInfo != null && type == currentMachineInfo.machineType))
			{
				return;
			}
			
			Singleton<Log>.instance.Channel(LogChannel, "Swapping to machine type " + type + " from type " + currentMachineInfo.machineType);
			this.GetMachineInfo(this.GetMachineType(type));
		}

		// Used when loading a new machine info, sets the previous paylines, changes them to the updated paylines
		// and updates any subscribers
		protected void SetPayLines(List<List<int>> payLines)
		{
			List<PayLineModel> oldPayLine = this.payLines;
			List<PayLineModel> newPayLine = new List<PayLineModel>();
			
			// A null list gives an empty set of paylines, and subscribers are still told about the
			// change.
			foreach (List<int> payLine in payLines ?? new List<List<int>>())
			{
				PayLineModel line = new PayLineModel(payLine);
				newPayLine.Add(line);
			}
			
			this.payLines = newPayLine;
			if (PayLinesChanged != null)
			{
				PayLinesChanged(oldPayLine, newPayLine);
			}
		}

		public void SpinStarting()
		{
			if (this.SpinStartingEvent != null)
			{
				this.SpinStartingEvent();
			}
		}

		/// <summary>
		/// Raises MachineUsageChanged even when the flag did not change.
		/// </summary>
		public void InUse(bool flag)
		{
			this.isInUse = flag;

			if (this.MachineUsageChanged != null)
			{
				this.MachineUsageChanged(this.isInUse);
			}
		}
		#endregion
		
		#region Private Methods
		
		// Get the name of the machine info that the current mode maps to
		private string GetMachineType(string mode)
		{
			// Returns null when no configuration is loaded, it has no mappings or the mode has none.
			if (currentMachineInfo == null || currentMachineInfo.machineMappings == null || !currentMachineInfo.machineMappings.ContainsKey(mode))
			{
				// Returned when there is no configuration, no mapping table, or no entry for this
				// mode.
				return null;
			}
			
			return currentMachineInfo.machineMappings[mode];
		}
		private string requestedMachineType;
		private bool isLoadingMachineInfo;
		/// <summary>
		/// A cached configuration is applied at once. Otherwise it is fetched through the feature,
		/// and requestedMachineType carries the key across the asynchronous callbacks. A null type (a
		/// mode with no mapping) keeps the current configuration.
		/// </summary>
		private void GetMachineInfo(string machineType)
		{
			if (machineType == null)
			{
				return;
			}

			// Stored before the cache check so that OnMachineInfoRetrieved can save the fetched
			// data under this key.
			this.requestedMachineType = machineType;
			Singleton<Log>.instance.Channel(LogChannel, "Requesting machine of type: " + this.requestedMachineType);
			if (this.machineTypes.ContainsKey(this.requestedMachineType))
			{
				Singleton<Log>.instance.Channel(LogChannel, "Retrieving cached version of machine type: " + this.requestedMachineType);
				this.ApplyNewMachineInfo(this.machineTypes[this.requestedMachineType]);
				return;
			}
			
			CasinoApp.instance.features.Request<SlotsMachineInfoFeature>(OnMachineInfoFeatureRetrieved, true);
		}

		public void OnMachineInfoFeatureRetrieved(SlotsMachineInfoFeature machineInfoFeature)
		{
			// Reads requestedMachineType when the feature arrives, not when the request was made.
			machineInfoFeature.GetMachineInfo(requestedMachineType, OnMachineInfoRetrieved);
		}

		private void OnMachineInfoRetrieved(JSONDictionary machineData)
		{
			Singleton<Log>.instance.Channel(LogChannel, "OnMachineInfoRetrieved!!!!");
			SlotMachineInfo machineInfo = new SlotMachineInfo(machineData);
			this.machineTypes[requestedMachineType] = machineInfo;
			this.ApplyNewMachineInfo(machineInfo);
		}

		//Do all the things new machineinfo does
		private void ApplyNewMachineInfo(SlotMachineInfo machineInfo)
		{
			// Passes the configuration's bet steps as they are, which may be null when the
			// configuration had none.
			this.betModel.SetBetIncrements(machineInfo.betIncrements);
			this.runningTotal = 0;
			this.betModel.SetSmartBet(this.smartBet);
			
			if (this.MachineTypeChanged != null)
			{
				// Raised before currentMachineInfo is replaced, so handlers see the old value in
				// both the property and the first argument; on the first load that value is null.
				this.MachineTypeChanged(this.currentMachineInfo, machineInfo);
			}

			this.currentMachineInfo = machineInfo;
			// Paylines are rebuilt after the swap, so PayLinesChanged handlers already see the new
			// configuration.
			this.SetPayLines(this.currentMachineInfo.payLines);
		
			this.isLoadingMachineInfo = false;
			// Loading state is cleared before ReadyToSpin so that its handlers can request another
			// type.
			this.requestedMachineType = null;
			if(ReadyToSpin != null)
			{
				this.ReadyToSpin();
			}
		}

		// Join a game by name and send an initial spin request
		// This should be called as soon as a machine is loaded
		public void JoinGame()
		{
			// Subscribes before sending so the reply cannot be missed. The handler removes itself,
			// so each join reply is handled once.
			this.slotsSession.joinGameSuccess += this.OnJoinGameSuccess;
			this.slotsSession.JoinGame(this.slotsSession.roomId, this.slotsSession.machineTheme);
		}

		public void OnJoinGameSuccess(string gameId, string currentMachine, long smartBet)
		{
			this.slotsSession.joinGameSuccess -= this.OnJoinGameSuccess;
			this.slotsSession = Singleton<SlotsSession>.instance;
			this.gameId = gameId;
			this.currentMachine = currentMachine;
			this.smartBet = smartBet;

			// Default spin mode
			this.currentSpinMode = "NORMAL";

			// Hack: Force a reset of the machine type
			this.SetMachineType(this.slotsSession.machineTheme);
		}

		// Send a spin request to the server
		public void Spin()
		{
			// The bet is adjusted first so that the funds check and the deduction use the adjusted
			// amount.
			this.AdjustBetAmount();
			
			if (this.userHasFunds)
			{
				if (this.currentMachineInfo.machineType == "NORMAL")
				{
					// Chips are taken off locally only when the machine type text is exactly
					// "NORMAL".
					Singleton<SlotsUserData>.instance.SetChips(Singleton<SlotsUserData>.instance.chips - this.GetBetAmount());
				}

				// Subscribed on each spin; the handler unsubscribes itself when the reply arrives.
				this.slotsSession.spinSuccess += OnSpinResponseReceived;
				this.slotsSession.Spin(this.slotsSession.roomId, this.gameId, this.GetBetAmount());

				// Raised only after a request is sent; with too few chips no event fires at all.
				if (this.SpinInitiated != null)
				{
					this.SpinInitiated();
				}
			}
		}
		
		private void OnSpinResponseReceived(SlotsSpin spinResponse)
		{
			this.slotsSession.spinSuccess -= OnSpinResponseReceived;
			this.spinResponse = spinResponse;
		}

		public void UpdateSpinMode()
		{
			// With no reply stored yet, the current configuration is announced again as both the
			// old and the new value.
			if (spinResponse == null) 
			{
				if (MachineTypeChanged != null)
				{
					MachineTypeChanged(currentMachineInfo, currentMachineInfo);
				}

				return;
			}

			string newMode = spinResponse.mode;
			long newSpinsLeft = spinResponse.spinsLeft;
			Singleton<Log>.instance.Channel(LogChannel, "UpdateSpinMode - old: " + currentSpinMode + " new: " + newMode);
			if (this.currentSpinMode == newMode)
			{
				// In NORMAL mode the server is expected to send -1; otherwise one less than
				// before. For example, with 5 bonus spins left the next reply should say 4. A
				// mismatch is only logged.
				long expectedSpinsLeft = (this.currentSpinMode == "NORMAL") ? -1 : (this.bonusSpinsLeft - 1);
				if (expectedSpinsLeft != newSpinsLeft)
				{
					Singleton<Log>.instance.Warning("Expected spinsLeft mismatch: {0} != {1} (expected/actual)", expectedSpinsLeft, newSpinsLeft);
				}

				if (MachineTypeChanged != null)
				{
					MachineTypeChanged(currentMachineInfo, currentMachineInfo);
				}
			}
			else
			{
				// The mode is updated before the switch, so an unmapped mode changes
				// currentSpinMode while the configuration stays the same.
				this.currentSpinMode = newMode;
				this.ChangeMachineType(newMode);
			}
			
			// Stored in every case that has a reply, whether or not the mode changed.
			this.bonusSpinsLeft = newSpinsLeft;
		}

		protected bool userHasFunds
		{
			get
			{
				// The check passes when chips equal the bet, for example 500 chips against a 500
				// bet.
				return (Casino.Singleton<SlotsUserData>.instance.chips >= this.betModel.betAmount);
			}
		}
		
		public long GetBetAmount()
		{
			return this.betModel.betAmount;
		}
		
		public void DecreaseBetAmount()
		{
			this.betModel.DecreaseBetAmount();
		}
		
		public void IncreaseBetAmount()
		{
			this.betModel.IncreaseBetAmount();
		}

		public void AdjustBetAmount()
		{
			this.betModel.AdjustBetAmount();
		}
		
		public void IncreaseBank()
		{
			
		}
		/// <summary>
		/// Adds to the running winnings and passes the totals before and after to subscribers; for
		/// example, 100 plus 40 raises (100, 140).
		/// </summary>
		private void AddWinnings(long winAmount)
		{
			long oldWinnings = this.winnings;
			this.winnings += winAmount;

			if (this.WinningsChanged != null)
			{
				this.WinningsChanged(oldWinnings, this.winnings);
			}
		}

		#endregion
	}
}
