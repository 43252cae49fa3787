using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.Utility;
using ULabel = UILabel;
using UInput = UIInput;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// Picks label text through dictionaryKeys, then fills {0}, {1}... from dictionaryFormatKeys.
	/// It does not declare IDictionaryDataBindingUpdater.
	/// </summary>
	public class DictionaryLabelFormattedTextUpdaterMultipleDictionaries : Behavior
	{
		[SerializeField]
		public ULabel label = null;
		[SerializeField]
		public string[] dictionaryKeys = null;
		/// <summary>
		/// These are labels associated to a {0} or {1} in a formatted text field (ex: "Max Cap Amount {0} Max Amount Left {1}")
		/// </summary>
		[SerializeField]
		public string[] dictionaryFormatKeys = null;
		[SerializeField]
		public bool localize = false;
		[SerializeField]
		public bool formatAsCurrency = false;
		public UInput notifyUIInput = null;
		
		#region IDictionaryDataBindingUpdater implementation

		/// <summary>
		/// Updates the label with the text found for the dictionary keys, replacing its {0}, {1}... tokens with the values found for the format keys.
		/// </summary>
		/// <param name='dictionary'>
		/// Dictionary.
		/// </param>
		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			if (label == null)
			{
				Log.instance.Error("Cannot update label from dictionary because Label is not set!");
				return;
			}
			
			//Get main label's text
			if( dictionaryKeys == null || dictionaryKeys.Length <=0 )
			{
				Log.instance.Error("Cannot update label from dictionary because Dictionary Keys are not set!");
				return;
			}
			// The whole key array is passed in a single lookup.
			string labelText = dictionary.GetTargetString(dictionaryKeys);

			if (localize && !string.IsNullOrEmpty(labelText))
			{
				labelText = labelText.ZLocalize();
			}

			//Format the label's text
			if ( !string.IsNullOrEmpty(labelText) && dictionaryFormatKeys.Length > 0 )
			{
				Dictionary<string, string> replaceTokens = new Dictionary<string, string>();
				// iterate over each format key and replace the tokens until done
				for (int formatIndex=0; formatIndex < dictionaryFormatKeys.Length; ++formatIndex)
				{
					// build up the token to format
					string formatKey = string.Format("{0}{1}{2}", "{", formatIndex, "}");
					
					// get the corresponding value for it in the dictionary keys
					string formatValue = dictionary.GetTargetString(dictionaryFormatKeys[formatIndex].Split(','));
						
					// set it in the dictionary to pass through to format as a group
					replaceTokens.Add(formatKey, formatValue);
				}
				// Localization runs before substitution, so ZLocalize receives the unfilled
				// text.
				labelText = labelText.TokenizeUsingDictionary(replaceTokens);		
			}

			if (!string.IsNullOrEmpty(labelText))
			{
				if(formatAsCurrency)
				{
					long currencyValue;
					// Only text that is a whole integer becomes currency. On a failed parse the
					// text is kept as is and a warning is logged.
					if ( long.TryParse(labelText, out currencyValue) )
					{
						labelText = Wellezo.Casino.Utility.StringFormatUtility.FormatLongForShortCurrency(currencyValue);
					}
					else
					{
						Log.instance.Warning("DictionaryLabelFormattedTextUpdaterMultipleDictionaries: Numerical parse of '{0}' failed.", labelText);
					}
				}
			}
			// Written even when empty, which clears whatever the label showed before.
			label.text = labelText;
			
			if (notifyUIInput != null)
			{
				notifyUIInput.value = labelText;
			}	
		}
		
		#endregion
	}
}
