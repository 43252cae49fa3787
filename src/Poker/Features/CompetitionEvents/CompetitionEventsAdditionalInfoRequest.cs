/*
 * Builds the CompetitionEvents_V2_Get_AdditionalInfo AJAX request and sends the event id as the
 * "eid" parameter. The additional-info handler creates a new one on each GetRequest call.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventsAdditionalInfoRequest : AjaxRequest {

    #region Constants

    private const string AdditionalInfoRequestName = "CompetitionEvents_V2_Get_AdditionalInfo";
    
    private const string EventIdKey = "eid";

    #endregion

    #region Constructors

    public CompetitionEventsAdditionalInfoRequest(int eventId) : base(AdditionalInfoRequestName) {
      AddParameter(EventIdKey, eventId);
    }

    #endregion

  }
}
