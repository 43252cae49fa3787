using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	/// <summary>
	/// <para>Unlike a user on their profile.</para>
	/// <para>X-AH-API: UserProfile_Unlike</para>
	/// </summary>
	/// <example>UnlikeUserProfileAjaxRequest</example>
	public class UnlikeUserProfileAjaxRequest : AjaxRequest
	{
		public UnlikeUserProfileAjaxRequest(Snid snid, Uid uid) : base("UserProfile_Unlike")
		{
			// Mirrors LikeUserProfileAjaxRequest parameter for parameter; only the API name
			// differs.
			AddParameter("sn", snid.ToString());
			AddParameter("uid", uid.uid);
		}
	}
}
