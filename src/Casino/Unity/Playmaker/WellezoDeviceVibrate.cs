/*
 * Vibrates the handheld device when the state is entered unless the player's preferences turn
 * vibration off, then finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using Wellezo.Casino.Unity.Playmaker;
using Wellezo.Poker.Features.PlayerPreferences;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory(ActionCategory.Device)]
	[Tooltip("Causes the device to vibrate for half a second.  Checks PlayerPreferencesFeature for vibrate settings.")]
	public class WellezoDeviceVibrate : FsmStateAction
	{
		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			// Vibration defaults to on, so a missing PlayerPreferencesFeature still vibrates after
			// logging a warning.
			bool vibrate = true;
			PlayerPreferencesFeature cached = CasinoApp.instance.features.GetCached<PlayerPreferencesFeature>();
			if (cached != null)
			{
				// When the feature is cached, its stored setting replaces the default.
				vibrate = cached.GetVibrateSetting();
			}
			else
			{
				FSMUtilities.LogWarningWithContext(this, "PlayerPreferencesFeature is not available. Defaulting vibrate to be on.");
			}
			if (vibrate)
			{
				Handheld.Vibrate();
			}
			Finish();
		}
	}
}
