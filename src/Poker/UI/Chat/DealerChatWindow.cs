/*
 * Dealer chat log: replays a queue of plain strings in queue order, each as an unnamed row. A null
 * queue adds nothing.
 */
namespace Wellezo.Poker.UI.Chat
{
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Chat;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.UI.Popups;

	public class DealerChatWindow : ChatWindow
	{
		public void LoadCachedMessages(Queue<string> chatCache)
		{
			if(chatCache != null)
			{
				foreach (string message in chatCache)
				{
					this.AddChatMessage(message);
				}
			}
		}
	}
}
