using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.UI
{
	[System.Serializable]
	public class SlotsExitSpinModePopupInfo : SlotsSpinModePopupInfo
	{
		public string lostTitle;
		public string winTitle;
		public string lostBody;
		public string winBody;
		/// <summary>
		/// Get LPU version of Lost Title
		/// </summary>
		/// <param name="formatArgs">Format arguments</param>
		public string GetLostTitle(params object[] formatArgs)
		{
			// With localize off, lostTitle is used as a composite format string. The same applies
			// to the other three getters.
			return localize ? lostTitle.ZLocalize(formatArgs) : string.Format(lostTitle, formatArgs);
		}

		/// <summary>
		/// Get LPU version of win title
		/// </summary>
		/// <param name="formatArgs">Format arguments</param>
		public string GetWinTitle(params object[] formatArgs)
		{
			// The win and lost texts are separate fields. The caller chooses which pair to show.
			return localize ? winTitle.ZLocalize(formatArgs) : string.Format(winTitle, formatArgs);
		}

        /// <summary>
		/// Get LPU version of lost body
		/// </summary>
		/// <param name="formatArgs">Format arguments</param>
		public string GetLostBody(params object[] formatArgs)
        {
            return localize ? lostBody.ZLocalize(formatArgs) : string.Format(lostBody, formatArgs);
        }

        /// <summary>
		/// Get LPU version of win body
		/// </summary>
		/// <param name="formatArgs">Format arguments</param>
		public string GetWinBody(params object[] formatArgs)
        {
            return localize ? winBody.ZLocalize(formatArgs) : string.Format(winBody, formatArgs);
        }

        public override bool isValid()
        {
            string[] strList = new string[] {
                prefabName,
				lostTitle,
				lostBody,
				winTitle,
				winBody
            };
            // Valid only when prefabName and all four texts are non-empty. One missing text makes
            // the whole popup invalid.
            bool isValid  = true;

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
