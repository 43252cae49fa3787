using UnityEngine;
using Wellezo.Casino.Utility;
using ULabel = UILabel;
using UInput = UIInput;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// Fills labels from comma-separated key lists and destroys labels whose text is empty. labels
	/// and dictionaryKeys pair by index. This component is not removed, so it can run again.
	/// </summary>
	public class DictionaryTextLabelInclusionUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		/// <summary>
		/// The labels to fill with the text found for the matching dictionary keys. A label without text is removed.
		/// </summary>
		[SerializeField]
		private ULabel[] labels;

		/// <summary>
		/// The dictionary keys to check for existence on the object.
		/// </summary>
		[SerializeField]
		public string[] dictionaryKeys = null;
		
		/// <summary>
		/// Whether to localize the text or not after getting the string from the checkable dictionary.
		/// </summary>
		[SerializeField]
		public bool[] localize = null;

		/// <summary>
		/// Whether we should try to convert the string into a currency-formatted string or not.
		/// </summary>
		[SerializeField]
		public bool[] formatAsCurrency = null;

		public UInput[] notifyUIInput = null;
		
		#region IDictionaryDataBindingUpdater implementation
		/// <summary>
		/// Updates each label with the text found for its dictionary keys, and removes the label's game object when no text is found.
		/// </summary>
		/// <param name="dictionary">A checkable dictionary just before updating the game objects.</param>
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			// localize and formatAsCurrency may be null or shorter than labels. GetOptionalFlag
			// treats missing entries as false.
			if (this.labels == null || this.labels.Length == 0 || this.dictionaryKeys == null || 
			    this.dictionaryKeys.Length == 0 || this.labels.Length != this.dictionaryKeys.Length)
			{
				Log.instance.Error("Dynamic Data Updater invalid, cannot apply object inclusion data binding");
				return;
			}
				
			// Flag to mark the final removal of the Behavior's gameObject
			bool removeSelf = false;

			//Iterate through the labels to update the text
			for(var i = 0; i < this.dictionaryKeys.Length; i++)
			{
				if ( labels [i] == null ) {
					continue;
				}

				// A comma-separated entry such as "A,B" is looked up as alternatives.
				string text = dictionary.GetTargetString(this.dictionaryKeys[i].Split(','));
				if( string.IsNullOrEmpty(text) )
				{
					if (this.labels[i].gameObject == gameObject)
					{
						// The final removal must be set after all other logic, for now set the removeSelf Flag
						removeSelf = true;
					}
					else
					{
						Destroy( this.labels[i].gameObject );
					}
				}
				else
				{
					if(GetOptionalFlag(localize, i))
					{
						// Localization runs before the currency parse.
						text = text.ZLocalize();
					}

					if(GetOptionalFlag(formatAsCurrency, i))
					{
						long currencyValue;
						if ( long.TryParse(text, out currencyValue) )
						{
							text = Wellezo.Casino.Utility.StringFormatUtility.FormatLongForShortCurrency(currencyValue);
						}
						else
						{
							Log.instance.Warning("DictionaryTextLabelInclusionUpdater: Numerical parse of '{0}' failed.", text);
						}
					}

					labels[i].text = text;
				}
			}

			// Final decision is to see if the Behavior's gameObject gets removed in this updating
			if (removeSelf)
			{
				// Destroying this game object also removes this component and any label on it.
				Destroy(this.gameObject);
			}
		}
		#endregion

		/// <summary>
		/// Returns false for a null array or an index past its end, e.g. a localize array of length
		/// 1 with index 2 gives false.
		/// </summary>
		private bool GetOptionalFlag( bool[] array, int index ) {
			if ( array != null && index < array.Length ) {
				return array[index];
			}
			return false;
		}
	}	
}
