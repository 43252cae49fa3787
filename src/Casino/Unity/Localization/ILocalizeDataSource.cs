/*
 * Contract that returns the localized text stored under a given key.
 */
namespace Wellezo.Casino.Unity.Localization
{
	public interface ILocalizeDataSource
	{
		string GetLocalizedTextFromKey(string key);
	}
}
