/*
 * Asks the server, through a SkipShootoutRoundController, to move the user to a later round of a
 * shootout tournament, and on success opens that tournament through the ShootoutFeature. The
 * static SkipToRoundWithGold builds a fresh command, attaches the optional handlers to its two
 * events and starts the skip. The instance then checks for a logged-in user, stores the round and
 * shootout id in its fields, and reacts to the controller's state changes. JoinFailed fires when
 * there is no user or when the skip fails. JoinSuccessful fires only after the tournament lookup
 * has been issued.
 */
using Wellezo.Casino;
using Wellezo.Poker.Features.Shootout;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.Smartfox;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

public class BuyIntoShootoutRoundCommand 
{
	public const string NAME = "BuyIntoShootoutRoundCommand";
	public const string JOIN_SUCCESS = "BuyIntoShootoutRoundCommandSuccess";
	public const string JOIN_FAIL = "BuyIntoShootoutRoundCommandFail";
	
	private int shootoutId;
	/// <summary>
	/// Starts at 1 and is always overwritten by SkipToRound before the controller reads it.
	/// </summary>
	private int roundToEnter = 1;

	public delegate void JoinFail();
	public event JoinFail JoinFailed;

	public delegate void JoinSuccess();
	public event JoinSuccess JoinSuccessful;

	public static void SkipToRoundWithGold(int roundToSkipTo, int shootoutId, JoinSuccess joinedHandler = null, JoinFail failedHandler = null)
	{
		BuyIntoShootoutRoundCommand command = new BuyIntoShootoutRoundCommand();
		if (joinedHandler != null)
		{
			// Removing before adding keeps a handler from being subscribed twice; on a brand-new
			// command the removal does nothing, because the event starts empty.
			command.JoinSuccessful -= joinedHandler;
			command.JoinSuccessful += joinedHandler;
		}

		if (failedHandler != null)
		{
			command.JoinFailed -= failedHandler;
			command.JoinFailed += failedHandler;
		}

		command.SkipToRound(roundToSkipTo, shootoutId);
	}

	private bool validatePreconditons()
	{
		if (CasinoApp.instance.user == null)
		{
			Singleton<Log>.instance.Error("BuyIntoShootoutRoundCommand requires a User, but user is null");

			if (JoinFailed != null)
            {
				JoinFailed();
			}
			return false;
		}

		return true;
	}

	public void SkipToRound(int roundToSkipTo, int shootoutId)
	{
		// With no user, validatePreconditons has already raised JoinFailed, so the method stops
		// here and makes no controller.
		if (!validatePreconditons())
		{
			return;
		}

		this.roundToEnter = roundToSkipTo;
		this.shootoutId = shootoutId;

		SmartfoxSession activeSession = Singleton<SmartfoxConnectionManager>.instance.activeSession;
		PokerSession session = activeSession as PokerSession;
		SkipShootoutRoundController skipController = new SkipShootoutRoundController(session);
		skipController.StateChanged += delegate
		{
			if (skipController.state == SkipShootoutRoundController.SkipRoundState.SKIP_SUCCESS)
			{
				ShootoutFeature shootoutFeature = CasinoApp.instance.features.GetCached<ShootoutFeature>();
				if (shootoutFeature == null)
                {
					// When the feature is not cached yet it is requested, and GotoFeature runs
					// from the callback once it loads, so JoinSuccessful is delayed until then.
					CasinoApp.instance.features.Request<ShootoutFeature>(delegate(ShootoutFeature f)
					{
						GotoFeature(f);
					});
					return;
				}

				GotoFeature(shootoutFeature);
            }
			else if (skipController.state == SkipShootoutRoundController.SkipRoundState.SKIP_FAIL)
			{
				if (JoinFailed != null)
                {
					JoinFailed();
				}
			}
		};
		// The StateChanged handler is attached above, before SkipToRound runs, so it sees every
		// state the skip produces; SetReady is called before the skip request.
		skipController.SetReady();
		skipController.SkipToRound(roundToEnter, this.shootoutId);
	}

	private void GotoFeature(ShootoutFeature shootFeature)
	{
		// Uses the shootoutId field stored by SkipToRound, not a parameter, to look up the
		// tournament by its id.
		shootFeature.FindShootoutTournament("FindShootoutTournament", new CheckableDictionary(new System.Collections.Generic.Dictionary<string, object> { { "id", shootoutId } }));

		if (JoinSuccessful != null)
		{
			JoinSuccessful();
		}
	}
}
