namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// A request to the casino games extension of the casino zone. The caller sets roomId to the
	/// casino room the request is about.
	/// </summary>
	public abstract class CasinoRequestBase : XtRequestBase
	{
		public const string XtNameCasinoGame = "casinoGame";
	}
}
