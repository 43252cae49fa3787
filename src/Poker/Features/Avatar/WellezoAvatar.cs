/*
 * Holds one avatar from the server's avatar list and builds full image URLs for it.
 * SetFromAvatarDictionary copies the entry's fields and fills in defaults for missing values. It
 * maps img_huge to imageBig, img_big to imageMedium and img_small to imageSmall. The URL getters
 * keep only the file name of the stored path and ask the active server config for its full path in
 * the avatar folder.
 */
using System;
using System.IO;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Avatar
{
    public class WellezoAvatar : AvatarBase
    {
        private const string AvatarIdKey = "avatarid";
        private const string NameKey = "name";
        private const string DisplayOrderKey = "displayorder";
        private const string HighlightKey = "highlight";
        private const string HugeImageKey = "img_huge";
        private const string BigImageKey = "img_big";
        private const string SmallImageKey = "img_small";
        private const string SelectedKey = "selected";

        private const string DefaultAvatarId = "0";
        private const int DefaultDisplayOrder = 0;
        private const string StringToReplaceImageUrl = "mobile";

        /// <summary>
        /// Name of the avatar.
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// type = CheckableDictionary {}, Example "purchase": {},
        /// Purchase information of the avatar.
        /// </summary>
        public CheckableDictionary purchase { get; private set; }

        /// <summary>
        /// number (positive)
        /// Used to determine the order on avatar selection page.
        /// </summary>
        public int displayorder { get; private set; }

        /// <summary>
        /// true or false
        /// </summary>
        public bool highlight { get; private set; }
        /// <summary>
        /// type = Long, server epoch (UTC), timestamp for date based avatars - start
        /// </summary>
        public long starts { get; private set; }

        /// <summary>
        /// type = Long, server epoch (UTC), timestamp for date based avatars - end
        /// </summary>
        public long ends { get; private set; }

        public void SetFromAvatarDictionary(CheckableDictionary dictionary)
        {
            // Parsed from a string: a missing id becomes 0, and an id that is not a number makes
            // Convert.ToInt32 throw.
            avatarId = Convert.ToInt32(dictionary.GetString(AvatarIdKey, DefaultAvatarId));
            name = dictionary.GetString(NameKey, string.Empty);
            // Each image is stored one size name down, so the server's largest image (img_huge)
            // becomes imageBig and img_big becomes imageMedium.
            imageBig = dictionary.GetString(HugeImageKey, string.Empty);
            imageMedium = dictionary.GetString(BigImageKey, string.Empty);
            imageSmall = dictionary.GetString(SmallImageKey, string.Empty);
            // A missing display order becomes 0.
            displayorder = dictionary.GetInt(DisplayOrderKey, DefaultDisplayOrder);
            highlight = dictionary.GetBool(HighlightKey);
            selected = dictionary.GetBool(SelectedKey);
        }

        public string GetBigImageFullUrl()
        {
            return GetImageFullUrl(imageBig);
        }

        public string GetMediumImageFullUrl()
        {
            return GetImageFullUrl(imageMedium);
        }

        public string GetSmallImageFullUrl()
        {
            return GetImageFullUrl(imageSmall);
        }

        private string GetImageFullUrl(string imageUrl)
        {
            // Only the last path segment is kept, so a stored 'a/b/c.png' becomes 'c.png'; any
            // folder in the server value is dropped before the avatar folder is joined on.
            string NORMAL_RESOLUTION_URL = Path.GetFileName(imageUrl);
            string fullPathImage = ServerConfig.activeServer.GetFullImagePath(
              "feature.UnifiedClient.avatarFolder", NORMAL_RESOLUTION_URL);

            return fullPathImage;
        }
    }
}
