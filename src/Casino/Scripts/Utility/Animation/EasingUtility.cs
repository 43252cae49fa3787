/*
 * Tweening curves in the common (time, start, change, duration) form. Each method divides
 * currentTime by duration to get progress, where 0 gives beginningAngle and duration gives
 * beginningAngle + changeInAngle, and then shapes that progress with a square or a cube. The InOut
 * variants run the ease-in curve for the first half and a mirrored ease-out curve for the second.
 */
using UnityEngine;

namespace Wellezo.Casino.Scripts.Utility.Animation
{
	public static class EasingUtility
	{
		public static float quadraticEaseIn(float currentTime, float beginningAngle, float changeInAngle, float duration)
		{
			// With t=5, b=0, c=10, d=10 the progress is 0.5 and the result is 10*0.25 = 2.5.
			float translatedTime = currentTime/duration;
			return changeInAngle*translatedTime*translatedTime + beginningAngle;
		}

		public static float quadraticEaseOut(float currentTime, float beginningAngle, float changeInAngle, float duration)
		{
			float translatedTime = currentTime/duration;
			// The same inputs give -10*0.5*(-1.5) = 7.5, so the value moves fast early and slows
			// near the end.
			return -changeInAngle *translatedTime*(translatedTime-2) + beginningAngle;
		}
		
		public static float quadraticEaseInOut(float currentTime, float beginningAngle, float changeInAngle, float duration)
		{
			// Progress is measured against half the duration, so it runs from 0 to 2. At t=5, d=10
			// it is 1, the second branch is taken, and after the decrement the result is -5*(0-1)
			// = 5, the midpoint.
			float translatedTime = currentTime/(duration/2);
			if (translatedTime < 1) {
				return changeInAngle / 2 * translatedTime * translatedTime + beginningAngle;
			}
			translatedTime--;
			return -changeInAngle / 2 * (translatedTime*(translatedTime-2) - 1) + beginningAngle;
		}

		public static float cubicEaseIn(float currentTime, float beginningAngle, float changeInAngle, float duration)
		{
			float translatedTime = currentTime/duration;
			return changeInAngle*translatedTime*translatedTime*translatedTime + beginningAngle;
		}

		public static float cubicEaseOut(float currentTime, float beginningAngle, float changeInAngle, float duration)
		{
			float translatedTime = currentTime/duration;
			// Shifting progress to run from -1 to 0 makes the cube rise toward 0. At t=5, d=10
			// this gives 10*(-0.125+1) = 8.75.
			translatedTime--;
			return changeInAngle *(translatedTime*translatedTime*translatedTime + 1) + beginningAngle;
		}
		
		public static float cubicEaseInOut(float currentTime, float beginningAngle, float changeInAngle, float duration)
		{
			float translatedTime = currentTime/(duration/2);
			if (translatedTime < 1) {
				return changeInAngle/2 * translatedTime * translatedTime * translatedTime + beginningAngle;
			}
			// For the second half, progress is shifted to run from -1 to 0, so the cube plus 2
			// climbs from 1 to 2 and meets the first half at c/2.
			translatedTime -= 2;
			return changeInAngle/2*(translatedTime * translatedTime * translatedTime + 2) + beginningAngle;
		}
	}
}
