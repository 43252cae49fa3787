/*
 * Sets a UISprite's color to a configured color when the state is entered, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory("NGUI Actions")]
	[Tooltip("Allows the modification of UISprite")]
	public class UiSpriteProperty : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("Target UISprite")]
		public UISprite targetSprite;

		[UIHint(UIHint.Variable)]
		[Tooltip("Access To the Widget Color")]
		public Color replaceColor;

		public override void Reset()
		{
			this.targetSprite = null;
			// After a reset the replacement color is black.
			this.replaceColor = Color.black;
		}

		public override void OnEnter()
		{
			// A null sprite changes nothing, but the action still finishes.
			if (this.targetSprite != null)
			{
				this.targetSprite.color = this.replaceColor;
			}
			Finish();
		}
	}
}
