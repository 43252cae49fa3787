using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// Shows or hides an object based on a dictionary key. Unlike DictionaryObjectExistToggle, it
	/// never destroys anything.
	/// </summary>
	public class DictionaryObjectActiveToggle : Behavior, IDictionaryDataBindingUpdater
	{
		/// <summary>
		/// The object to be toggled based upon whether its dictionary key exists or not. By default it is the object on which this behavior exists.
		/// </summary>
		[SerializeField]
		private GameObject toggleObject;
		
		/// <summary>
		///The dictionary key to check for existence on the object.
		/// </summary>
		[SerializeField]
		private string dictionaryKey;
		
		/// <summary>
		/// The activate boolean dictates if the logic is opposite of the value that was originally set.  True also gives a
		/// true activation state on dictionary key existence.  False will give an inactive state on dictionary key existence.
		/// </summary>
		[SerializeField]
		private bool activate = true;
		
		
		#region Behavior overrides
		
		void Awake()
		{
			// by default it should toggle the object this is on, if none is provided
			if (toggleObject == null)
			{
				toggleObject = this.gameObject;
			}
			
			if (string.IsNullOrEmpty(dictionaryKey))
			{
				Log.instance.Error("DictionaryObjectActiveToggle.Awake: invalid dictionaryKey!");
				// Logging is the only effect here. Nothing stops later updates from running with
				// the empty key.
				return;
			}
		}
		
		#endregion//Behavior overrides
		
		#region IDictionaryDataBindingUpdater
		
		/// <summary>
		/// It should be run at down the checkable dictionary tree the value of whether a dictionary key exists. Then it will toggle the visibility on
		/// a game object.  Unlike the original class that likely inspired this one (DictionaryObjectExistToggle), this updater class will simply toggle the
		/// game object being active or not, and not removing the object now.
		/// </summary>
		/// <param name="dictionary">A checkable dictionary just before updating the game objects.</param>
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			// A bool value decides directly. With activate true the object is active when the
			// value is true; with activate false, when it is false.
			if (dictionary.KeyIsType<bool>(dictionaryKey))
			{
				var val = dictionary.GetBool(dictionaryKey);
				this.toggleObject.SetActive(this.activate == val);
			}
			else
			{
				// The value is not a bool, check to see if the key exsits and if the activate value is equal, then set the active state
				this.toggleObject.SetActive(this.activate == dictionary.Contains(dictionaryKey));
			}
			
		}
		
		#endregion//IDictionaryDataBindingUpdater
	}	
}
