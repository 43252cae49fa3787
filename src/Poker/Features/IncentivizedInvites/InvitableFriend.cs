using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.IncentivizedInvites
{
    /// <summary>
    /// A Facebook friend who does not play yet and can be invited, as the Facebook invitable
    /// friends list gives them: an invite token as id, a first name and a picture.
    /// </summary>
    public class InvitableFriend
    {
        public const string IdKey = "id";
        public const string FirstNameKey = "first_name";
        public const string PictureKey = "picture";
        public const string PictureDataKey = "data";
        public const string PictureUrlKey = "url";

        public InvitableFriend(string id, string firstName, string pictureUrl)
        {
            this.id = id;
            this.firstName = firstName;
            this.pictureUrl = pictureUrl;
        }

        public string id { get; private set; }
        public string firstName { get; private set; }
        public string pictureUrl { get; private set; }

        /// <summary>
        /// One entry of the list's "data"; null without an id.
        /// </summary>
        public static InvitableFriend FromFacebookData(CheckableDictionary data)
        {
            string id = data.GetString(IdKey, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            CheckableDictionary picture = data.GetDictionaryCheckable<CheckableDictionary>(PictureKey, new CheckableDictionary())
                .GetDictionaryCheckable<CheckableDictionary>(PictureDataKey, new CheckableDictionary());
            return new InvitableFriend(id, data.GetString(FirstNameKey, string.Empty), picture.GetString(PictureUrlKey, string.Empty));
        }
    }
}
