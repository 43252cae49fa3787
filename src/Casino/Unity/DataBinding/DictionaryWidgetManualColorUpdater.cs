using System;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// A DataBinding updater to check for values in a dictionary on a widget's color
	/// </summary>
	public class DictionaryWidgetManualColorUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		[SerializeField]
		private UIWidget widget = null;
		
		[SerializeField]
		private string dictionaryKey = null;
		
		/// <summary>
		/// Used only when the key holds a bool: true picks this colour and false picks
		/// keyEqualsFalseColor.
		/// </summary>
		[SerializeField]
		private Color keyEqualsTrueColor;
		
		[SerializeField]
		private Color keyEqualsFalseColor;
		
		/// <summary>
		/// Used when the key exists with a value that is not a bool.
		/// </summary>
		[SerializeField]
		private Color keyFoundColor;
		
		/// <summary>
		/// Every call sets one of the four colours, so the widget's original colour is never put
		/// back.
		/// </summary>
		[SerializeField]
		private Color keyNotFoundColor;
		
	    #region MonoBehavior overrides
		
		private void Awake()
		{
			AssertTrue(this.widget != null, "DictionaryWidgetManualColorUpdater widget is not set");
			AssertTrue(! String.IsNullOrEmpty(this.dictionaryKey), "DictionaryWidgetManualColorUpdater dictionaryKey is not set");
		}
		
		#endregion
		
		#region IDictionaryDataBindingUpdater
		
		/// <summary>
		/// Check the value of the dictionary with the data binding style, checking for a value to determine if the widget should
		/// retain the color, or set to the exist values, independant of the original value.
		/// </summary>
		/// <param name='dictionary'>
		/// The data binding dictionary
		/// </param>
		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			if (dictionary == null)
			{
				Log.instance.Error("DictionaryWidgetManualColorUpdater UpdateFromDictionary ignored on null dictionary");
				return;
			}
			
			if (dictionary.Contains(this.dictionaryKey))
			{
				// The bool check comes first, so a false value picks keyEqualsFalseColor rather
				// than keyFoundColor.
				if (dictionary.KeyIsType<bool>(this.dictionaryKey))
				{
					this.widget.color = dictionary.GetBool(this.dictionaryKey) == true ? this.keyEqualsTrueColor : this.keyEqualsFalseColor;
				}
				else
				{
					this.widget.color = this.keyFoundColor;
				}
			}
			else
			{
				this.widget.color = this.keyNotFoundColor;
			}
		}
		
		#endregion//IDictionaryDataBindingUpdater
	}
}
