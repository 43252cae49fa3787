/*
 * Sets the referenced UIButton's enabled state to the configured value when a press on this object
 * is released.
 */
using Wellezo.Casino;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public class ButtonEnable : Behavior
	{
		public UIButton button;
		
		public bool state = true;
		
		private void OnPress( bool isDown )
		{
			if ( !isDown && UICamera.currentTouch.current == base.gameObject )
			{
				if ( button != null ) { button.isEnabled = state; }
			}
		}
	}
}
