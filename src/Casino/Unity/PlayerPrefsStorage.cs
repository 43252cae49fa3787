/*
 * Implements ILocalStorage on UnityEngine.PlayerPrefs by mapping each typed setter and getter onto
 * the int, float or string slots PlayerPrefs offers. Types PlayerPrefs lacks are converted: uints
 * are shifted into the signed int range, and longs and doubles are written as strings and parsed
 * back. Every ForUser method forwards to its plain counterpart with the key prefixed by the
 * current user's zid, which keeps values separate per user. One-argument getters fall back to
 * false, zero or an empty string. Save asks PlayerPrefs to write pending changes to disk.
 */
using System;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Unity demands we support two-argument GetInt, GetFloat, and GetString to have a "default value" if the pref isn't in there yet.
	/// That's not a very demanding contract, so we do things this way.
	/// </summary>
	public class PlayerPrefsStorage : ILocalStorage
	{
		#region ILocalStorage implementation
		public void SetBool (string key, bool value)
		{
			// Bools live in int slots, converted by the IntValue and BoolValue extensions, so the
			// default goes through the same conversion on read.
			UnityEngine.PlayerPrefs.SetInt(key, value.IntValue());
		}
		
		public bool GetBool (string key)
		{
			return GetBool(key, false);
		}
		
		public bool GetBool (string key, bool defaultValue)
		{
			return UnityEngine.PlayerPrefs.GetInt(key, defaultValue.IntValue()).BoolValue();
		}
		
		public void SetBoolForUser (string key, bool value)
		{
			// The prefixed key has no separator, so zid "42" with key "coins" is stored as
			// "42coins".
			SetBool(PrependUserToKey(key), value);
		}
		
		public bool GetBoolForUser (string key)
		{
			return GetBool (PrependUserToKey(key));
		}
		
		public bool GetBoolForUser (string key, bool defaultValue)
		{
			return GetBool (PrependUserToKey(key), defaultValue);
		}
		
		public void SetInt (string key, int value)
		{
			UnityEngine.PlayerPrefs.SetInt(key, value);
		}
		
		public int GetInt (string key)
		{
			return GetInt (key, 0);
		}
		
		public int GetInt (string key, int defaultValue)
		{
			return UnityEngine.PlayerPrefs.GetInt(key, defaultValue);
		}
		
		public void SetIntForUser (string key, int value)
		{
			SetInt(PrependUserToKey(key), value);
		}
		
		public int GetIntForUser (string key)
		{
			return GetInt (PrependUserToKey(key));
		}
		
		public int GetIntForUser (string key, int defaultValue)
		{
			return GetInt (PrependUserToKey(key), defaultValue);
		}
		
		// Unity PlayerPrefs has no support for unsigned integers, so we have to shift our Int32 values into
		// the correct unsigned value range
		public void SetUint (string key, uint value)
		{
			long longValue = value;
			// Subtracting 2^31 maps the whole uint range onto int: 0 becomes -2147483648, and
			// 4294967295 becomes 2147483647; the long keeps the subtraction from overflowing.
			int intValue = (int)(longValue - (long)int.MaxValue - 1);
			
			UnityEngine.PlayerPrefs.SetInt(key, intValue);
		}
		
		public uint GetUint (string key)
		{
			int intValue = UnityEngine.PlayerPrefs.GetInt(key);
			// Reverses SetUint by adding 2^31 back in long arithmetic, so -2147483648 reads back
			// as 0.
			long longValue = intValue + (long)int.MaxValue + 1;
			
			return (uint)longValue;
		}
		
		public uint GetUint (string key, uint defaultValue)
		{
			// HasKey is checked first because an absent key has no stored int to shift, and the
			// caller's default must come back unshifted.
			if (UnityEngine.PlayerPrefs.HasKey(key))
			{
				return GetUint(key);
			}
			else
			{
				return defaultValue;
			}
		}
		
		public void SetUintForUser (string key, uint value)
		{
			SetUint(PrependUserToKey(key), value);
		}
		
		public uint GetUintForUser (string key)
		{
			return GetUint (PrependUserToKey(key));
		}
		
		public uint GetUintForUser (string key, uint defaultValue)
		{
			return GetUint (PrependUserToKey(key), defaultValue);
		}

		public void SetLong (string key, long value)
		{
			// PlayerPrefs ints are 32-bit, so a 64-bit value is kept as its decimal string.
			UnityEngine.PlayerPrefs.SetString(key, value.ToString());
		}
		
		public long GetLong (string key)
		{
			return GetLong(key, 0L);
		}
		
		public long GetLong (string key, long defaultValue)
		{
			if (UnityEngine.PlayerPrefs.HasKey(key)) 
			{
				// The stored string is parsed only when the key exists; otherwise the default is
				// returned without parsing.
				return Int64.Parse(UnityEngine.PlayerPrefs.GetString(key));
			}
			else
			{
				return defaultValue;
			}
		}
		
		public void SetLongForUser (string key, long value)
		{
			SetLong(PrependUserToKey(key), value);
		}
		
		public long GetLongForUser (string key)
		{
			return GetLong (PrependUserToKey(key));
		}
		
		public long GetLongForUser (string key, long defaultValue)
		{
			return GetLong (PrependUserToKey(key), defaultValue);
		}
		
		public void SetFloat (string key, float value)
		{
			UnityEngine.PlayerPrefs.SetFloat(key, value);
		}
		
		public float GetFloat (string key)
		{
			return GetFloat (key, 0f);
		}
		
		public float GetFloat (string key, float defaultValue)
		{
			return UnityEngine.PlayerPrefs.GetFloat(key, defaultValue);
		}
		
		public void SetFloatForUser (string key, float value)
		{
			SetFloat(PrependUserToKey(key), value);
		}
		
		public float GetFloatForUser (string key)
		{
			return GetFloat (PrependUserToKey(key));
		}
			
		public float GetFloatForUser (string key, float defaultValue)
		{
			return GetFloat (PrependUserToKey(key), defaultValue);
		}

		public void SetDouble (string key, double value)
		{
			UnityEngine.PlayerPrefs.SetString(key, value.ToString());
		}

		public double GetDouble (string key)
		{
			// An absent key yields "0", which parses to 0.0.
			return Double.Parse(GetString(key, "0"));
		}

		public double GetDouble (string key, double defaultValue)
		{
			// The default is turned into a string so that it can stand in as PlayerPrefs'
			// fallback, then both paths share the same Double.Parse.
			return Double.Parse(UnityEngine.PlayerPrefs.GetString(key, defaultValue.ToString()));
		}

		public void SetDoubleForUser (string key, double value)
		{
			SetDouble(PrependUserToKey(key), value);
		}

		public double GetDoubleForUser (string key)
		{
			return GetDouble(PrependUserToKey(key));
		}

		public double GetDoubleForUser (string key, double defaultValue)
		{
			return GetDouble(PrependUserToKey(key), defaultValue);
		}
		
		public void SetString (string key, string value)
		{
			UnityEngine.PlayerPrefs.SetString(key, value);
		}
		
		public string GetString (string key)
		{
			return GetString(key, string.Empty);
		}
		
		public string GetString (string key, string defaultValue)
		{
			return UnityEngine.PlayerPrefs.GetString(key, defaultValue);
		}
		
		public void SetStringForUser (string key, string value)
		{
			SetString(PrependUserToKey(key), value);
		}
		
		public string GetStringForUser (string key)
		{
			return GetString (PrependUserToKey(key));
		}
		
		public string GetStringForUser (string key, string defaultValue)
		{
			return GetString (PrependUserToKey(key), defaultValue);
		}
		
		public bool HasKey (string key)
		{
			return UnityEngine.PlayerPrefs.HasKey(key);
		}
		
		public bool HasKeyForUser (string key)
		{
			return HasKey (PrependUserToKey(key));
		}
		
		public void DeleteAll ()
		{
			// This clears every key, including those prefixed for any user, not just the current
			// one.
			UnityEngine.PlayerPrefs.DeleteAll();
		}
		
		public void DeleteKey (string key)
		{
			UnityEngine.PlayerPrefs.DeleteKey(key);
		}
		
		public void DeleteKeyForUser (string key)
		{
			DeleteKey (PrependUserToKey(key));
		}
		
		public void Save ()
		{
			UnityEngine.PlayerPrefs.Save();
		}
		#endregion
		
		// Receives a key and prepends the user's zid
		private string PrependUserToKey (string key)
		{
			// The prefix comes from CasinoApp's current user at call time, so values written for
			// one user are not seen after another user signs in.
			User user = CasinoApp.instance.user;
			if (user != null)
			{
				return string.Format ("{0}{1}", user.zid, key);
			}
			else
			{
				// Without a user, an error is logged and null is returned in place of the key.
				Log.instance.Error("PlayersPrefStorage.PrependUserToKey: User is null, unable to prepend user to key={0}", key);
				return null;
			}
		}
	}
}
