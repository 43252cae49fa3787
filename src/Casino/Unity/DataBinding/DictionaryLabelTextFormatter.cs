using UnityEngine;
using Wellezo.Casino.Utility;
using ULabel = UILabel;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// Formats the pre-existing contents of a <see cref="ULabel"/> with dictionary data.
	/// </summary>
	public class DictionaryLabelTextFormatter : Behavior, IDictionaryDataBindingUpdater
	{
		#region Nested Classes
		
		/// <summary>
		/// Key details for a <see cref="DictionaryLabelTextFormatter" />
		/// </summary>
		[System.Serializable]
		#pragma warning disable 0649
		private sealed class FormatKey
		{
			/// <summary>The key to use to find value in the data</summary>
			public string key = string.Empty;
			
			/// <summary>Format value as currency</summary>
			public bool formatValueAsCurrency;
		}
		
		#endregion Nested Classes
		
		#region Serialized Members
		
		/// <summary>The <see cref="ULabel" /> that contains the text to format</summary>
		[SerializeField]
		private ULabel label = null;
		
		/// <summary>The data keys used to pull formatting data from the <see cref="CheckableDictionary"/> passed to <see cref="UpdateFromDictionary" /></summary>
		[SerializeField]
		private FormatKey[] formatKeys = new FormatKey[0];
		#pragma warning restore 0649
		
		#endregion Serialized Members
		
		#region IDictionaryDataBindingUpdater Implementation
		
		/// <summary>Formats the pre-existing contents of a <see cref="ULabel"/> with dictionary data</summary>
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			if (label == null)
			{
				Log.instance.Warning("class\"DictionaryLabelTextFormatter\" method=\"UpdateFromDictionary\" msg=\"Cannot update label from dictionary because Label is not set.\"");
				return;
			}
			
			// One slot per format key, by position: entry i fills {i} in the label's text.
			string[] formatArgs = new string[formatKeys.Length];
			
			int index = 0;
			
			foreach(var formatKey in formatKeys)
			{
				string value = dictionary.GetString(formatKey.key, string.Empty);
				// An empty value leaves its slot null, and string.Format renders a null argument
				// as empty text.
				if (string.IsNullOrEmpty(value)) {
					Log.instance.Warning("class=\"DictionaryLabelTextUpdater\" method=\"UpdateFromDictionary\" msg=\"Found null or empty format value\" key=\"{0}\"", formatKey.key);
				}
				else if(formatKey.formatValueAsCurrency)
				{
					long longValue;
					// A value that is not a number is shown raw rather than dropped.
					if (long.TryParse(value, out longValue))
					{
						formatArgs[index] = Wellezo.Casino.Utility.StringFormatUtility.FormatLongForShortCurrency(longValue);
					}
					else
					{
						Log.instance.Warning("class=\"DictionaryLabelTextUpdater\" method=\"UpdateFromDictionary\" msg=\"Format key configured to format value as currency but value was not a number\" key=\"{0}\" value=\"{1}\"", formatKey.key, value);
						formatArgs[index] = value;
					}
				}
				else
				{
					formatArgs[index] = value;
				}
				
				index++;
			}
			
			// The label's current text is the format string and gets overwritten. A second call
			// therefore finds no placeholders left. A placeholder index at or past
			// formatKeys.Length makes string.Format throw.
			label.text = string.Format(label.text, formatArgs);
		}
		#endregion
	}
}
