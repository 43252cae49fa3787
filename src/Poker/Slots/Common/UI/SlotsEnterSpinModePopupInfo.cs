/*
 * Popup settings for entering a spin mode: title and body texts that are either localized or
 * plainly formatted, plus a check that every required string is set.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.UI
{
	[System.Serializable]
	public class SlotsEnterSpinModePopupInfo : SlotsSpinModePopupInfo
	{
		public string title;
		public string body;
		public float displayTime = 1.5f;
		/// <summary>
		/// Get LPU version of title
		/// </summary>
		/// <param name="formatArgs">Format arguments</param>
		public string GetTitle(params object[] formatArgs)
		{
			// The inherited localize flag picks ZLocalize with the arguments; otherwise the text
			// is a string.Format pattern, so any literal braces in it must be doubled.
			return localize ? title.ZLocalize(formatArgs) : string.Format(title, formatArgs);
		}

        /// <summary>
		/// Get LPU version of Body
		/// </summary>
		/// <param name="formatArgs">Format arguments</param>
		public string GetBody(params object[] formatArgs)
		{
			return localize ? body.ZLocalize(formatArgs) : string.Format(body, formatArgs);
		}

        public override bool isValid()
        {
            string[] strList = new string[] {
                prefabName,
				title,
				body
            };
            bool isValid  = true;

            // Stops at the first null or empty string, so a missing prefabName, title or body
            // makes the info invalid.
            foreach (string item in strList)
            {
                if (string.IsNullOrEmpty(item))
                {
                    isValid = false;
                    break;
                }
            }

            return isValid;
        }
    }
}
