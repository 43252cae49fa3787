using System;
using UnityEngine;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Quality setting helpers.
	/// </summary>
	public class QualitySettingHelpers
	{
		#region public methods
		/// <summary>
		/// Sets the quality setting by name.
		/// </summary>
		/// <returns><c>true</c>, if quality setting by name was set, <c>false</c> otherwise.</returns>
		/// <param name="qualitySettingName">Quality setting name.</param>
		public static bool SetQualitySettingByName(string qualitySettingName)
		{
			// Returns false and leaves the current level unchanged when no level has this name.
			int index;
			
			if (!GetQualitySettingByName (qualitySettingName, out index)) {
				Log.instance.Warning("Could not find quality setting: " + qualitySettingName);
				return false;
			}
				
			QualitySettings.SetQualityLevel(index);
			return true;
		}
		
		/// <summary>
		/// Gets the quality setting by name.
		/// </summary>
		/// <returns><c>true</c>, if quality setting by name was found, <c>false</c> otherwise.</returns>
		/// <param name="qualitySettingName">Quality setting name.</param>
		/// <param name="index">Index it was found at and could be set to</param>
		public static bool GetQualitySettingByName(string qualitySettingName, out int index)
		{
			
			index = -1;
			
			string[] qualitySettingsNames = QualitySettings.names;
			for (int qSettings = 0, qSettingsCount = qualitySettingsNames.Length; 
				qSettings < qSettingsCount;
				qSettings++) 
			{
				string currentQSettings = qualitySettingsNames[qSettings];
				// Names compare exactly and case-sensitively. The first match wins, and index
				// stays -1 when nothing matches.
				if (currentQSettings == qualitySettingName) {
					index = qSettings;
					return true;
				}
			}
			
			return false;
		}
		#endregion		
	}
}
