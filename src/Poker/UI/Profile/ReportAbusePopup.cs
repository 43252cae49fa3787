/*
 * Offers abuse categories for the player of the last shown profile and lets one be reported per
 * button. Display hides every category button, gives each the profile's snid:uid, and requests the
 * category list. When the list arrives, each category reveals the buttons whose code matches and
 * renames them. Buttons with no matching category, or all buttons if the request fails, stay
 * hidden.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Profile;
using Wellezo.Poker.Unity.Profile;

namespace Wellezo.Poker.UI.Profile
{
    /// <summary>
    /// Reports the player whose profile was shown last (UserProfile's sn and uid) for abuse. The
    /// categories the server offers (GetAbuseCategory: categories [{code, name}]) are shown on the
    /// view's report buttons set up for those codes, each named by the category; a pressed button
    /// sends the report and shows the response popup.
    /// </summary>
    public class ReportAbusePopup : Popup
    {
        private const string CategoriesKey = "categories";
        private const string CodeKey = "code";
        private const string NameKey = "name";

        [SerializeField]
        private ReportAbuseButton[] categoryButtons;

        private GetAbuseCategoryAjaxRequest pendingRequest;

        public override void OnDestroy()
        {
            if (pendingRequest != null)
            {
                pendingRequest.Dispose();
                pendingRequest = null;
            }
            base.OnDestroy();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            UserProfile profile = CasinoApp.instance.features.GetCached<UserProfile>();
            // With no cached profile the zid is null, so a pressed button only logs that there is
            // no player.
            string zid = profile == null ? null : SnidUid.CreateSnidUidString(profile.sn, profile.uid);
            foreach (ReportAbuseButton button in categoryButtons)
            {
                button.zid = zid;
                // Hidden until the server lists the button's category, so a failed request leaves
                // no report buttons.
                button.gameObject.SetActive(false);
            }

            pendingRequest = new GetAbuseCategoryAjaxRequest();
            pendingRequest.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, OnCategoriesReceived,
                response => Log.instance.Warning("ReportAbusePopup could not get the abuse categories, code={0}", response.code));
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public void OnClose()
        {
            Dismiss();
        }

        private void OnCategoriesReceived(AjaxResponse response)
        {
            pendingRequest = null;
            CheckableList categories = response.responseData.GetArrayCheckable<CheckableList>(CategoriesKey);
            // A response without a categories array shows nothing.
            for (int i = 0; categories != null && i < categories.Count; i++)
            {
                CheckableDictionary category = categories.GetDictionaryCheckable<CheckableDictionary>(i);
                // An entry without a code gets -1 and reveals only a button whose category is also
                // -1. If two entries share a code, the later name wins.
                int code = category.GetInt(CodeKey, -1);
                foreach (ReportAbuseButton button in categoryButtons)
                {
                    if (button.category != code)
                    {
                        continue;
                    }
                    UILabel label = button.GetComponentInChildren<UILabel>(true);
                    if (label != null)
                    {
                        // Replaces the button's prefab text with the server's name, or with empty
                        // text when no name is given.
                        label.text = category.GetString(NameKey, string.Empty);
                    }
                    button.gameObject.SetActive(true);
                }
            }
        }
    }
}
