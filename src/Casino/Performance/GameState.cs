using System;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Performance
{
	public class GameState : Singleton<GameState>
	{
		public const string Channel = "GameState";

		public bool isLoginFlow = false;

		private GameLaunchType internalCurrentGameLaunchType = GameLaunchType.Undefined;

		public GameLaunchType CurrentGameLaunchType
		{
			get{ return this.internalCurrentGameLaunchType; }
			set
			{
			
				// Priority follows the enum order, Undefined < Stable < Warm < Cold, so reordering
				// the enum changes which states win. Setting the current value again does nothing
				// and logs nothing.
				if(value > this.internalCurrentGameLaunchType)
				{
					Log.instance.Channel(Channel, "setting CurrentGameLaunchType (was: {0}) to new state: {1}", internalCurrentGameLaunchType, value);
					this.internalCurrentGameLaunchType = value;
				}
				else if(value != this.internalCurrentGameLaunchType)
				{
					// The provided game launch state has a lower priority then our current state. We will NOT set the state.
					// This will still record the attempt in the log to help tracking down cases where we may be falsely going into a
					// different game launch state.
					Log.instance.Channel(Channel, "NOT setting CurrentGameLaunchType (still is: {0}) due to priority. Ignored state: {1}", internalCurrentGameLaunchType, value);
				}
					
			}
		}

		/// <summary>
		/// This method will reset the CurrentGameLaunchType to 'GameLaunchType.Stable'. This is done when we want to get the state ready for the next time a game is
		/// loaded. We will start from a blank slate after the previous game is loaded, so we don't want to easily inherit a wrong game launch type, if something were to get
		/// wrong in the future. If you reach a point in the code that you want to set CurrentGameLaunchType to be Warm or Cold, and by default will be set to Stable, this is 
		/// an indicator that something is wrong and as of right now, should warrant an error log.
		/// </summary>
		public void ResetCurrentGameLaunchType()
        {
            ResetCurrentGameLaunchType(GameLaunchType.Stable);
        }

        /// <summary>
        /// Bypasses the priority check and can lower the state, e.g. from Cold back to Stable.
        /// </summary>
        public void ResetCurrentGameLaunchType(GameLaunchType newType)
        {
            Log.instance.Channel(Channel, "Resetting CurrentGameLaunchType (was: {0}) to new state: {1}", this.internalCurrentGameLaunchType, newType);
            this.internalCurrentGameLaunchType = newType;
        }

		/// <summary>
		/// Gets the current game state ztrack string. This method is only for getting the game launch type as a lower case string that is suitable for ztrack events.
		/// If you want to work in the game with the CurrentGameLaunchType, and need that value, please don't use this method and access 'CurrentGameLaunchType' directly.
		/// </summary>
		/// <returns>The current game state ztrack string.</returns>
		public string GetCurrentGameStateZtrackString()
		{
			string gameLaunchState = string.Empty;
			// Undefined gives an empty string and logs an error. Every other state gives its
			// lower-case name, e.g. "warm".
			switch(this.CurrentGameLaunchType)
			{
				case GameLaunchType.Undefined:
					Log.instance.Error("Something is trying to get the game state string before it has been set to something other than 'Undefined'.");
					break;
				default:
					gameLaunchState = this.CurrentGameLaunchType.ToString().ToLower();
					break;
			}
			return gameLaunchState;
		}


		public enum GameLaunchType
		{
			// Full app launch we haven't loaded anything yet.
			Undefined,

			// On a hard app start, once all loading has completed we set it to stable, so if we end up in another 
			// state of loading an individual game for QA or user actions without launching from platform we will be ready
			Stable,
             
			// We launched a game on a full app start direct to launch
			Warm,
            
			// We launched a game not on start up (ie back to lobby)
			Cold,

		}
	}
}
