namespace Wellezo.Zdk
{
	/// <summary>
	/// Social network of a session: Facebook, or the game's own network for guests.
	/// </summary>
	public enum ZDKSNID
	{
		Undefined = 0,
		Facebook = 1,
		Wellezo = 2,
	}
}
