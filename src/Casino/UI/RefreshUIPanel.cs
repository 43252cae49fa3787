using UnityEngine;

namespace Wellezo.Casino.UI
{
	/// <summary>
	/// A simple component that will refresh a UIPanel when the game object is enabled.
	/// Useful for when there are complications / ordering issues that cause a UIPanel
	/// to not be hooked up until after Start happens.
	/// </summary>
	public class RefreshUIPanel : Wellezo.Casino.Unity.Behavior
	{
		public UIPanel panel;

		private void OnEnable()
		{
			// Nothing happens with no panel assigned, and the refresh runs on every enable, not
			// only the first.
			if (panel != null)
			{
				panel.Refresh();
			}
		}
	}
}
