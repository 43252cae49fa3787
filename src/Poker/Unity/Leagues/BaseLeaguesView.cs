/*
 * Holds an optional LeaguesContainerPopup set through SetContainer, and gives subclasses helpers
 * that forward to the container's ClearView, Dismiss and Refresh. Each helper does nothing while
 * no container has been set.
 */
#define CASINO_LOG

using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Casino;
using Wellezo.Casino.Social;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Unity.Leagues
{
	public abstract class BaseLeaguesView : Behavior
	{
		private LeaguesContainerPopup container;

		public void SetContainer(LeaguesContainerPopup container)
		{
			this.container = container;
		}

		/// <summary>
		/// Each subclass sets up its own state here; nothing in this class calls it.
		/// </summary>
		public abstract void Initialize();


		protected void DismissSelf()
		{
			if(this.container != null)
			{
				container.ClearView();
			}
		}
		
		protected void DismissContainer()
		{
			if(container != null)
			{
				container.Dismiss();
			}
		}

		protected void RefreshContainer()
		{
			if(container != null)
			{
				container.Refresh();
			}
		}
	}
}
