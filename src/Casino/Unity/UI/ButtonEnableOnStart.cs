/*
 * Sets the referenced UIButton's enabled state to the configured value once, in Start.
 */
using Wellezo.Casino;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public class ButtonEnableOnStart : Behavior
	{
		public UIButton button;
		
		public bool state = true;
		
		private void Start()
		{
			if ( button != null ) { button.isEnabled = state; }
		}
	}
}
