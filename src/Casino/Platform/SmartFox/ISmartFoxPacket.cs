namespace Wellezo.Casino.Platform.SmartFox
{
	/// <summary>
	/// A packet received from the SmartFox server. The action key picks the packet class when a
	/// message is parsed; the command key picks the handlers it is dispatched to.
	/// </summary>
	public interface ISmartFoxPacket
	{
		/// <summary>
		/// The key the packet collection maps to this class, e.g. "xtRes-fold" or "joinOK".
		/// </summary>
		string actionKey { get; }

		/// <summary>
		/// The command name handlers are registered under, e.g. "fold".
		/// </summary>
		string commandKey { get; }
	}
}
