namespace Wellezo.Poker.UI.Screens
{
	/// <summary>
	/// Default is 0, so an unset mode shows whatever was passed in.
	/// </summary>
	public enum ErrorScreenDisplayMode
	{
		Default,			// display whatever was passed into the Initialize function
		LobbyScreenLoad,	// override display if currently loading lobby screen
	}
}
