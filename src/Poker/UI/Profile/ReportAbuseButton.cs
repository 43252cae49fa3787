/*
 * Reports one player, identified by a zid string, for abuse under the reason and category code set
 * on the button. Only one report can be in flight per button. pendingRequest blocks further
 * presses until an answer arrives, and it is disposed if the button is destroyed first. The answer
 * opens a one-button popup with the sent or failed text.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Profile;

namespace Wellezo.Poker.UI.Profile
{
    /// <summary>
    /// Reports the player of a chat (zid, "snid:uid") for abuse, with the reason and category the
    /// button is set up for, then tells the player whether the report went through.
    /// </summary>
    public class ReportAbuseButton : Behavior
    {
        public const string ResponsePopupName = "ReportAbuseResponsePopup";
        public const string SentTitleLocKey = "reportAbuse.sent.title";
        public const string SentBodyLocKey = "reportAbuse.sent.body";
        public const string FailedTitleLocKey = "reportAbuse.failed.title";
        public const string FailedBodyLocKey = "reportAbuse.failed.body";

        /// <summary>
        /// Filled in by the owner before use, such as the report popup. An empty value makes a
        /// press only log an error.
        /// </summary>
        [HideInInspector]
        public string zid;

        [SerializeField]
        private string reason = "private_chat";

        [SerializeField]
        private int categoryCode = 1;

        private ReportAbuseAjaxRequest pendingRequest;

        /// <summary>
        /// The abuse category this button reports under.
        /// </summary>
        public int category
        {
            get { return categoryCode; }
        }

        private void OnDestroy()
        {
            if (pendingRequest != null)
            {
                pendingRequest.Dispose();
                pendingRequest = null;
            }
        }

        public void OnPress(bool isDown)
        {
            // A press counts only when PressInsideSelf returns true, and never while a report is
            // pending.
            if (!this.PressInsideSelf(isDown) || pendingRequest != null)
            {
                return;
            }

            if (string.IsNullOrEmpty(zid))
            {
                Log.instance.Error("ReportAbuseButton on {0} has no player to report", name);
                return;
            }

            pendingRequest = new ReportAbuseAjaxRequest(zid, reason, categoryCode);
            // A report counts as sent only when the response is successful and carries non-empty
            // data. Anything else shows the failed text.
            pendingRequest.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty,
                response => OnReportAnswered(true),
                response => OnReportAnswered(false));
        }

        private void OnReportAnswered(bool sent)
        {
            // Cleared first so the button accepts another press once the answer is shown.
            pendingRequest = null;
            string title = sent ? SentTitleLocKey.ZLocalize() : FailedTitleLocKey.ZLocalize();
            string body = sent ? SentBodyLocKey.ZLocalize() : FailedBodyLocKey.ZLocalize();
            PopupFactory.instance.CreateOneButtonPopupFromPrefab(ResponsePopupName, title, body, PopupFactory.instance.LeftButtonDefault, null);
        }
    }
}
