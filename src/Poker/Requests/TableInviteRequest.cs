/*
 * Builds an INVITE_PN request that sends the given zid array as one JSON string under the "invite"
 * parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.JSON;

namespace Wellezo.Poker.Requests
{
	public class TableInviteRequest : EPRequest
	{
		const string InviteKey = "invite";
		
		public TableInviteRequest(string[] zids) : base("INVITE_PN")
		{
			string serializedZids = Json.Serialize(zids);
			
			AddParameter(InviteKey, serializedZids);
		}
	}
}
