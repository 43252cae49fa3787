using Wellezo.Casino.Network;

namespace Wellezo.Casino.Tracking.Splunk
{
	public partial class SplunkLogReporter
	{
		/// <summary>
		/// A batch counts as published when the AJAX reply says success; the reply carries no data
		/// that must be there. Otherwise the batch is queued again.
		/// </summary>
		private bool ValidatePublishLogsResponse(AjaxResponse response)
		{
			return response != null && response.success;
		}
	}
}
