/*
 * Defines how game code reads and writes values kept on the device: one set/get family per value
 * type, and a ForUser twin of each family that keeps the same key apart per signed-in user.
 * HasKey, DeleteKey and Save round out the contract.
 */
namespace Wellezo.Casino.Config
{
    /// <summary>
    /// The game's key-value store on the device (LocalStorage.instance; PlayerPrefsStorage serves
    /// it). The ForUser forms keep a separate value per signed-in user. The two-argument getters
    /// return the default for a missing key; the one-argument ones the type's default.
    /// </summary>
    public interface ILocalStorage
    {
        void SetBool(string key, bool value);
        bool GetBool(string key);
        bool GetBool(string key, bool defaultValue);
        void SetBoolForUser(string key, bool value);
        bool GetBoolForUser(string key);
        bool GetBoolForUser(string key, bool defaultValue);
        void SetInt(string key, int value);
        int GetInt(string key);
        int GetInt(string key, int defaultValue);
        void SetIntForUser(string key, int value);
        int GetIntForUser(string key);
        int GetIntForUser(string key, int defaultValue);
        /// <summary>
        /// Unsigned ints exist only in the per-user form; there is no SetUint or GetUint for shared
        /// keys.
        /// </summary>
        void SetUintForUser(string key, uint value);
        uint GetUintForUser(string key);
        uint GetUintForUser(string key, uint defaultValue);
        /// <summary>
        /// No ulong or double forms are declared, so such values need converting before they are
        /// stored.
        /// </summary>
        void SetLong(string key, long value);
        long GetLong(string key);
        long GetLong(string key, long defaultValue);
        void SetLongForUser(string key, long value);
        long GetLongForUser(string key);
        long GetLongForUser(string key, long defaultValue);
        void SetFloat(string key, float value);
        float GetFloat(string key);
        float GetFloat(string key, float defaultValue);
        void SetFloatForUser(string key, float value);
        float GetFloatForUser(string key);
        float GetFloatForUser(string key, float defaultValue);
        void SetString(string key, string value);
        string GetString(string key);
        string GetString(string key, string defaultValue);
        void SetStringForUser(string key, string value);
        string GetStringForUser(string key);
        string GetStringForUser(string key, string defaultValue);
        /// <summary>
        /// HasKey tells a missing key from a stored value that equals the type's default, which the
        /// one-argument getters cannot do.
        /// </summary>
        bool HasKey(string key);
        bool HasKeyForUser(string key);
        void DeleteKey(string key);
        /// <summary>
        /// The ForUser forms keep their own values, so a per-user value is deleted through
        /// DeleteKeyForUser, not DeleteKey.
        /// </summary>
        void DeleteKeyForUser(string key);
        /// <summary>
        /// Writing and saving are separate calls in this contract.
        /// </summary>
        void Save();
    }
}
