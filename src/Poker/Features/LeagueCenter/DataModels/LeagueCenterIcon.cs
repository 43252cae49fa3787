/*
 * Holds one icon's display data parsed from a server dictionary: the localized title and
 * description, plus the atlas and sprite names that locate its image. The fields start as empty
 * strings, so a null dictionary, which is only logged, leaves all four empty; absent keys also
 * yield empty strings.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.LeagueCenter.DataModels
{
    public class LeagueCenterIcon
    {
        /// <summary>
        /// The title and body keys match the ones Faq reads, so both shapes share the same text
        /// fields.
        /// </summary>
        private const string LocalizedIconTitleKey = "title";
        private const string LocalizedDescriptionKey = "body";
        private const string AtlasNameKey = "atlasName";
        private const string SpriteNameKey = "spriteName";

        public string localizedTitle = string.Empty;
        public string localizedDescription = string.Empty;
        public string atlasName = string.Empty;
        public string spriteName = string.Empty;

        public LeagueCenterIcon(CheckableDictionary leagueCenterIconDictionary)
        {
            if (leagueCenterIconDictionary == null)
            {
                Log.instance.Error("LeaguesV2 LeagueCenterIcon: CheckableDictionary is null");
                return;
            }

            localizedTitle = leagueCenterIconDictionary.GetString(LocalizedIconTitleKey, string.Empty);
            localizedDescription = leagueCenterIconDictionary.GetString(LocalizedDescriptionKey, string.Empty);
            atlasName = leagueCenterIconDictionary.GetString(AtlasNameKey, string.Empty);
            spriteName = leagueCenterIconDictionary.GetString(SpriteNameKey, string.Empty);
        }
    }
}
