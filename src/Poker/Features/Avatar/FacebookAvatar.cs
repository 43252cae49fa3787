/*
 * Fills a Facebook avatar from its server dictionary: the id, a single image stored as
 * imageMedium, and the selection flag.
 */
using System;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Avatar
{
    public class FacebookAvatar : AvatarBase
    {
        private const string AvatarIdKey = "avatarid";
        private const string ImageKey = "img";
        private const string SelectedKey = "selected";

        private const string DefaultAvatarId = "0";

        public void SetFromFbAvatarDictionary(CheckableDictionary dictionary)
        {
            // The id is read as a string and then parsed: a missing key gives 0, and a value that
            // is not a number makes Convert.ToInt32 throw.
            avatarId = Convert.ToInt32(dictionary.GetString(AvatarIdKey, DefaultAvatarId));
            imageMedium = dictionary.GetString(ImageKey, string.Empty);
            selected = dictionary.GetBool(SelectedKey);
        }
    }
}
