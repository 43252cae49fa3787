/*
 * Builds the "Config_ManifestsUnity5" request with a named manual marker, which
 * AjaxFeature.AjaxRequestElapsedTime needs in order to report an elapsed time instead of -1.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Config
{
	public class PostAuthAppConfigRequest : AjaxRequest
	{
		private const string PostAuthRequestmarker = "PostAuthAjaxRequestMarker";

		public PostAuthAppConfigRequest() : base ("Config_ManifestsUnity5")
		{
			enableManualMarker = true;
			manualMarkerName = PostAuthRequestmarker;
		}
	}
}
