/*
 * Request for the competition events configuration under CompetitionEvents_V2_Get_Config. Unlike
 * the other requests it takes no event id and adds no parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventsConfigDataRequest : AjaxRequest {
    #region Constants

    public const string ConfigDataRequestName = "CompetitionEvents_V2_Get_Config";

    #endregion

    #region Constructors
    
    public CompetitionEventsConfigDataRequest() : base(ConfigDataRequestName) {

    }

    #endregion
  }
}
