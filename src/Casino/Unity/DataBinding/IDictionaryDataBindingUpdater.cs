/*
 * Contract for objects that refresh their bound values from a CheckableDictionary.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
	public interface IDictionaryDataBindingUpdater
	{
		void UpdateFromDictionary(CheckableDictionary dictionary);
	}
}
