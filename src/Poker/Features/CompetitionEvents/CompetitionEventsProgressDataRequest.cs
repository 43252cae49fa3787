/*
 * Requests progress data for a single event under CompetitionEvents_V2_Get_ProgressData, sending
 * the id as "eid". Here the key is public and the request name is written inline.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventsProgressDataRequest : AjaxRequest {
    #region Constants

    public const string EventIdKey = "eid";

    #endregion

    #region Constructors
    
    public CompetitionEventsProgressDataRequest(int eventId) : base("CompetitionEvents_V2_Get_ProgressData") {
      AddParameter(EventIdKey, eventId);
    }
    
    #endregion
  }
}
