/*
 * On Awake, pushes into the localization Manager each translation whose language matches the
 * manager's current language. Each key gets the string for that language only, taken once at
 * Awake.
 */
using UnityEngine;
using Wellezo.Casino.Localization;

namespace Wellezo.Casino.Unity.Localization
{
	public sealed class LocalizationTable : Behavior
	{
		[SerializeField]
		private string[] localizationKeys = null;
		
		[System.Serializable]
		private sealed class TranslationByLanguage
		{
			public string language = string.Empty;
			public string translation = string.Empty;
		}

		[System.Serializable]
		private sealed class Translation
		{
			public string localizationKey = string.Empty;
			public TranslationByLanguage[] translationsByLanguage = new TranslationByLanguage[0];
		}

		[SerializeField]
		private Translation[] translations;
		
		void Awake()
		{
			foreach (Translation translation in translations)
			{
				foreach (TranslationByLanguage translationByLanguage in translation.translationsByLanguage)
                {
					// This is an exact string comparison against currentLanguage. If a key lists
					// the same language twice, both entries are passed to AddLocalizedString in
					// array order.
					if (translationByLanguage.language == Manager.instance.currentLanguage)
					{
                        Manager.instance.AddLocalizedString(translation.localizationKey, translationByLanguage.translation);
					}
				}
			}
		}
	}
}
