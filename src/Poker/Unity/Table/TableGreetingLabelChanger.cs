using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.Unity.Table
{
	/// <summary>
	/// Mirrors the table greeting on one label, enabling the label with the greeting's visibility
	/// and copying its text.
	/// </summary>
	public class TableGreetingLabelChanger : Behavior, ITableGreetingReceiver
	{
		public UILabel label;
		
		public void DisplayTableGreetingText(bool displayed)
		{
			label.enabled = displayed;
		}
		
		public void SetTableGreetingText(string text)
		{
			label.text = text;
		}
	}
}
