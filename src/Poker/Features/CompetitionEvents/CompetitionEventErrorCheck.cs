/*
 * Shows a one-button popup with localized header and body text for a generic competition events
 * failure. The static method needs no instance. SuccessCode gives callers a shared zero value for
 * success.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventErrorCheck {

    #region Fields

    public const int SuccessCode = 0;

    #endregion

    public CompetitionEventErrorCheck() {

    }

    /// <summary>
    /// Handles Popup Creation of a CE Generic Error Case
    /// </summary>
    public static void ShowCompetitionEventsErrorPopup() {
      Singleton<PopupFactory>.instance
        .CreateOneButtonPopup(
          "competition.events.error.header.text".ZLocalize(),
          "competition.events.error.body.text".ZLocalize());
    }
  }
}
