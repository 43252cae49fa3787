/*
 * Writes a dictionary string into a label, optionally localizing it and then reformatting it as
 * short currency, and copies the final text into an optional UIInput.
 */
using UnityEngine;
using Wellezo.Casino.Utility;
using ULabel = UILabel;
using UInput = UIInput;

namespace Wellezo.Casino.Unity.DataBinding
{
	public class DictionaryLabelTextUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		[SerializeField]
		public ULabel label = null;
		[SerializeField]
		public string dictionaryKey = null;
		[SerializeField]
		public UInput notifyUIInput = null;
		[SerializeField]
		public bool localize = false;
		[SerializeField]
		public bool formatAsCurrency = false;
		
		#region IDictionaryDataBindingUpdater implementation

		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			if (label == null)
			{
				Log.instance.Error("Cannot update label from dictionary because Label is not set!");
				return;
			}
			
			if (string.IsNullOrEmpty(dictionaryKey))
			{
				Log.instance.Error("Cannot update label from dictionary because Dictionary Key is not set!");
				return;
			}
			
			// A missing key gives an empty string, which skips localization and currency
			// formatting and blanks the label.
			string labelText = dictionary.GetString(dictionaryKey, string.Empty);

			if (!string.IsNullOrEmpty(labelText))
			{
				if(localize)
				{
					labelText = labelText.ZLocalize();
				}
				
				// Currency parsing runs on the localized text. A value that does not parse as a
				// long is logged and shown unchanged.
				if(formatAsCurrency && !string.IsNullOrEmpty(labelText))
				{
					long currencyValue;
					if ( long.TryParse(labelText, out currencyValue) )
					{
						labelText = Wellezo.Casino.Utility.StringFormatUtility.FormatLongForShortCurrency(currencyValue);
					}
					else
					{
						Log.instance.Warning("DictionaryLabelTextUpdater: Numerical parse of '{0}' failed.", labelText);
					}
				}
			}
			label.text = labelText;
			
			// The input receives exactly the text the label shows.
			if (notifyUIInput != null)
			{
				notifyUIInput.value = labelText;
			}	
		}
		
		#endregion
		
	}
}
