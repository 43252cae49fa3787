/*
 * Holds one FAQ entry read from a dictionary's title and body keys; a null dictionary logs an
 * error and leaves both texts empty.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    //Faq Object
    public class Faq
    {
        public string headerText = string.Empty;       // Header Text
        public string bodyText = string.Empty;         // BodyText

        public const string HeaderKey = "title";
        public const string BodyKey = "body";

        public Faq(CheckableDictionary faqData)
        {
            if (faqData == null)
            {
                Log.instance.Error("ChallengesError: Null FAQData while trying to initialize a new instance of Faq in challenges.");
                return;
            }
            // Missing keys get empty strings as the fallback.
            headerText = faqData.GetString(HeaderKey, string.Empty);
            bodyText = faqData.GetString(BodyKey, string.Empty);
        }
    }
}
