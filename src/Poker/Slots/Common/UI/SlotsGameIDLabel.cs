/*
 * Rewrites a label as "Game: " plus the model's game ID every frame, so it follows ID changes
 * without needing an event.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class SlotsGameIDLabel : SlotsBehavior
	{
		public UILabel label;
		
		public override void Start() 
		{
			base.Start();
			AssertTrue(this.label != null, "this.label was null", "slots");
		}
		
		public void Update() 
		{
			this.label.text = string.Format("Game: {0}", this.stateMachine.slotMachineModel.gameId);
		}
	}
}
