using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Features.Zade;

namespace Wellezo.Poker.Unity.Zade
{
	/// <summary>
	/// Lobby banner for one ad that reports clicks, timeouts and closes before acting on them.
	/// </summary>
	public class ZadeLobbyBanner : OneImageBanner
	{
		//This is a reference to the ad related to this pp banner
		public Zap.Ad currentAd;
		
		//when the user click 
		public void OpenImageURL()
		{
			//Retrieving the ZADE manager from the App features
			ZadeAdManager manager = CasinoApp.instance.features.GetLoadedFeature<ZadeAdManager>("ZadeAdManager");
			
			//just validation
			if (manager == null || currentAd == null)
			{
				// Without the manager or an ad nothing opens and no click is tracked.
				Log.instance.Warning("ZadeAdManager or current ad is null while tryign to open the ImageURL");
				return;
			}
			
			//just sending some track for branding purposes
			SendZTrack("click");
			
			//Ask the manager to open the URL in the ad
			manager.OpenAdRedirect(currentAd);
		}
		
		/// <summary>
		/// The timeout is tracked before the base dismissal runs.
		/// </summary>
		public override void DismissOnTimer()
		{
			//just sending some track for branding purposes
			SendZTrack("timeout");
			
			//going with the standard base implementation
			base.DismissOnTimer();
		}
		
		public void DismissMe()
		{
			//just sending some track for branding purposes
			SendZTrack("close");
			
			//going with the standard dissmiss implementation
			this.Dismiss();
		}
		
		/// <summary>
		/// With no ad the creative id and type are sent as empty strings.
		/// </summary>
		public void SendZTrack(string genus)
		{	
			//just setting some defaults 
			string creativeId = string.Empty;
			string ztrackCreativeType = string.Empty;
			
			//if we have an ad the we load these info
			if (currentAd != null)
			{
				creativeId = currentAd.SlotName; //the id is the slot name in the ad
				ztrackCreativeType = currentAd.CreativeType.ToString(); //just gettinf the type in string
			}
			
			//track
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("flow", string.Empty, "marketing_banner", "lobby", creativeId , ztrackCreativeType, genus, null, null);
		}
	}
}
