/*
 * Builds the CompetitionEvents_V2_Get_Leaderboard request for a single event, passing its id as
 * "eid". The leaderboard handler creates one in its GetRequest.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventsLeaderboardRequest : AjaxRequest {

    #region Constants

    private const string BaseAjaxRequest = "CompetitionEvents_V2_Get_Leaderboard";

    private const string EventIdKey = "eid";

    #endregion

    #region Constructors

    public CompetitionEventsLeaderboardRequest(int eventId) : base(BaseAjaxRequest) {
      AddParameter(EventIdKey, eventId);
    }

    #endregion

  }
}
