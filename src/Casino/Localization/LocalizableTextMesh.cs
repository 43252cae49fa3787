using UnityEngine;

namespace Wellezo.Casino.Localization
{
	[RequireComponent (typeof (TextMesh))]
	public class LocalizableTextMesh : LocalizableUIElement
	{
		/// <summary>
		/// Set in the inspector or fetched on the first Localize call.
		/// </summary>
		public TextMesh textMesh;

		public override void Localize ()
		{
			if(textMesh == null)
			{
				textMesh = gameObject.GetComponent<TextMesh>();
			}

			// As in LocalizableLabel, the text becomes the key once, so repeated Localize calls
			// stay stable.
			if (string.IsNullOrEmpty(key))
			{
				key = textMesh.text;
			}
			
			// Check to see if our string is valid
			if (string.IsNullOrEmpty(key) == false)
			{
				// Localize the string
				string localizedString = Wellezo.Casino.Localization.Manager.instance.Localize(key);
				
				// Set the string
				textMesh.text = localizedString;
			}

		}
	}
}
