/*
 * Recolors a UIWidget from a dictionary string converted by ToColor. The color is left unchanged
 * when the value is missing or empty.
 */
using UnityEngine;
using Wellezo.Casino.Utility;
using UWidget = UIWidget;

namespace Wellezo.Casino.Unity.DataBinding
{
	public class DictionaryWidgetColorUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		public UWidget widget;
		public string dictionaryKey;

		#region IDictionaryDataBindingUpdater implementation

		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			// Both guards log and return before the dictionary is read.
			if (widget == null)
			{
				Log.instance.Error("Cannot update widget from dictionary because widget is not set!");
				return;
			}
			
			if (string.IsNullOrEmpty(dictionaryKey))
			{
				Log.instance.Error("Cannot update widget from dictionary because Dictionary Key is not set!");
				return;
			}
			
			var color = dictionary.GetString(dictionaryKey, string.Empty);
			// Skipping empty values means a missing key keeps the widget's previous color.
			if (!string.IsNullOrEmpty(color)) {
				widget.color = color.ToColor();
			}
		}
		
		#endregion
	}
}
