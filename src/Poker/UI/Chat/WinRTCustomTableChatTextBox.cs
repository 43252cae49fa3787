/*
 * Adds nothing to WinRTBaseTextBox, so it carries only the inherited customBoxStyle field.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class WinRTCustomTableChatTextBox : WinRTBaseTextBox
	{
	}
}
