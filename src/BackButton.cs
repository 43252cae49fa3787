/*
 * Requests ScreenManager's previous screen when PressInsideSelf accepts a press on this object, or
 * on any frame Escape goes down.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;

public class BackButton : Behavior
{
	private void OnPress (bool isDown)
	{
		if (this.PressInsideSelf(isDown))
		{
			BehaviorSingleton<ScreenManager>.instance.RequestPreviousScreen();
		}
	}
	
	private void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			BehaviorSingleton<ScreenManager>.instance.RequestPreviousScreen();
		}
	}
}
