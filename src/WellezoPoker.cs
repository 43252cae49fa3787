/*
 * Exposes an achievement ID whose value is taken from WellezoPokerGPSConstants, so the literal is
 * defined in one place.
 */
using UnityEngine;
using System;

public static class WellezoPoker
{
	#region Copy this block of code to the Scripts folder, it contains the generated IDs for test game achievements
	/// <summary>
	/// As a const, this value is compiled into callers, so changing it means rebuilding them.
	/// </summary>
	public const String achievement_sample_achievement = WellezoPokerGPSConstants.achievement_sample_achievement;
	#endregion

}

public static class WellezoPokerGPSConstants
{
    #region Copy this block of code to the Scripts folder, it contains the generated IDs for test game achievements
    public const String achievement_sample_achievement = "YOUR_ACHIEVEMENT_ID";
    #endregion
}
