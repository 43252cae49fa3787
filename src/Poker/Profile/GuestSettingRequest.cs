/*
 * Guest option update in which each argument is sent only when non-null, so the avatar or the name
 * can change alone.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	public class GuestSettingRequest : EPRequest
	{
		public const string NameKey = "name";
		public const string AvatarKey = "avatar";

		public GuestSettingRequest(int? avatarId, string name)
		:base("GUEST_SET_OPT")
		{
			if (avatarId != null)
			{
				AddParameter(AvatarKey, avatarId);
			}

			if (name != null)
			{
				AddParameter(NameKey, name);
			}
		}
	}
}
