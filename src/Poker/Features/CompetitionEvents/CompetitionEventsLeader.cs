/*
 * Fills one leaderboard row from a server dictionary: rank, level, progress label and bar, and,
 * when those widgets are assigned, the player name and an indicator for the current user. Missing
 * numbers are shown as "--", and a null or empty dictionary leaves the row unchanged.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;

using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Features.CompetitionEvents
{
	using UnityEngine;

	public class CompetitionEventsLeader : Behavior
	{
		private const string LevelKey = "lvl";
		private const string PictureURLKey = "u";
		private const string NameKey = "n";
		private const string ProgressToNextLevelKey = "pr";
		private const string TotalRequiredForNextLevelKey = "prm";
		private const string ProgressRatioStringKey = "tnl";

		private const int InvalidNumericValue = -1;

		private const string DefaultStringValue = "--";

		[RequireField]
		[SerializeField]
		private UILabel rank;

		[RequireField]
		[SerializeField]
		private UILabel level;

		[RequireField]
		[SerializeField]
		private UILabel progress;

		[RequireField]
		[SerializeField]
		private UISlider progressBar;

		[SerializeField]
		private UILabel playerName;

		[SerializeField]
		private UISprite itsMeIndicator;

		[SerializeField]
		private UIWidget uiWidget;

		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			if (dictionary == null || dictionary.Count == 0)
			{
				return;
			}

			// -10 clears the label, and -1 (also the default when "r" is absent) shows "--". Any
			// other value, for example 3, is shown as "3".
			int rank = dictionary.GetInt("r", -1);
			if (rank == -10)
			{
				// -10 is a special value that means new or no ranking.
				this.rank.text = string.Empty;
			}
			else if (rank == -1)
			{
				this.rank.text = CompetitionEventsLeader.DefaultStringValue;
			}
			else
			{
				this.rank.text = rank.ToString();
			}

			int lvl = dictionary.GetInt(CompetitionEventsLeader.LevelKey, CompetitionEventsLeader.InvalidNumericValue);
			this.level.text = (lvl != CompetitionEventsLeader.InvalidNumericValue) ? lvl.ToString() : CompetitionEventsLeader.DefaultStringValue;

			int toNextLevel = dictionary.GetInt(CompetitionEventsLeader.ProgressToNextLevelKey, CompetitionEventsLeader.InvalidNumericValue);
			int requiredForNextLevel = dictionary.GetInt(CompetitionEventsLeader.TotalRequiredForNextLevelKey, CompetitionEventsLeader.InvalidNumericValue);
			string progressRatio = dictionary.GetString(CompetitionEventsLeader.ProgressRatioStringKey, CompetitionEventsLeader.DefaultStringValue);
			// The label shows the server's "tnl" string as given, while the bar fraction is
			// computed from "pr" and "prm".
			this.UpdateProgress(toNextLevel, requiredForNextLevel, progressRatio);

			// Forces the widget to re-adjust its anchoring within the scroll view.
			if (this.uiWidget != null)
			{
				this.uiWidget.leftAnchor.Set(this.uiWidget.parent.transform);
				this.uiWidget.rightAnchor.Set(this.uiWidget.parent.transform);
			}

			// If this widget can display a player name, update it from the server.
			if (this.playerName != null)
			{
				string name = dictionary.GetString(CompetitionEventsLeader.NameKey, CompetitionEventsLeader.DefaultStringValue);
				this.playerName.text = name;
			}

			if (this.itsMeIndicator != null)
			{
				bool itsMe = dictionary.GetBool("im", false);
				this.itsMeIndicator.gameObject.SetActive(itsMe);
			}
		}

		private void UpdateProgress(int current, int max, string progressRatio)
		{
			this.progress.text = progressRatio;

			// A missing or zero total leaves the bar where it was. Example: pr=30, prm=120 gives
			// 30/120 = 0.25.
			if (max <= 0)
			{
				return;
			}

			this.progressBar.value = (float)current / (float)max;
		}
	}
}
