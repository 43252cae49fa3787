/*
 * Serializable text settings for a machine type's popup. GetTitle and GetBody either localize the
 * text as a key with the arguments or use it as a plain format string, depending on localize.
 */
using System;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.UI
{
	[Serializable]
	public class MachineTypePopupInfo
	{
		public string spinModeName;
		public string prefabName;
		public string title;
		public string body;
		public bool localize;

		public string GetTitle(params object[] formatArgs)
		{
			return this.localize ? this.title.ZLocalize(formatArgs) : string.Format(this.title, formatArgs);
		}
		
		public string GetBody(params object[] formatArgs)
		{
			return this.localize ? this.body.ZLocalize(formatArgs) : string.Format(this.body, formatArgs);
		}
	}
}
