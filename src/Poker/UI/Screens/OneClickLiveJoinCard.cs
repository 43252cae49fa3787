/*
 * Smart lobby card that stays hidden until its content manager first reports content. It hands the
 * play press to that manager, whose result becomes the shared starting-play flag.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.SmartLobby.UI;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	public class OneClickLiveJoinCard : SmartLobbyCard
	{
		[SerializeField] [RequireField] private OneClickLiveJoinContentManager contentManager;

		protected override void Awake()
		{
			base.Awake();

			isVisible = false;
			cardName = "OneClickLiveJoin";
		}

		private void Start()
		{
			contentManager.ReadyToDisplayContent += OnReadyToDisplayContent;
		}

		protected override void OnDestroy()
		{
			contentManager.ReadyToDisplayContent -= OnReadyToDisplayContent;
			base.OnDestroy();
		}

		protected override void ExecutePlayAction()
		{
			// The result is false when the press only opened a friends popup or the join didn't
			// start.
			SmartLobbyCard.isStartingPlay = contentManager.GoToFeaturedContent();   
		}

		private void OnReadyToDisplayContent()
		{
			NotifyVisibilityChanged(true);
		}
	}
}
