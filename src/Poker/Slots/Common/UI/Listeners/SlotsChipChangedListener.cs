/*
 * Keeps a label counting toward the user's chip total. It subscribes to chip changes at Start and
 * immediately counts to the current total, so the label is right before any change arrives.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;
using Wellezo.Poker.Slots.Common.Auth;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
    public class SlotsChipChangedListener : SlotsLabelIncrementer
    {
		public override void Start() 
		{
			base.Start();

			SlotsUserData.instance.ChipsChanged += this.IncrementToAmount;
			IncrementToAmount(SlotsUserData.instance.chips);
		}

		public void OnDestroy()
		{
			SlotsUserData.instance.ChipsChanged -= this.IncrementToAmount;
		}
	}
}
