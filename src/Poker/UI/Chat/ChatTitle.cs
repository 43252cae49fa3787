/*
 * Holds the chat title widgets and lets callers change the title label text; the two sprites are
 * only serialized references.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class ChatTitle : Behavior
	{
		[SerializeField]
		private UISprite titleSprite;

		[SerializeField]
		private UILabel titleLabel;

		[SerializeField]
		private UISprite lineSprite;
		
		public void SetTitleText (string titleText)
		{
			titleLabel.text = titleText;
		}
	}
}
