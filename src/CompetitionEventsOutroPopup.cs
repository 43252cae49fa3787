using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.SpriteAnimations;

public class CompetitionEventsOutroPopup : NormalOutroPopup
{
	public UILabel winsToNext;
	public UISlider leaderboardProgressBar;
}
