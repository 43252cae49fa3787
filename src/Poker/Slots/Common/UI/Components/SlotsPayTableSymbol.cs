/*
 * Shows one pay table symbol by setting its sprite from the symbol model. It passes the same model
 * on to the payout details component, which builds the payout rows.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.UI.Screens;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.Components
{
	public class SlotsPayTableSymbol : Behavior 
	{
		public UISprite symbolImage;
		public SlotsPayTableSymbolPayoutDetails symbolPayoutDetails;
		
		public void Start() 
		{
			AssertTrue(this.symbolImage != null, "this.symbolImage was null", "slots");
		}
		
		public void SetSymbolDetails(SlotMachinePayTableSymbolModel symbolDetails)
		{
			// The details must be handed over before that component's Start runs, because its
			// Start asserts that the model is present.
			AssertTrue(this.symbolPayoutDetails != null, "this.symbolPayoutDetails was null", "slots");
			
			this.symbolImage.spriteName = symbolDetails.symbolSprite;
			this.symbolPayoutDetails.SetSymbolDetails(symbolDetails);
		}
	}
}
