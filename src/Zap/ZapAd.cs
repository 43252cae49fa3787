/*
 * Declares ad creative kinds, a listener for ad display and credit events, and callback signatures
 * for ad selection, credit completion, HTTP replies, event reports and ad engine calls. Most of
 * these callbacks also receive the response as a dictionary.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Zap
{
    public enum AdCreativeType
    {
        MRAID,
        Image
    }

    public interface AdDelegate
    {
        void onDisplayed(Ad ad);
        void onDismissed(Ad ad);
        void onFailedToDisplay(Ad ad);
        void credit(Ad ad, AdCredit credit);
    }

    public delegate void ZAPSelectAdsCallback(
        Dictionary<string, Ad[]> ads,
        Dictionary<string, AdError> errors,
        Dictionary<string, object> responseJson);

    /// <summary>
    /// Carries the credit outcome with a duplicate flag and an error message and code.
    /// </summary>
    public delegate void ZAPCompleteCreditCallback(
        AdCredit credit,
        string type,
        string value,
        bool isDuplicate,
        string error,
        long errorCode,
        Dictionary<string, object> responseJson);

    public delegate void ZAPHttpRequestCallback(string response);

    /// <summary>
    /// Returns the submitted events along with the success flag.
    /// </summary>
    public delegate void ZAPReportCallback(
        bool wasSuccess,
        List<object> originalEvents,
        Dictionary<string, object> responseJson);

    public delegate void ZAPAdEngineMethodCallback(
        Dictionary<string, object> responseJson);
}
