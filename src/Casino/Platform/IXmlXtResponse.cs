using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// An XML xt response that takes the data object of its body before Parse runs.
	/// </summary>
	public interface IXmlXtResponse
	{
		/// <summary>
		/// Receives the deserialized body data. Returns false to reject the packet.
		/// </summary>
		bool SetDataObject(SmartFoxDataObject data);
	}
}
