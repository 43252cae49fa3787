/*
 * Slider-based picker over a list of allowed player counts. The slider has one step per count, and
 * UpdateUI turns the slider value back into an index, shows that count in the label and raises
 * PlayerCountChanged when the index changes. SetValidPlayerCounts has to run before
 * SetPlayerCount; until then GetPlayerCount returns 0.
 */
namespace Wellezo.Poker.UI.Popups
{
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Unity;

	public class PlayerCountSelector : Behavior
	{
		public delegate void PlayerCountChangedHandler(int newCount);

		public UISlider countSlider;
		public UILabel countLabel;

		[HideInInspector]
		public int defaultIndex;

		public PlayerCountChangedHandler PlayerCountChanged;

		private List<int> validPlayerCounts;
		
		public int currentPlayerCountIndex { get; private set; }

		#region Monobehavior Overrides
		
		private void Start()
		{
			EventDelegate.Add(countSlider.onChange, UpdateUI);
		}

		#endregion Monobehavior Overrides

		#region Public Methods

		public void SetValidPlayerCounts(List<int> validPlayerCounts)
		{
			AssertTrue(validPlayerCounts != null, "validPlayerCounts was null", "PlayerCount", "selector");
			this.validPlayerCounts = validPlayerCounts;

			// The index is set first so that the UpdateUI call below raises PlayerCountChanged
			// only if the slider rounds to a different index.
			currentPlayerCountIndex = defaultIndex;
			countSlider.numberOfSteps = this.validPlayerCounts.Count;
			SetSliderValue(defaultIndex);

			UpdateUI();
		}

		public void SetPlayerCount(int newCount)
		{
			for (int i = 0; i < validPlayerCounts.Count; ++i)
			{
				if (validPlayerCounts[i] == newCount)
				{
					currentPlayerCountIndex = i;
					SetSliderValue(currentPlayerCountIndex);
					UpdateUI();
					return;
				}
			}
			// Reached only when newCount is not in the list; the index and slider are left
			// unchanged.
			AssertTrue(false, "Tried to set player count={0}, but that count is not valid!", newCount, "PlayerCount", "selector");
		}

		public int GetPlayerCount()
		{
			if (validPlayerCounts == null)
			{
				Log.instance.Warning("this.validPlayerCounts was null it may have not been initialized", "PlayerCount", "selector");
				return 0;
			}
			return validPlayerCounts[currentPlayerCountIndex];
		}

		#endregion Public Methods

		#region Private Methods

		private void SetSliderValue(int index)
		{
			// Maps an index to an evenly spaced value: with four counts, index 2 gives 2/3; a
			// single count gives 0.
			countSlider.value = validPlayerCounts.Count > 1 ? (float)index / (validPlayerCounts.Count - 1) : 0f;
		}

		private void UpdateUI()
		{
			if (validPlayerCounts == null)
			{
				return;
			}
			int oldIndex = currentPlayerCountIndex;
			// Reverse mapping: with four counts and a value of 0.66, 0.66 times 3 rounds to index
			// 2.
			currentPlayerCountIndex = Mathf.RoundToInt(countSlider.value * (countSlider.numberOfSteps - 1));

			if (currentPlayerCountIndex == validPlayerCounts.Count)
			{
				// It's possible that we get an unhandled value, in this case we've reached the upper limit
				// and just assign to the last valid option.
				--currentPlayerCountIndex;
			}

			countLabel.text = validPlayerCounts[currentPlayerCountIndex].ToString();
			if (oldIndex != currentPlayerCountIndex && PlayerCountChanged != null)
			{
				PlayerCountChanged(validPlayerCounts[currentPlayerCountIndex]);
			}
		}

		#endregion Private Methods
	}
}
