using System;
using System.Collections;
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Zdk
{
	/// <summary>
	/// Coroutines that cannot take their host down: an exception thrown by the routine is logged
	/// and ends that routine only.
	/// </summary>
	public static class SaferoutineEx
	{
		public static Coroutine StartSaferoutine(MonoBehaviour host, IEnumerator routine)
		{
			if (host == null || routine == null)
			{
				Singleton<Log>.instance.Error("SaferoutineEx.StartSaferoutine called with host={0} routine={1}", host, routine);
				return null;
			}
			return host.StartCoroutine(Guard(routine));
		}

		private static IEnumerator Guard(IEnumerator routine)
		{
			while (true)
			{
				object current;
				try
				{
					if (!routine.MoveNext())
					{
						yield break;
					}
					current = routine.Current;
				}
				catch (Exception e)
				{
					Singleton<Log>.instance.LogException(e, "SaferoutineEx: routine={0} threw, stopping it", routine);
					yield break;
				}
				yield return current;
			}
		}
	}
}
