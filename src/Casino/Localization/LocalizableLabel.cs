using UnityEngine;

namespace Wellezo.Casino.Localization
{
	[RequireComponent (typeof (UILabel))]
	public class LocalizableLabel : LocalizableUIElement
	{
		// The cached UILabel component
        protected UILabel label;
		
		// The wrapper around setting the string has no added benefit in abstraction so it is handled here per element
		public override void Localize ()
		{
			if(label == null)
			{
				label = gameObject.GetComponent<UILabel>();
			}

			// An empty key takes the label's current text and keeps it, so later calls translate
			// the original text rather than the already translated one.
			if (string.IsNullOrEmpty(key))
			{
				key = label.text;
			}

			// Check to see if our string is valid
			if (string.IsNullOrEmpty(key) == false)
			{
				// Localize the string
                string localizedString = Wellezo.Casino.Localization.Manager.instance.Localize(key);
								
				// Set the string
				label.text = localizedString;
			}
		}
	}
}
