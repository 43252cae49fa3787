/*
 * Sets the referenced UIButton's enabled state to the configured value each time this component is
 * enabled.
 */
using Wellezo.Casino;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public class ButtonEnableOnEnable : Behavior
	{
		public UIButton button;
		
		public bool state = true;
		
		private void OnEnable()
		{
			if ( button != null ) { button.isEnabled = state; }
		}
	}
}
