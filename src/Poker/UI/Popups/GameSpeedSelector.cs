/*
 * Maps a two-position slider to a table game speed and shows the matching localized label. A
 * slider value of 0 means fast and 1 means normal. GetSpeed and UpdateUI compare exactly against
 * 0, so any other value counts as normal.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Lobby;

namespace Wellezo.Poker.UI.Popups
{
    public class GameSpeedSelector : Behavior
    {
        public const float FastSpeedSliderValue = 0.0f;
        public const float NormalSpeedSliderValue = 1.0f;
        public const string FastGameLabel = "tableSelect.fastLabel";
        public const string NormalGameLabel = "tableSelect.normalLabel";

        public UISlider speedSlider;
        public UILabel speedLabel;

        void Start()
        {
            // UpdateUI runs on every slider change once Start has registered it.
            EventDelegate.Add(speedSlider.onChange, UpdateUI);
        }

        public void SetSpeed(TableSelectorConfig.GameSpeed speed )
        {
            if(TableSelectorConfig.GameSpeed.Fast == speed )
            {
                speedSlider.value = FastSpeedSliderValue;
            }
            else
            {
                speedSlider.value = NormalSpeedSliderValue;
            }
            // Refreshes the label directly rather than relying on the onChange handler registered
            // in Start.
            UpdateUI();
        }

        public TableSelectorConfig.GameSpeed GetSpeed()
        {
            if(FastSpeedSliderValue == speedSlider.value)
            {
                return TableSelectorConfig.GameSpeed.Fast;
            }
            return TableSelectorConfig.GameSpeed.Normal;
        }


        void UpdateUI()
        {
            if (FastSpeedSliderValue == speedSlider.value)
            {
                speedLabel.text = FastGameLabel.ZLocalize();
            }
            else
            {
                speedLabel.text = NormalGameLabel.ZLocalize();
            }
        }
    }
}
