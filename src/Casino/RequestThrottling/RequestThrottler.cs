using UnityEngine;
using Wellezo.Casino.Config;
using Wellezo.Casino.Utility;
using System;
using System.Collections.Generic;

namespace Wellezo.Casino.RequestThrottling
{
	/// <summary>
	/// Rate-limits requests per rule key, plus an optional global rule. Each rule owns an array of
	/// countBeforeThrottling Unix-second timestamps, and NoThrottleEntry marks a free slot.
	/// </summary>
	public class RequestThrottler : Singleton<RequestThrottler>
	{
		#region CONSTANTS
		public const string LeverName = "feature.UnifiedClient_RequestThrottling.Throttles";
		public const string Channel = "Throttler";
		public const string GlobalThrottleKey = "RequestThrottler.Global";
		public const string AuthenticationCompleteThrottleKey = "AuthenticationComplete";

		public const long NoThrottleEntry = -1;
		public const int NoAvailableSlot = -1;

		private const long SecondsInADay = 86400;
		private const long SecondsInAnHour = 3600;
		private const long SecondsInAMinute = 60;

		private const string CountKeyFormat = "{0}count";
		private const string ThrottleEntryFormat = "{0}{1}";
		#endregion

		//Keys are throttle rule keys
		private Dictionary<string, ThrottleRule> throttleRules;
		//Keys are throttle rule keys
		private Dictionary<string, long[]> currentThrottles;

		public RequestThrottler()
		{
			// Rules must load first, because LoadThrottleEntries fills the arrays that
			// LoadThrottleRules creates.
			LoadThrottleRules();
			LoadThrottleEntries();
		}
		
		
		public delegate void ThrottleCallback();
		
		/// <summary>
		/// Checks the throttle rule of the given key to see if it or the Global Throttle Rule has been exceeded; invokes onFailure if no open throttle slot was found.
		/// If passed, adds new throttle entry to throttle rule lists and invokes the onSuccess callback.
		/// </summary>
		/// <param name="key">Key to Throttle Rule to be proccessed.</param>
		/// <param name="onSuccess">Action to run if not Throttled</param>
		/// <param name="onFailure">Action to run if no throttle slots are available</param>
		public void TrySendRequest(string key, ThrottleCallback onSuccess, ThrottleCallback onFailure = null)
		{

			Log.instance.Channel(Channel, "RequestThrottler.TrySendRequest called with key={0}", key);

			//Get Relevant values
			long now = DateTime.Now.ToUnixTimeInSeconds();
			ThrottleRule globalThrottleRule;
			throttleRules.TryGetValue(GlobalThrottleKey, out globalThrottleRule);

			//We need to check for available global request slots first
			int newGlobalThrottleIndex = NoAvailableSlot;
			if (globalThrottleRule != null)
			{
				newGlobalThrottleIndex = GetOpenSlot(globalThrottleRule);
				if (newGlobalThrottleIndex == NoAvailableSlot)
				{
					if (onFailure != null) { onFailure(); }
					return;
				}
			}

			//Now we check the given throttle rule to see if a slot is available
			ThrottleRule rule;
			// A key with no rule is limited only by the global rule. A null key throws from
			// TryGetValue.
			throttleRules.TryGetValue(key, out rule);
			if (rule != null)
			{
				int newThrottleIndex = GetOpenSlot(rule);
				if (newThrottleIndex == NoAvailableSlot)
				{
					if (onFailure != null) { onFailure(); }
					return;
				}
				else
				{
					this.currentThrottles[key][newThrottleIndex] = now;
				}
			}

			// The global slot is written only after the key rule passes, so a request refused by
			// its own rule uses no global slot.
			if (globalThrottleRule != null)
			{
				this.currentThrottles[GlobalThrottleKey][newGlobalThrottleIndex] = now;
			}

			// onSuccess must not be null; onFailure may be.
			onSuccess();
			return;
		}
		
		/// <summary>
		/// Returns the first free slot. Failing that, it frees and returns the first entry older
		/// than the rule duration, and otherwise returns NoAvailableSlot.
		/// </summary>
		private int GetOpenSlot(ThrottleRule rule)
		{
			long nowTime = DateTime.Now.ToUnixTimeInSeconds();

			long[] throttles = this.currentThrottles[rule.key];
			for (int i = 0, count = throttles.Length; i < count; i++)
			{
				//If we found an open slot, return it
				if (throttles[i] == NoThrottleEntry)
				{
					return i;
				}

				//No reason to check the rest the current throttle list for expired entries if the expiration never happens (Lifetime, Session)
				//Session will be removed when session starts/stops
				if (rule.duration.scale == ScaledTime.Scale.Lifetime || rule.duration.scale == ScaledTime.Scale.Session) { continue; }

				long timeDiff = nowTime - throttles[i];
				// The entry must be strictly older. With ToSeconds() of 60, an entry written at
				// 1000 frees at 1061, not 1060.
				if (rule.duration.ToSeconds() < timeDiff)
				{
					throttles[i] = RequestThrottler.NoThrottleEntry;
					return i;
				}
			}

			return NoAvailableSlot;
		}

