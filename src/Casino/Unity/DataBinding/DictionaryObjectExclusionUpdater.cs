using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// This handles updating the removal of objects that don't receive updated dictionary data
	/// </summary>
	public class DictionaryObjectExclusionUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		#region Serialized Members
		
		/// <summary>
		/// The list of objects in order to be excluded based on whether the dictionary data exists or not.  This array is to be set in order as the dictionaryKeys
		/// array.  This allows the possibility for each gameobject to be removed based upon the dictionary for that object to exist or not.
		/// </summary>
		[SerializeField]
		private GameObject[] availableObjects;
		
		/// <summary>
		/// The array of dictionary keys in order to be set in exact order of the availableObjects array.
		/// </summary>
		[SerializeField]
		private string[] dictionaryKeys;
		
		#endregion
		
		#region IDictionaryDataBindingUpdater implementation
		
		/// <summary>
		/// Will iterate through the list of available game objects, and using the dictionaryKeys array, sets the existence rule to the dictionary value for removal or
		/// retaining the object if the dictionary key exists or not.
		/// </summary>
		/// <param name='dictionary'>
		/// Dictionary.
		/// </param>
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			// Both arrays must be non-empty and equal in length, because index i pairs an object
			// with its key.
			if ( this.availableObjects == null || this.availableObjects.Length == 0 || this.dictionaryKeys == null || 
			    this.dictionaryKeys.Length == 0 || this.availableObjects.Length != this.dictionaryKeys.Length )
			{
				Log.instance.Error("Dynamic Data Updater invalid, cannot apply object exclusion data binding");
				return;
			}
				
			// Flag to mark the final removal of the Behavior's gameObject
			bool removeSelf = false;
			// Once any key is found, every later object is destroyed regardless of its own key. At
			// most one object survives. Example: keys A, B, C with only B and C present destroys
			// A, keeps B and destroys C.
			bool removeOthers = false;
			
			//Iterate through the available game objects to see if the dictionary has a value
			for(var i = 0; i < this.dictionaryKeys.Length; i++)
			{
				// Null slots are skipped and do not count toward choosing the kept object.
				if (this.availableObjects[i] == null) {
					continue;
				}
				
				// Each entry may list alternative keys separated by commas.
				if( !removeOthers && dictionary.GetTargetObject(this.dictionaryKeys[i].Split(',')) != null )
				{
					removeOthers = true;
				}
				else
				{
					if (this.availableObjects[i] == gameObject)
					{
						// The final removal must be set after all other logic, for now set the removeSelf Flag
						removeSelf = true;
					}
					Destroy(this.availableObjects[i]);
				}		
			}
			
			// Final decision is to see if the Behavior's gameObject gets removed in this updating
			if (removeSelf)
			{
				Destroy(this.gameObject);
			}
			
			// The updater script is removed once it has been applied
			Destroy(this);
		}
		#endregion
	}
}
