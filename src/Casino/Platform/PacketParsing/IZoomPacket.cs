namespace Wellezo.Casino.Platform.PacketParsing
{
	/// <summary>
	/// A packet of the Zoom presence connection. The action key picks the packet class when a
	/// message is parsed; the command key picks the handlers it is routed to.
	/// </summary>
	public interface IZoomPacket
	{
		string actionKey { get; }

		string commandKey { get; }
	}
}
