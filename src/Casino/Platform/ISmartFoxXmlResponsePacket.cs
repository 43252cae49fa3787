using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// A response sent as an XML "&lt;msg&gt;". The XML handler fills the members marked with XPath,
	/// hands xt packets their body data through IXmlXtResponse, then calls Parse.
	/// </summary>
	public interface ISmartFoxXmlResponsePacket : ISmartFoxPacket
	{
		/// <summary>
		/// Returns false to reject the packet, which is then not dispatched.
		/// </summary>
		bool Parse();
	}
}
