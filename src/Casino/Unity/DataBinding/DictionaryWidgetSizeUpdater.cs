/*
 * Sets a UIWidget's width, height or both from integer dictionary values. Either key may be left
 * empty so that dimension is left alone.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
	public class DictionaryWidgetSizeUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		public UIWidget widget;
		public string widthKey;
		public string heightKey;
		
		#region IDictionaryDataBindingUpdater implementation

		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			if (widget == null)
			{
				Log.instance.Error("Cannot update widget size from dictionary because this.widget is not set");
				return;
			}
			
			bool hasWidthKey = !string.IsNullOrEmpty(widthKey);
			bool hasHeightKey = !string.IsNullOrEmpty(heightKey);
			
			// The update is logged and skipped only when both keys are empty.
			if (!hasWidthKey && !hasHeightKey)
			{
				Log.instance.Error("Cannot update widget size from dictionary because Dictionary Key is not set!");
				return;
			}
			
			if (hasWidthKey) {
				// The widget's current size is passed as the fallback, so a missing width value
				// keeps, for example, a width of 120 unchanged.
				widget.width = dictionary.GetInt(widthKey, widget.width);
			}
			
			if (hasHeightKey) {
				widget.height = dictionary.GetInt(heightKey, widget.height);
			}
		}
		
		#endregion
	}
}
