/*
 * Hides the dealerChat object each time this component's object is enabled.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class DisableDealerChat : Behavior
	{
		public GameObject dealerChat;

		public void OnEnable()
		{
			this.dealerChat.SetActive(false);
		}
	}
}
