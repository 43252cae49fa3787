using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	/// <summary>
	/// <para>Like a user on their profile.</para>
	/// <para>X-AH-API: UserProfile_Like</para>
	/// </summary>
	/// <example>LikeUserProfileAjaxRequest</example>
	public class LikeUserProfileAjaxRequest : AjaxRequest
	{
		public LikeUserProfileAjaxRequest(Snid snid, Uid uid) : base("UserProfile_Like")
		{
			// sn is sent as snid.ToString(), not the snid field used by the profile requests.
			AddParameter("sn", snid.ToString());
			AddParameter("uid", uid.uid);
		}
	}
}
