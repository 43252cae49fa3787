/*
 * On a press that PressInsideSelf accepts, asks ScreenManager for the previous screen or,
 * asynchronously, for screenName.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
	public class JumpToScreenButton : Behavior
	{
		public bool      goToPreviousScreen;
		public string	screenName;		
	
		void OnPress(bool isDown)
		{
			if (this.PressInsideSelf( isDown ))
			{
				if(goToPreviousScreen)
				{
					ScreenManager.instance.RequestPreviousScreen();
				}
				else
				{
					ScreenManager.instance.RequestScreenAsync(screenName);
				}
			}		
		}
	}
}
