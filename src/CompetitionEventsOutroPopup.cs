/*
 * Extends NormalOutroPopup with a wins-to-next label and a leaderboard progress slider.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino;

public class CompetitionEventsOutroPopup : NormalOutroPopup
{
	public UILabel winsToNext;
	public UISlider leaderboardProgressBar;
}
