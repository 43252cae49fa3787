namespace Wellezo.Casino.MultiServerLobby.MessagesIn
{
	/// <summary>
	/// The buttons of a yes/no message, as reported in a dismissed popup's buttonClicked: the
	/// banner's button is Yes, a tap on its background No, and closing without a button Cancel.
	/// </summary>
	public enum Buttons
	{
		Cancel = -1,
		No = 0,
		Yes = 1,
	}
}
