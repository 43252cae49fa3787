using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// A response sent as a raw "%xt%" string. The string handler splits the message on '%', fills
	/// the members marked with SPath from the pieces, then calls Parse with all of them.
	/// </summary>
	public interface ISmartFoxStringResponsePacket : ISmartFoxPacket
	{
		/// <summary>
		/// Returns false to reject the packet, which is then not dispatched.
		/// </summary>
		bool Parse(string[] data);
	}
}
