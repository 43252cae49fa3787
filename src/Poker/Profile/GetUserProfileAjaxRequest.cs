using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	/// <summary>
	/// <para>Gets data from the profile for a user.</para>
	/// <para>X-AH-API: UserProfile_Get</para>
	/// </summary>
	/// <example>GetUserProfileAjaxRequest</example>
	public class GetUserProfileAjaxRequest : AjaxRequest
	{
		public GetUserProfileAjaxRequest(Snid sn, Uid uid) : base("UserProfile_Get")
		{
			// Same parameter pair as the dynamic profile request; only the API name differs.
			AddParameter("sn", sn.snid);
			AddParameter("uid", uid.uid);
		}
	}
}
