/*
 * Lets other code set a label's text, either as given or after localizing it as a key. The label
 * field must be set, because Awake asserts on it.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Slots.Common.Model;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class ManualLabelUpdater : SlotsBehavior
	{
		public UILabel label;
		
		public void Awake() 
		{
			AssertTrue(this.label != null, "this.label was null", "slots");
		}
	
		public void SetLabelText(string text)
		{
			this.label.text = text;
		}

		public void SetLocalizedLabelText(string text)
		{
			this.label.text = text.ZLocalize();
		}

	}
}
