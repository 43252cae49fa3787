using Wellezo.Casino.Unity;
using Wellezo.Poker.SmartLobby.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	/// <summary>
	/// Shows arrows one at a time over the enabled lobby cards, from left to right.
	/// </summary>
	public class FtueArrowDisplayer : Behavior
	{
		private class LobbyCard
		{
			public bool isEnabled;
			public float xPositionOfCard;
		}

		public float delayBeforeFirstArrowSeconds = 1.0f;
		public float delayBetweenArrowsSeconds = 1.0f;

		public Transform[] arrows;
		private List<LobbyCard> lobbyCards;
		
		private void Awake()
		{
			foreach(var t in arrows)
			{
				AssertTrue(t != null, "arrow was null", "FTUE", "lobby");
				t.gameObject.SetActive(false);
			}
		}

		public void SetSmartLobbyContainer(FillSmartLobbyScript cardContainer)
		{
			// Each call starts a new list, dropping cards gathered earlier.
			lobbyCards = new List<LobbyCard>();

			foreach(SmartLobbyCard card in cardContainer.loadedSmartLobbyCards)
			{
				SetupSmartLobbyCard(card.transform, card.isGameModeEnabled);
			}
		}

		private void SetupSmartLobbyCard(Transform cardTransform, bool isEnabled)
		{
			AssertTrue(cardTransform != null, "cardTransform was null", "lobby", "lobbycards");
			
			var xPosition = cardTransform.position.x;
			var lobbyCard = new LobbyCard();
			lobbyCard.isEnabled = isEnabled;
			lobbyCard.xPositionOfCard = xPosition;

			//sorted insert by xPositionOfCard
			int index = 0;
			// The card is inserted before the first card with a greater x, so cards with equal x
			// keep arrival order. Example: with cards at x 0 and 5, a new card at x 3 goes to
			// index 1.
			int count = lobbyCards.Count;
			for (index = 0; index < count; index++)
			{
				if (lobbyCards[index].xPositionOfCard > xPosition)
				{
					//we've found the position to insert
					break;
				}
			}
			lobbyCards.Insert(index, lobbyCard);
			
			//we've gathered all the data we need to animate the arrows
			if(lobbyCards.Count >= arrows.Length)
			{
				StartCoroutine(AnimateArrows());
			}
		}

		
		//loop through the arrays and place the arrows over the cards, if they are enabled card.
		private System.Collections.IEnumerator AnimateArrows()
		{
			yield return new WaitForSeconds(delayBeforeFirstArrowSeconds);

			int numArrows = arrows.Length;
			for (int i = 0; i < numArrows; i++)
			{
				//only put arrows over the enabled cards, then wait before the next arrow appears
				if (lobbyCards[i].isEnabled) 
				{
					arrows[i].SetX(lobbyCards[i].xPositionOfCard);
					arrows[i].gameObject.SetActive(true);
					yield return new WaitForSeconds(delayBetweenArrowsSeconds);
				}
			}
		}
	}
}
