/*
 * Loads the player's avatar list from the server and keeps the parsed result. As an AjaxFeature it
 * supplies the request, a check of the response, and the success and failure handlers.
 * ValidateResponse rejects any reply without a non-empty avatar array, so HandleSuccess can read
 * that array without further checks. On success it builds one WellezoAvatar per entry, remembers
 * the selected one, reads the optional Facebook avatar and then reports that initialization has
 * finished.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Avatar
{
    [CasinoFeature("AvatarsListFeature")]
    public class AvatarsListFeature : AjaxFeature
    {
        public const string Name = "AvatarsListFeature";

        private const string AllAvatarsKey = "allavatars";
        private const string FbAvatarsKey = "fbavatar";
        private const string MyAvatarsKey = "myavatars";

        /// <summary>
        /// List of avatars the player has.
        /// Only valid after feature is fully initialized.
        /// </summary>
        public CheckableList AvatarList { get; private set; }

        /// <summary>
        /// Facebook avatar.
        /// </summary>
        public FacebookAvatar fbAvatar { get; private set; }

        /// <summary>
        /// Selected Wellezo avatar.
        /// Only valid after feature is fully initialized.
        /// </summary>
        public WellezoAvatar selectedAvatar { get; private set; }

        protected override AjaxRequest GetRequest()
        {
            return new GetAvatarListRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            bool isResponseValid = AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);

            if(isResponseValid == false)
            {
                return false;
            }

            CheckableList allAvatars = response.responseData.GetArrayCheckable<CheckableList>(AllAvatarsKey);

            // An empty list also fails validation, so a successful load always has at least one
            // avatar.
            if (allAvatars == null || allAvatars.Count <= 0)
            {
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            // Reports failed initialization; AvatarList and selectedAvatar are left as they were,
            // which is null on a first load.
            FinishInitialization(false);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // Get list of all avatars
            var responseData = response.responseData;
            CheckableList allAvatars = responseData.GetArrayCheckable<CheckableList>(AllAvatarsKey);
            IList<object> wellezoAvatars = new List<object>();

            for (int i = 0, size = allAvatars.Count; i < size; i++)
            {
                WellezoAvatar avatar = new WellezoAvatar();
                avatar.SetFromAvatarDictionary(allAvatars.GetDictionaryCheckable<CheckableDictionary>(i));

                // keep selected avatar here
                if(avatar.selected == true)
                {
                    selectedAvatar = avatar;
                }

                // keep avatar to list
                wellezoAvatars.Insert(i, avatar);
            }

            // create list for avatars
            AvatarList = new CheckableList(wellezoAvatars);

            // get Facebook avatar
            var fbAvatarDictionaty = responseData.GetDictionaryCheckable<CheckableDictionary>(FbAvatarsKey);
            
            // The Facebook entry is optional; without it, fbAvatar keeps any earlier value.
            if (fbAvatarDictionaty != null)
            {
                fbAvatar = new FacebookAvatar();
                fbAvatar.SetFromFbAvatarDictionary(fbAvatarDictionaty);
            }

            // Called only after every property is set, so anything waiting on the feature sees the
            // complete list.
            FinishInitialization(true);
        }
    }
}
