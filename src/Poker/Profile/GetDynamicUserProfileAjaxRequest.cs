using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	/// <summary>
	/// <para>Get dynamic section of user profile data from the DS profile.</para>
	/// <para>X-AH-API: UserProfile_GetDynamic</para>
	/// </summary>
	/// <example>GetDynamicUserProfileAjaxRequest</example>
	public class GetDynamicUserProfileAjaxRequest : AjaxRequest
	{
		public GetDynamicUserProfileAjaxRequest(Snid sn, Uid uid) : base("UserProfile_GetDynamic")
		{
			// Sends the raw snid and uid fields, whereas the like and unlike requests send sn
			// through ToString().
			AddParameter("sn", sn.snid);
			AddParameter("uid", uid.uid);
		}
	}
}
