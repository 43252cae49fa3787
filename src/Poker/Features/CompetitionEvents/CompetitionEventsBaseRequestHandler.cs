/*
 * Shared base for the competition event handlers; it gives them the "ec" response key and zero as
 * its success value.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.CompetitionEvents
{
  public abstract class CompetitionEventsBaseRequestHandler<T> : AjaxRequestHandler<T>
  {

    protected const string ErrorCodeKey = "ec";
    protected const int ErrorCodeSuccess = 0;

    protected CompetitionEventsBaseRequestHandler()
    {
    }
  }
}
