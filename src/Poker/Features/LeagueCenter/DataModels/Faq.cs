/*
 * Builds one FAQ entry from a server dictionary, reading the header from "title" and the body from
 * "body". A null dictionary is logged and both texts become empty, and missing keys also fall back
 * to empty strings.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.LeagueCenter.DataModels
{
    public class Faq
    {
        public const string HeaderKey = "title";
        public const string BodyKey = "body";

        public Faq(CheckableDictionary faqData)
        {
            if (faqData == null)
            {
                Log.instance.Error("LeaguesV2 LeagueCenter Faq CheckableDictionary null");
                SetDefaultValues();
                return;
            }

            headerText = faqData.GetString(HeaderKey, string.Empty);
            bodyText = faqData.GetString(BodyKey, string.Empty);
        }

        public string headerText { get; private set; }
        public string bodyText { get; private set; }

        /// <summary>
        /// Used only on the null-input path; the normal path sets both properties directly in the
        /// constructor.
        /// </summary>
        private void SetDefaultValues()
        {
            headerText = string.Empty;
            bodyText = string.Empty;
        }
    }
}
