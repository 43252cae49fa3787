/*
 * Label updater whose text is cleared once the base Start has run.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.Slots;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class LineDescriptionController : ManualLabelUpdater
	{
		public override void Start() 
		{
			base.Start();
			this.SetLabelText(string.Empty);
		}
	}
}
