using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo
{
	/// <summary>
	/// A response sent as a JSON xt message. The JSON handler fills the members marked with
	/// JsonPath, then calls Parse with the body's data object.
	/// </summary>
	public interface ISmartFoxJsonResponsePacket : ISmartFoxPacket
	{
		/// <summary>
		/// Returns false to reject the packet, which is then not dispatched.
		/// </summary>
		bool Parse(SmartFoxDataObject data);
	}
}
