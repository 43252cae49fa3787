/*
 * Builds the abuse report call. The longer constructor adds room, hand and server ids; the shorter
 * sends only the abuser, reason and category.
 */
using System;

using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	/// <summary>
	/// <para>Report abuse against a user.</para>
	/// <para>X-AH-API: ReportAbuse</para>
	/// </summary>
	/// <example>ReportAbuseAjaxRequest</example>
	public class ReportAbuseAjaxRequest : AjaxRequest
	{
		public ReportAbuseAjaxRequest(String abuserZid, String reason, int roomId, int handId, int serverId, int categoryCode)
		: base("ReportAbuse")
		{
			AddParameter("zid_abuser", abuserZid);
			AddParameter("reason", reason);
			AddParameter("room_id", roomId);
			AddParameter("handId", handId);
			AddParameter("serverId", serverId);
			AddParameter("category_code", categoryCode);
		}

		/// <summary>
		/// Sends three parameters only, so room_id, handId and serverId are absent from the
		/// request.
		/// </summary>
		public ReportAbuseAjaxRequest(String abuserZid, String reason, int categoryCode)
		: base("ReportAbuse")
		{
			AddParameter("zid_abuser", abuserZid);
			AddParameter("reason", reason);
			AddParameter("category_code", categoryCode);
		}
	}
}
