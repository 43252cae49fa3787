/*
 * Loads the League Center main tab as a feature. GetRequest supplies the request, ValidateResponse
 * accepts a response only when it succeeded with non-empty data, and HandleSuccess parses it into
 * the public tier, title, icons and faqs fields. FinishInitialization runs once, on the first
 * success or failure; later responses are still parsed but do not call it again. Parsing fails
 * only when the tier cannot be read, while absent details or faq sections are skipped and leave
 * the earlier values in place.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeagueCenter.DataModels;

namespace Wellezo.Poker.Features.LeagueCenter
{
    [CasinoFeature(Name)]
    public class LeagueCenterFeature : AjaxFeature
    {
        public const string Channel = "LeagueCenterFeature";
        public const string Name = "feature.UnifiedClient.LeagueCenter";

        /// <summary>
        /// Response layout: "details" holds a dictionary whose "t" entry is the title icon and
        /// whose "d" entry is the icon list, and "faq" sits at the top level beside "tier".
        /// </summary>
        private const string MainKey = "details";
        private const string MainTitleKey = "t";
        private const string MainIconListKey = "d";
        private const string MainFaqKey = "faq";
        public const string TitleKey = "title";
        public const string BodyKey = "body";
        public const string AtlasKey = "atlasName";
        public const string SpriteKey = "spriteName";

        public LeagueCenterIcon title;
        public List<LeagueCenterIcon> icons;
        public List<Faq> faqs;
        /// <summary>
        /// Set from the response's required "tier" integer, and it keeps its previous value when
        /// that read fails.
        /// </summary>
        public int tier;
        public bool newState;
        
        private static readonly ClassLogger classLogger = new ClassLogger(typeof(LeagueCenterFeature).FullName);

        protected override AjaxRequest GetRequest()
        {
            return new LeaguesV2.GetLeagueCenterMainRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                classLogger.Error("ValidateResponse", "Failed to initialize from GetConfig response");
                return false;
            }

            return true;
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            CheckableDictionary responseData = response.responseData;

            // success is false only when the tier cannot be read, and in that case details and
            // faqs are not parsed at all.
            bool success = ParseMainTab(responseData);

            if (!isInitialized)
            {
                FinishInitialization(success);
            }
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            if (!isInitialized)
            {
                FinishInitialization(false);
            }
        }

        private bool ParseMainTab(CheckableDictionary responseData)
        {
            try
            {
                // The strict read is wrapped so that a throw becomes a false result. It runs
                // first, so on failure no other field is touched.
                tier = responseData.GetIntStrict("tier");
            }
            catch (System.Exception e)
            {
                classLogger.Error("ParseMainTab", "Parse exception", "message=\"{0}\"", e.Message);
                return false;
            }

            CheckableDictionary mainResponseData = responseData.GetDictionaryCheckable<CheckableDictionary>(MainKey, null);
            if (mainResponseData != null)
            {
                ParseDetails(mainResponseData);                
            }

            CheckableList faqsData = responseData.GetArrayCheckable<CheckableList>(MainFaqKey, null);
            if (faqsData != null)
            {
                ParseFaqs(faqsData);
            }

            return true;
        }

        private void ParseDetails(CheckableDictionary responseData)
        {
            CheckableDictionary titleData = responseData.GetDictionaryCheckable<CheckableDictionary>(MainTitleKey, null);
            if (titleData != null) 
            {
                ParseTitle(titleData);
            }

            CheckableList iconListData = responseData.GetArrayCheckable<CheckableList>(MainIconListKey, null);
            if (iconListData != null)
            {
	            ParseIconList(iconListData);
            }
        }

        private void ParseTitle(CheckableDictionary titleData)
        {
            title = new LeagueCenterIcon(titleData);
        }

        private void ParseIconList(CheckableList iconData)
        {
            // Each parse replaces the old list with a new one. Entries that come back null are
            // logged and skipped, so three entries with one bad entry yield two icons.
            icons = new List<LeagueCenterIcon>();
            for (int i = 0, imax = iconData.Count; i < imax; ++i)
            {
                CheckableDictionary icon = iconData.GetDictionaryCheckable<CheckableDictionary>(i);
                if (icon == null)
                {
                    classLogger.Error("ParseIconList", "icon is null");
                    continue;
                }

                icons.Add(new LeagueCenterIcon(icon));
            }
            
        }

        private void ParseFaqs(CheckableList faqsData)
        {
            // Same rule as the icons: faqs is rebuilt for each response and null entries are
            // dropped, so its count can be lower than the server list.
            faqs = new List<Faq>();
            for (int i = 0, imax = faqsData.Count; i < imax; ++i)
            {
                CheckableDictionary faqData = faqsData.GetDictionaryCheckable<CheckableDictionary>(i);
                if (faqData == null)
                {
                    classLogger.Error("ParseFaqs","faqData is null");
                    continue;
                }

                faqs.Add(new Faq(faqData));
            }
        }
    }
}