		/// <summary>
		/// Saves all the throttles from all the rules (Except Lifetime/Session rules).
		/// </summary>
		public void SaveThrottleEntries()
		{
			foreach (ThrottleRule rule in this.throttleRules.Values)
			{
				//No reason to waste resources saving throttles of a rule that isn't being stored when app shuts down
				if (rule.duration.scale == ScaledTime.Scale.Lifetime
				    || rule.duration.scale == ScaledTime.Scale.Minute
				    || rule.duration.scale == ScaledTime.Scale.Session
				    || rule.duration.scale == ScaledTime.Scale.ScreenLoad)
				{
					continue;
				}

				// Non-empty entries are packed into indices 0..i-1, so gaps in the array are not
				// stored.
				int i = 0;
				foreach (long throttleEntry in this.currentThrottles[rule.key])
				{
					//If there is a throttle, save it
					if (throttleEntry != RequestThrottler.NoThrottleEntry)
					{
						LocalStorage.instance.SetLong(string.Format(ThrottleEntryFormat, rule.key, i), throttleEntry);
						i++;
					}
				}

				//Store the number of entries that should be loaded (Needed because length of currentThrottles == countBeforeThrottling)
				LocalStorage.instance.SetInt(string.Format(CountKeyFormat, rule.key), i);
			}
		}

		///<summary>
		/// Attempt to retrieve throttle rules from the server, then parse and store in dictionary for later use.
		/// </summary>
		private void LoadThrottleRules()
		{
			// Both dictionaries start empty, so a missing or malformed lever leaves only
			// unthrottled keys and every request passes.
			throttleRules = new Dictionary<string, ThrottleRule>();
			currentThrottles = new Dictionary<string, long[]>();

			string jsonString = CasinoApp.instance.levers.Get<string>(RequestThrottler.LeverName, string.Empty);
			if (String.IsNullOrEmpty(jsonString))
			{
				Log.instance.Error("No throttles returned from server!");
				return;
			}

			CheckableDictionary result = new JSONDictionary(jsonString);
			if (result == null || result.Count == 0)
			{
				Log.instance.Warning("Request Throttler. No client throttles returned from server");
				return;
			}

			CheckableList throttleList = result.GetArrayCheckable<CheckableList>("throttles");
			if (throttleList == null || throttleList.Count == 0)
			{
				Log.instance.Error("Request Throttler: Throttles returned in unknown format");
				return;
			}

			for (int i = 0, throttleListCount = throttleList.Count; i < throttleListCount; i++)
			{
				JSONDictionary throttleDictionary = throttleList.GetDictionaryCheckable<JSONDictionary>(i);
				if (throttleDictionary == null || throttleDictionary.Count == 0)
				{
					Log.instance.Error("Request Throttler: Throttle is in an unknown format");
					continue;
				}

				var rule = new ThrottleRule(throttleDictionary.GetStringStrict("key"),
				                            (uint)throttleDictionary.GetInt("count", 0),
				                            throttleDictionary.GetStringStrict("timescale").ToEnum<ScaledTime.Scale>(),
				                            throttleDictionary.GetLong("duration", 0));
				// A duplicate key makes Dictionary.Add throw.
				throttleRules.Add(rule.key, rule);
				// The array length is the rule count. New slots hold 0, not NoThrottleEntry.
				currentThrottles.Add(rule.key, new long[rule.countBeforeThrottling]);
			}
		}
		
		public void LoadThrottleEntries()
		{
			if (this.currentThrottles == null) { return; }

			foreach (KeyValuePair<string, long[]> throttle in this.currentThrottles)
			{
				//In addition to locally stored keys, the throttles dictionary will 
				//contain the session specific AuthComplete throttle that we should skip

				if (!throttleRules.ContainsKey(throttle.Key)) { continue; }
				ThrottleRule rule = this.throttleRules[throttle.Key];
				
				//This would have been done in LoadThrottleRules if we could iterate
				//over throttle rules dict while adding new entries to it.
				// Lifetime, minute and session rules read nothing stored, so their count stays 0 and
				// every slot is set free below.
				int count = 0;
				if (!( rule.duration.scale == ScaledTime.Scale.Lifetime
					 || rule.duration.scale == ScaledTime.Scale.Minute
					 || rule.duration.scale == ScaledTime.Scale.Session))
				{
					// With nothing stored, count is 0 and every slot is set free.
					count = Math.Min(LocalStorage.instance.GetInt(string.Format(CountKeyFormat, throttle.Key), 0), throttle.Value.Length);
				}

				for (int i = 0; i < count; i++)
				{
					throttle.Value[i] = LocalStorage.instance.GetLong(string.Format(ThrottleEntryFormat, throttle.Key, i), RequestThrottler.NoThrottleEntry);
				}

				//Fill the rest of the array with NoThrottleEntryies
				for (int i = count; i < throttle.Value.Length; i++)
				{
					throttle.Value[i] = RequestThrottler.NoThrottleEntry;
				}
			}
		}

		/// <summary>
		/// Resets the AuthenticationComplete throttle rule (If one exists).
		/// This should only be called when a RequestUnverifiedAuthentication event is triggered.  Calling this in any other situation will defeat the purpose of this rule existing at all.
		/// No logging should exist beyond what already exists in TrySendRequest(key) because this will likely be called A LOT
		/// </summary>
		public bool AllowAnotherAuthenticationPopup()
		{
			//No reason to check if the rule exists.  If not, first entry won't exist and will return false
			long[] authenticationThrottles;
			if (this.currentThrottles != null
			    && this.currentThrottles.TryGetValue(AuthenticationCompleteThrottleKey, out authenticationThrottles)
			    && authenticationThrottles != null
			    && authenticationThrottles.Length > 0)
			{
				// Only slot 0 is freed, so this lets exactly one more request through. The method
				// returns false when no AuthenticationComplete rule exists.
				authenticationThrottles[0] = RequestThrottler.NoThrottleEntry;
				return true;
			}

			return false;
		}
	}
}
