using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    //Challenge Icon Info
    public class ChallengeIcon
    {
        public string iconName = string.Empty;               //String used by the client from the List of Icons to create the Challenge Icon.
        public string localizedTitle = string.Empty;         //Localized Title
        public string localizedDescription = string.Empty;   //Localized Description
        public string atlasName = string.Empty;              //Atlas name for this icon.
        public string spriteName = string.Empty;             //Sprite in the Atlas for this icon.

        public const string LocalizedIconTitleKey = "locTitle";
        public const string LocalizedDescriptionKey = "locDescription";
        public const string AtlasNameKey = "MobileIconAtlasName";
        public const string SpriteNameKey = "MobileIconSpriteName";

        public ChallengeIcon(string iconType, CheckableDictionary challengeIcon)
        {
            // A null dictionary leaves every field empty. The iconType argument is not stored
            // either.
            if (challengeIcon == null)
            {
                Log.instance.Error("ChallengesError: Null challengeIcon while trying to initialize a new instance of ChallengeIcons in challenges.");
                return;
            }

            // iconName comes from the caller's key, not from the dictionary. Each other field
            // falls back to an empty string when its key is missing.
            iconName = iconType;
            localizedTitle = challengeIcon.GetString(LocalizedIconTitleKey, string.Empty);
            localizedDescription = challengeIcon.GetString(LocalizedDescriptionKey, string.Empty);
            atlasName = challengeIcon.GetString(AtlasNameKey, string.Empty);
            spriteName = challengeIcon.GetString(SpriteNameKey, string.Empty);
        }
    }

}
