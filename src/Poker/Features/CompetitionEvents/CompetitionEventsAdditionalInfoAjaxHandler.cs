/*
 * Fetches the additional info (title and body text) for one competition event and builds a
 * CompetitionEventsAdditionalDataSource from it. GetRequest creates the request for the stored
 * event id. ValidateResponse rejects empty responses and checks the "ec" error code. It then reads
 * the "ai" dictionary and the "ait" and "aib" strings inside it. Any exception thrown while
 * reading is logged and turned into null, the same as the other rejections, so callers see only a
 * data source or null. HandleFailure deliberately does nothing.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventsAdditionalInfoAjaxHandler : CompetitionEventsBaseRequestHandler<CompetitionEventsAdditionalDataSource> {

    #region Properties

    #region Names

    public const string AdditionalInfoBaseKey = "ai";
    public const string AdditionalInfoTitleKey = "ait";
    public const string AdditionalInfoBodyTextKey = "aib";

    #endregion

    #endregion

    #region Fields

    private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsAdditionalInfoAjaxHandler).FullName);

    private readonly int eventId;

    #endregion

    #region Constructors

    public CompetitionEventsAdditionalInfoAjaxHandler(int eventId) {
      this.eventId = eventId;
    }

    #endregion

    #region Helpers

    protected override AjaxRequest GetRequest() {
      return new CompetitionEventsAdditionalInfoRequest(eventId);
    }

    protected override CompetitionEventsAdditionalDataSource ValidateResponse(AjaxResponse response) {

      if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response)) {
        classLogger.Error("ValidateResponse", "Response is missing data", string.Empty);
        return null;
      }

      CheckableDictionary additionalInfoBase = null;
      string title, bodyText;
      try {
        int errorCode = response.responseData.GetIntStrict(ErrorCodeKey);
        // A nonzero code is sent to tracking under rules_prizes and fail, with the code as its
        // value, before returning null. Tracking therefore records the reason even though the
        // caller only receives null.
        if (errorCode != ErrorCodeSuccess) {
          CompetitionEventsFeature.GetEventZTrackReportForId(eventId)
            .ValueStrict(errorCode)
            .KingdomStrict(ZTrackConst.Kingdom.rules_prizes)
            .GenusStrict(ZTrackConst.Genus.fail)
            .Report();

          classLogger.Error("ValidateResponse", "Competition Events error code came back with failures!", "ErrorCode={0}", errorCode);
          return null;
        }

        additionalInfoBase = response.responseData.GetDictionaryCheckableStrict<CheckableDictionary>(AdditionalInfoBaseKey);

        title = additionalInfoBase.GetStringStrict(AdditionalInfoTitleKey);
        bodyText = additionalInfoBase.GetStringStrict(AdditionalInfoBodyTextKey);
      }
      catch (System.Exception e) {
        classLogger.Error("ValidateResponse", "Failed with exception", "message={0}", e.Message);
        return null;
      }

      // Reached only when the error code is zero and all three values were read; the raw "ai"
      // dictionary is passed along with them.
      var dataSource = new CompetitionEventsAdditionalDataSource(additionalInfoBase, title, bodyText);
      return dataSource;
    }
    
    protected override void HandleFailure(AjaxResponse response) {
      return;
    }

    #endregion
  }
}
