using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// A button of the table's bet bar: fold, check or call, or raise by the amount the bet
    /// slider shows. The action goes to the server through PokerTableFeature, which sends it only
    /// while the user has the action.
    /// </summary>
    public class BetActionButton : Behavior
    {
        public enum Action
        {
            Fold,
            CallOrCheck,
            Raise
        }

        public Action action;

        /// <summary>
        /// For raises: the slider and the limits that turn its position into chips.
        /// </summary>
        public PokerBetSlider slider;
        public SliderMinMaxLimits limits;

        public virtual void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                PerformAction();
            }
        }

        /// <summary>
        /// False when there is no table to act at.
        /// </summary>
        protected bool PerformAction()
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null)
            {
                Singleton<Log>.instance.Error("BetActionButton.PerformAction: no table, action={0}", action);
                return false;
            }

            switch (action)
            {
                case Action.Fold:
                    tableFeature.Fold();
                    break;
                case Action.CallOrCheck:
                    tableFeature.CallOrCheck();
                    break;
                case Action.Raise:
                    tableFeature.Raise(GetRaiseAmount(tableFeature));
                    break;
            }
            return true;
        }

        /// <summary>
        /// The slider's amount, or the table's minimum raise without a slider.
        /// </summary>
        protected long GetRaiseAmount(PokerTableFeature tableFeature)
        {
            if (slider != null && limits != null)
            {
                return limits.GetRaiseForSliderValue(slider.scaledValue);
            }
            return tableFeature.table.minimumRaise;
        }
    }
}
