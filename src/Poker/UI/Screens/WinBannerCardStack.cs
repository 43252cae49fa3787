/*
 * Shows a rank sprite and a stack of layered card objects on a win banner. DisplayCardStack sets
 * the rank sprite first. For counts above one, it activates one fewer card object than the count
 * and asks the UITable to reposition them on the next frame. Disabling the component hides every
 * card object again.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
	public class WinBannerCardStack : Wellezo.Casino.Unity.Behavior
	{
		private static readonly string[] RankToSpriteNameMap = new string[]
		{
			"Ace",
			"Two",
			"Three",
			"Four",
			"Five",
			"Six",
			"Seven",
			"Eight",
			"Nine",
			"Ten",
			"Jack",
			"Queen",
			"King",
			"Ace"
		};
		[RequireField]
		[SerializeField]
		private UISprite rankSprite;
		[SerializeField]
		private UITable cardTable;
		[SerializeField]
		private GameObject[] cardObjects;
		
		/// <summary>
		/// Drops any deferred Reposition that DisplayCardStack queued with this component as
		/// requester.
		/// </summary>
		public void OnDestroy()
		{
			CasinoUtility.CancelInvokeByRequester(this);
		}
		
		public void OnDisable()
		{
			if (this.cardObjects != null)
			{
				for (int i = 0; i < this.cardObjects.Length; i++)
				{
					this.cardObjects[i].SetActive(false);
				}
			}
		}
		
		public void DisplayCardStack(Card.Rank rank, int numCardsToShow)
		{
			this.SetRankSprite(rank);
			// The rank sprite counts as one card, so numCardsToShow 3 activates 2 layered card
			// objects. A count of 1 or less leaves the card objects as they were.
			int stackCount = numCardsToShow - 1;
			if (stackCount > 0)
			{
				if (this.cardTable == null)
				{
					Singleton<Log>.instance.Error("WinBannerCardStack: UITable component is null. Not showing layered cards.");
					return;
				}
				this.ShowStack(stackCount);
				CasinoUtility.InvokeOnNextFrame(this, new InvocationHandler(this.cardTable.Reposition));
			}
		}
		
		private void SetRankSprite(Card.Rank rank)
		{
			if ((int)rank < 1 || (int)rank > WinBannerCardStack.RankToSpriteNameMap.Length)
			{
				Singleton<Log>.instance.Error("WinBannerCardStack::SetRankSprite unknown rank=\"{0}\"", new object[]
				{
					rank
				});
			}
			// Ranks are 1-based: rank 1 reads index 0 and rank 14 reads index 13, and both give
			// "Ace".
			this.rankSprite.spriteName = WinBannerCardStack.RankToSpriteNameMap[(int)rank - 1];
			this.rankSprite.MarkAsChanged();
		}
		
		private void ShowStack(int numCardsToShow)
		{
			if (this.cardObjects == null || this.cardObjects.Length < numCardsToShow)
			{
				Singleton<Log>.instance.Error("WinBannerCardStack: stackedCard={0} is greater than available cardObjects={1}", new object[]
				{
					numCardsToShow,
					(this.cardObjects != null) ? this.cardObjects.Length : -1
				});
				return;
			}
			for (int i = 0; i < this.cardObjects.Length; i++)
			{
				// Activates the first numCardsToShow objects and deactivates the rest. With 4
				// objects and 2 requested, indices 0 and 1 show.
				this.cardObjects[i].SetActive(i < numCardsToShow);
			}
		}
	}
}
