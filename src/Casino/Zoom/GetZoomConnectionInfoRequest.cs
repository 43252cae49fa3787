using Wellezo.Casino.Network;

namespace Wellezo.Casino.Zoom
{
	/// <summary>
	/// Asks the web server for the Zoom server to use and the hash and timestamp that admit this
	/// player to it: {"host", "port", "hash", "timestamp"}.
	/// </summary>
	public class GetZoomConnectionInfoRequest : AjaxRequest
	{
		public const string Action = "Zoom_GetConnectionInfo";

		public GetZoomConnectionInfoRequest() : base(Action)
		{
		}
	}
}
