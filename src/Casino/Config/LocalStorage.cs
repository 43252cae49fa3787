/*
 * Holds one static ILocalStorage that other code sets and reads; reading it while unset logs an
 * error and returns null.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Config;

namespace Wellezo.Casino.Config
{
	public class LocalStorage
	{
		private static ILocalStorage internalInstance;

		public static ILocalStorage instance
		{
			get
			{
				if(internalInstance == null)
				{
					Log.instance.Error("LocalStorage.internal instance is null");
				}
				return internalInstance;
			}
			set
			{
				internalInstance = value;
			}
		}

		/// <summary>
		/// Lets callers test for an instance without triggering the getter's error log.
		/// </summary>
		public static bool IsInstanceValid()
		{
			return !(internalInstance == null);
		}
	}
}
