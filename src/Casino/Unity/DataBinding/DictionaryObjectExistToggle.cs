/*
 * On each update, destroys a configured object when a dictionary key is missing or holds false.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
	public class DictionaryObjectExistToggle : Behavior, IDictionaryDataBindingUpdater
	{
		[SerializeField]
		private GameObject toggleObject;
		
		[SerializeField]
		private string dictionaryKey;
		
		
		#region IDictionaryDataBindingUpdater implementation
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			if (toggleObject == null)
			{
				Log.instance.Error("Cannot toggle object from dictionary because Toggle Object is not set!");
				return;
			}
			
			if (string.IsNullOrEmpty(dictionaryKey))
			{
				Log.instance.Error("Cannot toggle object from dictionary because Dictionary Key is not set!");
				return;
			}
			
			// A bool value decides by its own value, so a present key set to false counts as
			// missing. A value of any other type counts as present whenever the key exists.
			bool hasKey = true;
			if (dictionary.KeyIsType<bool>(dictionaryKey))
			{
				hasKey = dictionary.GetBool(dictionaryKey);
			}
			else
			{
				hasKey = dictionary.Contains(dictionaryKey);
			}

			if (hasKey == false)
			{
				// When the target is another object, only it and this component are destroyed.
				// When the target is this game object, destroying it removes this component too.
				if (toggleObject != gameObject)
				{
					Destroy(toggleObject);
					Destroy(this);
				}
				else
				{
					Destroy(gameObject);
				}
			}
		}
		#endregion
	}
}
