/*
 * Quits the application whenever its OnExit method is called.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
	public class ExitApplicationListener : Behavior
	{
		public void OnExit()
		{
			Application.Quit();
		}
	}
}
