/*
 * Keeps at most one rewarded video per ad slot: a self-rescheduling update loop precaches videos
 * while the feature data allows it, and callers use RequestVideo or ShowVideo to get a result
 * through a VideoResult callback. Those callbacks are stored per slot and resolved in OnAdChanged,
 * which reacts to each video's state changes by updating shared failure counts, cooldown timers
 * and remaining views, then raises the static DataChanged event. A separate path offers a popup
 * after a lucky bonus is dismissed, limited by a per-user cooldown kept in local storage. Dispose
 * must be called to stop the loop and release the static event subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Network;

using Wellezo.Casino.Tracking.ZTrack;

using Debug = UnityEngine.Debug;
using Wellezo.Casino.Tracking.ZPerf;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.UI.Popups.LuckyBonus;
using Wellezo.Casino.Unity.Dispatcher;

namespace Wellezo.Poker.Features.Zade {

	/// <summary>
	/// Subscribes to the static LuckyBonusView.AnyLuckyBonusDismissed event in the constructor, so
	/// an instance that is never disposed keeps receiving it and keeps its update loop running.
	/// </summary>
	public class W2eManager : IDisposable
	{
		/// <summary>
		/// Invalid is skipped in every per-slot loop, so it gets no timers or callback lists, and
		/// RequestVideo or ShowVideo with it fails at the callback storage check.
		/// </summary>
		public enum AdSlot{
			Invalid = 0,
			General = 1
		}

		public enum ButtonLocation{
			store,
			lobby
		}

		public delegate void VideoResult(AdSlot slot, bool succeeded);
		
		public const int PrecachingDisabledBadgeValue = -1;
		
		/// <summary>
		/// Raised on the frame after construction, after every video state change, and once more at
		/// the end of Dispose.
		/// </summary>
		public static event Action DataChanged;

		/// <summary>
		/// Counts load and show failures across all slots since the last successful show; Update
		/// stops precaching once it reaches w2eConsecutiveErrorCap.
		/// </summary>
		private int errorCount;
		private ZadeFeatureData zadeFeatureData;
		private W2eGrantValidator grantValidator;
		private ScheduledAction updateAction;
		private ZTrackReport zTrackReport;
		private AdSlot[] adSlots;
		private Dictionary<AdSlot, W2eVideo> videoAds;
		/// <summary>
		/// UTC time per slot before which Update will not precache a video for that slot.
		/// </summary>
		private Dictionary<AdSlot, DateTime> preloadTimers;
		/// <summary>
		/// UTC time per slot that must also pass before Update precaches again after an error.
		/// </summary>
		private Dictionary<AdSlot, DateTime> errorTimers;
		/// <summary>
		/// Callbacks waiting for a loading video to become ready, answered in OnAdChanged or failed
		/// when the video is disposed.
		/// </summary>
		private Dictionary<AdSlot, List<VideoResult>> requestVideoCallbacks;
		/// <summary>
		/// Callbacks waiting for a shown video to finish, answered true on ShowSuccess or false
		/// when the video is disposed after a failure.
		/// </summary>
		private Dictionary<AdSlot, List<VideoResult>> showVideoCallbacks;

		/// <summary>
		/// Checks for null data first, so this reads false after Dispose has nulled the feature
		/// data.
		/// </summary>
		public bool isEnabled
		{
			get
			{
				return ( zadeFeatureData != null
						 && zadeFeatureData.isRewardedAdEnabled
						 && ZadeAdManager.IsWifiRequiredAndUsed(zadeFeatureData) );
			}
		}
		
		public bool isPrecachingEnabled
		{
			get
			{
				return ( isEnabled && zadeFeatureData.shouldPrecacheW2e );
			}
		}
		
		public bool isEligibleForVideo 
		{
			get 
			{
				return ( isEnabled && zadeFeatureData.w2ERemainingViews > 0 );
			}
		}

		public bool doesUserHaveVariableRewards
		{
			get
			{
				return zadeFeatureData.doesUserHaveVariableRewards;
			}
		}

		public string buyPageReward
		{
			get
			{
				return zadeFeatureData.w2eBuyPageRewardText;
			}
		}

		public string buyPageDisabled
		{
			get
			{
				return Singleton<Manager>.instance.Localize("w2e.buypage.claimChips.disabled");
			}
		}

		public string noneAvailableBodyText
		{
			get
			{
				return zadeFeatureData.noneAvailableBodyText;
			}
		}

		public string firstViewBodyText
		{
			get
			{
				return zadeFeatureData.firstViewBodyText;
			}
		}

		public string secondViewBodyText
		{
			get
			{
				return zadeFeatureData.secondViewBodyText;
			}
		}

		public int chipsPerView
		{
			get
			{
				return zadeFeatureData.w2EChipsPerView;
			}
		}

		public W2eManager(ZadeFeatureData zadeFeatureData)
		{
			this.zadeFeatureData = zadeFeatureData;
			grantValidator = new W2eGrantValidator();
			videoAds = new Dictionary<AdSlot, W2eVideo>();
			preloadTimers = new Dictionary<AdSlot, DateTime>();
			errorTimers = new Dictionary<AdSlot, DateTime>();
			requestVideoCallbacks = new Dictionary<AdSlot, List<VideoResult>>();
			showVideoCallbacks = new Dictionary<AdSlot, List<VideoResult>>();
			
			// Enum.GetValues includes Invalid, which the loop below filters out.
			adSlots = Enum.GetValues(typeof(AdSlot)) as AdSlot[];
			for(int i = 0, iMax = adSlots.Length; i < iMax; ++i)
			{
				if(adSlots[i] == AdSlot.Invalid){ continue; }
				// Both timers start at the current time, so by the first Update the cooldowns have
				// already passed.
				preloadTimers.Add(adSlots[i], DateTime.UtcNow);
				errorTimers.Add(adSlots[i], DateTime.UtcNow);
				requestVideoCallbacks.Add(adSlots[i], new List<VideoResult>());
				showVideoCallbacks.Add(adSlots[i], new List<VideoResult>());
			}
			
			zTrackReport = new ZTrackReport();
			zTrackReport.Counter(ZTrackConst.Counter.flow);
			zTrackReport.Kingdom(ZTrackConst.Kingdom.w2e_video);
			zTrackReport.Phylum(ZTrackConst.Phylum.zade_w2e);
			
			grantValidator.GrantComplete += OnGrantComplete;
			LuckyBonusView.AnyLuckyBonusDismissed += OnLuckyBonusDismissed;
			
			//This schedules an update to happen once we're in the Update & begin Precaching
			CasinoUtility.InvokeOnNextFrame(this, SendDataNotification);
			// Update reschedules itself each time it runs, so this starts a loop that only Dispose
			// cancels.
			ScheduleNextUpdate(this.zadeFeatureData.w2eUpdateDelayMs);
		}
		
		public void Dispose()
		{
			// Cancelled first so that no scheduled Update runs against the fields nulled below.
			if(updateAction != null)
			{
				updateAction.Cancel();
				updateAction = null;
			}

			// Fails every pending request and show callback with false while the callback lists
			// still exist.
			DisposeAllVideos();
			
			LuckyBonusView.AnyLuckyBonusDismissed -= OnLuckyBonusDismissed;
			grantValidator.GrantComplete -= OnGrantComplete;
			grantValidator.Dispose();
			grantValidator = null;
			requestVideoCallbacks = null;
			showVideoCallbacks = null;
			preloadTimers = null;
			errorTimers = null;
			adSlots = null;
			zTrackReport = null;
			videoAds = null;
			zadeFeatureData = null;
			
			// Sent after the fields are nulled, so listeners that check isEnabled see false.
			SendDataNotification();
		}

		private void SendDataNotification()
		{
			if(DataChanged != null)
			{
				DataChanged();
			}
		}

		/// <summary>
		/// A loaded video is not reported ready when the user has no remaining views.
		/// </summary>
		public bool HasVideoReadyForSlot(AdSlot slot)
		{
			W2eVideo video = GetVideoForSlot(slot);
			if(video == null || !video.isReady || !isEligibleForVideo)
			{
				return false;
			}
			return true;
		}
		
		private void ScheduleNextUpdate(long MsUntilNextUpdate)
		{
			updateAction = CasinoUtility.InvokeAfterDelay(this, MsUntilNextUpdate, Update);
		}

		/// <summary>
		/// For each slot, an expired video is disposed and its callbacks fail. A new video is
		/// precached only when the slot is empty, precaching and eligibility hold, both timers have
		/// passed and errorCount is below the cap.
		/// </summary>
		private void Update()
		{
			for(int i = 0, iMax = adSlots.Length; i < iMax; ++i)
			{
				if(adSlots[i] == AdSlot.Invalid){ continue; }
				
				AdSlot currentSlot = adSlots[i];
				W2eVideo currentVideo = GetVideoForSlot(currentSlot);
				if(currentVideo != null && currentVideo.isExpired)
				{
					DisposeVideo(currentSlot, true);
					currentVideo = null;
				}
				
				if(currentVideo != null || !isPrecachingEnabled || !isEligibleForVideo){ continue; }

				// Negative once the timer lies in the past.
				double preloadSecondsRemaining = (GetTimerForSlot(preloadTimers, currentSlot) - DateTime.UtcNow).TotalSeconds;
				double errorSecondsRemaining = (GetTimerForSlot(errorTimers, currentSlot) - DateTime.UtcNow).TotalSeconds;
				if(preloadSecondsRemaining <= 0 && errorSecondsRemaining <= 0 && errorCount < zadeFeatureData.w2eConsecutiveErrorCap)
				{
					//This condition check ensures that we don't generate a bunch of spammy logs if we're cooling down for like... 6 hours
					if(preloadSecondsRemaining > zadeFeatureData.cooldownLogWindowSeconds)
					{
						Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.Update - Preload cooldown expired for slot={0}", currentSlot.ToString());
					}
					if(errorSecondsRemaining > zadeFeatureData.cooldownLogWindowSeconds)
					{
						Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.Update - Error cooldown expired for slot={0}", currentSlot.ToString());
					}

					Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.Update - Precaching video for slot={0}", currentSlot.ToString());
					// The preload source makes CreateVideo push this slot's preload timer forward
					// by w2ePreloadCooldownSeconds.
					CreateVideo(currentSlot, ZTrackConst.Family.preload);
				}
			}
			
			// Rescheduled whether or not any slot was precached.
			ScheduleNextUpdate(zadeFeatureData.w2eUpdateDelayMs);
		}

		private void DisposeAllVideos()
		{
			for(int i = 0, iMax = adSlots.Length; i < iMax; ++i)
			{
				if(adSlots[i] == AdSlot.Invalid){ continue; }
				DisposeVideo(adSlots[i], true);
			}
			videoAds.Clear();
		}
		
		/// <summary>
		/// Passing false leaves pending callbacks in place, which lets the ShowSuccess path answer
		/// show callbacks with true after the video is gone.
		/// </summary>
		private void DisposeVideo(AdSlot slot, bool failAndClearDelegates)
		{
			W2eVideo video = GetVideoForSlot(slot);
			if(video == null)
			{
				return;
			}
			
			video.AdChanged -= OnAdChanged;
			video.Dispose();
			// Removed before the callbacks fire, so a callback that calls RequestVideo finds the
			// slot empty and can create a new video.
			videoAds.Remove(slot);
			
			if(failAndClearDelegates)
			{
				CallAndClearVideoDelegates(requestVideoCallbacks, slot, false);
				CallAndClearVideoDelegates(showVideoCallbacks, slot, false);
			}
		}
		
		private W2eVideo GetVideoForSlot(AdSlot slot)
		{
			if(videoAds.ContainsKey(slot))
			{
				return videoAds[slot];
			}
			return null;
		}
		
		/// <summary>
		/// Only General maps to a configured name; any other slot logs an error and yields an empty
		/// string.
		/// </summary>
		private string GetZadeNameForSlot(AdSlot slot)
		{
			switch(slot)
			{
				case AdSlot.General:
					return zadeFeatureData.zadeRewardedAdSlot;
			}
			
			Singleton<Log>.instance.Error("W2eManager.GetZadeNameForSlot - Requested unknown slot={0}. Returning empty string", slot.ToString());
			return string.Empty;
		}
		
		/// <summary>
		/// Keeps the smaller of the local count and the value from the grant, so a grant never
		/// raises views already spent locally: local 2 and granted 3 leaves 2.
		/// </summary>
		private void OnGrantComplete(int remainingViews)
		{
			zadeFeatureData.w2ERemainingViews = Math.Min(zadeFeatureData.w2ERemainingViews, remainingViews);
		}

		private void OnLuckyBonusDismissed(bool isMega)
		{
			if(ShouldUserSeePostLuckyBonusPopup())
			{
				W2ePopup.Spawn(isMega ? ZTrackConst.Family.mega_lucky_bonus : ZTrackConst.Family.lucky_bonus);
			}
		}

		/// <summary>
		/// The first call for a user finds no stored key, stores now plus postLuckyBonusCooldown
		/// and returns false unless the cooldown is 0 or less. Later calls show the popup once the
		/// stored time has passed, then store a fresh deadline. For example, with a cooldown of
		/// 3600 and a stored time 10 seconds in the past, the method returns true and stores now
		/// plus 3600.
		/// </summary>
		private bool ShouldUserSeePostLuckyBonusPopup()
		{
			// A cooldown of -1 turns the popup off completely.
			if(!HasVideoReadyForSlot(AdSlot.General) || zadeFeatureData.postLuckyBonusCooldown == -1 || LocalStorage.instance == null)
			{
				return false;
			}
			
			bool newForUser = LocalStorage.instance.HasKeyForUser("zade_w2e_pop_cooldown");
			long defaultTimestamp = DateTime.UtcNow.ToUnixTimeInSeconds() + zadeFeatureData.postLuckyBonusCooldown;
			long cooldownTime = newForUser ? LocalStorage.instance.GetLongForUser("zade_w2e_pop_cooldown") : defaultTimestamp;
			
			bool showPopup = DateTime.UtcNow.ToUnixTimeInSeconds() >= cooldownTime;
			// The stored time is also rewritten when it lies further ahead than now plus the
			// cooldown, so a shorter cooldown setting takes effect at once.
			if(!newForUser || showPopup || defaultTimestamp < cooldownTime)
			{
				LocalStorage.instance.SetLongForUser("zade_w2e_pop_cooldown", defaultTimestamp);
			}
			
			return showPopup;
		}

		/// <summary>
		/// The feature must be enabled before either placement flag is consulted.
		/// </summary>
		public bool ShouldShowButton(ButtonLocation buttonLocation)
		{
			if(!isEnabled)
			{
				return false;
			}

			switch(buttonLocation)
			{
				case ButtonLocation.store:
					return zadeFeatureData.shouldShowW2eBuyPagePlacement;
				
				case ButtonLocation.lobby:
					return zadeFeatureData.shouldShowW2eLobbyButton;
			
				default:
					Singleton<Log>.instance.Error("W2eManager: Unsupported ButtonLocation={0}. If you've added a new location, add handling here.", buttonLocation);
					return false;
			}
		}

		/// <summary>
		/// Always 0 or 1, since each slot holds at most one video.
		/// </summary>
		public int NumPrecachedVideos(AdSlot slot)
		{
			W2eVideo video = GetVideoForSlot(slot);
			if(video != null && video.isReady)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The callback is answered at once in every case except a video that is still loading,
		/// where it is stored until OnAdChanged reports Ready or failure.
		/// </summary>
		public void RequestVideo(AdSlot slot, ZTrackConst.Family source, VideoResult resultCallback)
		{
			if(resultCallback == null)
			{
				Singleton<Log>.instance.Error("W2eManager.RequestVideo - Null resultCallback provided. Aborting request for slot={0}.", slot.ToString());
				return;
			}

			if(!requestVideoCallbacks.ContainsKey(slot))
			{
				Singleton<Log>.instance.Error("W2eManager.RequestVideo - Critical Error, no callback storage for slot={0}.", slot.ToString());
				resultCallback(slot, false);
				return;
			}

			if(!isEligibleForVideo)
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.RequestVideo - User is not eligible for videos, cannot create.");
				resultCallback(slot, false);
				return;
			}

			W2eVideo video = GetVideoForSlot(slot);
			if(video == null)
			{
				// CreateVideo returns null when the user is ineligible or the slot already has a
				// video.
				video = CreateVideo(slot, source);
				if(video == null)
				{
					Singleton<Log>.instance.Error("W2eManager.RequestVideo - CreateVideo failed for slot={0}, cannot request", slot.ToString());
					resultCallback(slot, false);
					return;
				}
			}
			
			// A precached video can expire between Update ticks, so it is replaced here instead of
			// being reported ready.
			if(video.isExpired)
			{
				DisposeVideo(slot, true);
				video = CreateVideo(slot, source);
				if(video == null)
				{
					Singleton<Log>.instance.Error("W2eManager.RequestVideo - ReplaceVideo failed for slot={0}, cannot request", slot.ToString());
					resultCallback(slot, false);
					return;
				}
			}
			
			if(video.isReady)
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.RequestVideo - Video already ready for slot={0}, returning success", slot.ToString());
				resultCallback(slot, true);
				return;
			}
			
			if(video.isLoading)
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.RequestVideo - Video is loading for slot={0}, storing callback for later use", slot.ToString());
				// AddVideoDelegate ignores a delegate that is already stored, so a repeated
				// request is answered only once.
				AddVideoDelegate(requestVideoCallbacks, slot, resultCallback);
				return;
			}

			Singleton<Log>.instance.Error("W2eManager.RequestVideo - Video is not loading or ready for slot={0}, cannot request", slot.ToString());
			resultCallback(slot, false);
		}
		
		/// <summary>
		/// Removes by delegate equality; a removed callback is not called when the load finishes.
		/// </summary>
		public void CancelVideoRequest(AdSlot slot, VideoResult resultCallback)
		{
			RemoveVideoDelegate(requestVideoCallbacks, slot, resultCallback);
		}
		
		/// <summary>
		/// Only a ready video can be shown. The callback is answered true on ShowSuccess, or false
		/// when a failure or expiry disposes the video.
		/// </summary>
		public void ShowVideo(AdSlot slot, ZTrackConst.Family source, VideoResult resultCallback)
		{
			if(resultCallback == null)
			{
				Singleton<Log>.instance.Error("W2eManager.ShowVideo - Null resultCallback provided. Aborting request for slot={0}.", slot.ToString());
				return;
			}
			
			if(!showVideoCallbacks.ContainsKey(slot))
			{
				Singleton<Log>.instance.Error("W2eManager.ShowVideo - Critical Error, no callback storage for slot={0}.", slot.ToString());
				resultCallback(slot, false);
				return;
			}

			if(!isEligibleForVideo)
			{
				Singleton<Log>.instance.Error("W2eManager.ShowVideo - User is not eligible for videos, cannot show.");
				resultCallback(slot, false);
				return;
			}
			
			W2eVideo video = GetVideoForSlot(slot);
			if(video == null)
			{
				Singleton<Log>.instance.Error("W2eManager.ShowVideo - There is no video for slot={0}, cannot show.", slot.ToString());
				resultCallback(slot, false);
				return;
			}
			
			if(!video.isReady)
			{
				Singleton<Log>.instance.Error("W2eManager.ShowVideo - The video for slot={0} is not ready, cannot show.", slot.ToString());
				resultCallback(slot, false);
				return;
			}

			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eManager.ShowVideo - Showing video for slot={0}, Storing callback for later use.", slot.ToString());
			// Added before Show is called, so a state change reported during Show still reaches
			// this callback.
			AddVideoDelegate(showVideoCallbacks, slot, resultCallback);
			video.Show(source);
		}
		
		public void CancelVideoShow(AdSlot slot, VideoResult resultCallback)
		{
			RemoveVideoDelegate(showVideoCallbacks, slot, resultCallback);
		}
		
		/// <summary>
		/// Indexes the dictionary directly, so callers check that the slot has storage first.
		/// </summary>
		private static void AddVideoDelegate(Dictionary<AdSlot, List<VideoResult>> callbackLookup, AdSlot slot, VideoResult callback)
		{
			if(!callbackLookup[slot].Contains(callback))
			{
				callbackLookup[slot].Add(callback);
			}
		}
		private static void RemoveVideoDelegate(Dictionary<AdSlot, List<VideoResult>> callbackLookup, AdSlot slot, VideoResult callback)
		{
			if(callbackLookup.ContainsKey(slot))
			{
				callbackLookup[slot].Remove(callback);
			}
		}
		private static void CallAndClearVideoDelegates(Dictionary<AdSlot, List<VideoResult>> callbackLookup, AdSlot slot, bool success)
		{
			if(!callbackLookup.ContainsKey(slot))
			{
				return;
			}
			// Working from a copy lets callbacks add or remove delegates on the stored list
			// without disturbing this loop.
			List<VideoResult> callbacks = new List<VideoResult>(callbackLookup[slot]);
			callbackLookup[slot].Clear();
			// The stored list is emptied first for the next load or show, then each callback
			// taken from it fires once.
			for(int i = 0, iMax = callbacks.Count; i < iMax; ++i)
			{
				if(callbacks[i] != null)
				{
					callbacks[i](slot, success);
				}
			}
			callbacks.Clear();
		}

		/// <summary>
		/// A slot without a timer counts as already expired.
		/// </summary>
		private static DateTime GetTimerForSlot(Dictionary<AdSlot, DateTime> timer, AdSlot slot)
		{
			return (timer.ContainsKey(slot)) ? timer[slot] : DateTime.UtcNow;
		}

		/// <summary>
		/// Sets the timer to now plus the delta, so 30 means 30 seconds from now; slots without a
		/// timer are ignored.
		/// </summary>
		private static void SetTimerForSlot(Dictionary<AdSlot, DateTime> timer, AdSlot slot, long secondsDelta)
		{
			if(timer.ContainsKey(slot))
			{
				timer[slot] = DateTime.UtcNow.AddSeconds(secondsDelta);
			}
		}

		private W2eVideo CreateVideo(AdSlot slot, ZTrackConst.Family source)
		{
			if(!isEligibleForVideo)
			{
				Singleton<Log>.instance.Error("W2eManager.CreateVideo - User is not eligible for videos, cannot create.");
				return null;
			}

			W2eVideo video = GetVideoForSlot(slot);
			if(video != null)
			{
				Singleton<Log>.instance.Error("W2eManager.CreateVideo - A video for slot={0} already exists, cannot create.", slot.ToString());
				return null;
			}

			video = new W2eVideo(GetZadeNameForSlot(slot), slot, source, TrackVideo);
			video.AdChanged += OnAdChanged;
			videoAds.Add(slot, video);

			// Any source other than preload sets the preload timer to now, so only precaching
			// starts the preload cooldown.
			SetTimerForSlot(preloadTimers, slot, (source == ZTrackConst.Family.preload) ? zadeFeatureData.w2ePreloadCooldownSeconds : 0);
			SetTimerForSlot(errorTimers, slot, zadeFeatureData.errorCooldownResetDelta);
			
			return video;
		}
		
		/// <summary>
		/// Turns each video state change into callback results, failure counting, cooldowns and
		/// view accounting.
		/// </summary>
		private void OnAdChanged(AdSlot slot, W2eVideo.State state)
		{
			switch(state)
			{
				case W2eVideo.State.Ready:
					CallAndClearVideoDelegates(requestVideoCallbacks, slot, true);
					break;
				
				case W2eVideo.State.LoadFailed:
					// A load failure counts toward the consecutive error cap, delays the next
					// precache for this slot, and fails every pending callback.
					errorCount++;
					SetTimerForSlot(errorTimers, slot, zadeFeatureData.w2eErrorCooldownSeconds);
					SetTimerForSlot(preloadTimers, slot, zadeFeatureData.preloadCooldownResetDelta);
					DisposeVideo(slot, true);
					break;
				
				case W2eVideo.State.Playing:
					// A view is spent when playback starts, not when it completes.
					DecrementRemaningViews();
					break;

				case W2eVideo.State.ShowSuccess:
					SendVideoFinishedRequest();
					// A successful show resets the consecutive error count for all slots.
					errorCount = 0;
					SetTimerForSlot(preloadTimers, slot, zadeFeatureData.preloadCooldownResetDelta);
					// Disposed without failing callbacks so the show callbacks below receive true.
					DisposeVideo(slot, false);
					CallAndClearVideoDelegates(showVideoCallbacks, slot, true);
					break;
				
				case W2eVideo.State.ShowFailed:
					errorCount++;
					SetTimerForSlot(errorTimers, slot, zadeFeatureData.w2eErrorCooldownSeconds);
					SetTimerForSlot(preloadTimers, slot, zadeFeatureData.preloadCooldownResetDelta);
					DisposeVideo(slot, true);
					break;
			}

			// Listeners are notified for every state, including states not handled above.
			SendDataNotification();
		}

		private void SendVideoFinishedRequest()
		{
			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "Sending video ended request");
			ZadeVideoFinishedRequest request = new ZadeVideoFinishedRequest();
			// Passes no success or failure handlers, so nothing here reacts to the server
			// response.
			request.Send(new AjaxResponseDataValidator(request.DefaultResponseValidator), (AjaxResponseHandler)null, (AjaxResponseHandler)null);
		}

		private void DecrementRemaningViews()
		{
			zadeFeatureData.w2ERemainingViews--;

			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "Decremented w2eRemainingViews. Remaining views={0}", zadeFeatureData.w2ERemainingViews);
		}

		/// <summary>
		/// Passed to each W2eVideo as its tracking callback. An unexpected source or action is
		/// logged but still reported.
		/// </summary>
		private void TrackVideo(AdSlot slot, ZTrackConst.Family source, ZTrackConst.Genus videoAction)
		{
			switch(source)
			{
				case ZTrackConst.Family.app_entry:
				case ZTrackConst.Family.rtl:
				case ZTrackConst.Family.lobby:
				case ZTrackConst.Family.store:
				case ZTrackConst.Family.bust_out:
				case ZTrackConst.Family.lucky_bonus:
				case ZTrackConst.Family.mega_lucky_bonus:
				case ZTrackConst.Family.video_end:
				case ZTrackConst.Family.preload:
					//These are all valid, continue
					break;
				default:
					Singleton<Log>.instance.Error("W2eManager.Track called with an invalid source={0}", source.ToString());
					break;
			}
			
			switch(videoAction)
			{
				case ZTrackConst.Genus.view:
				case ZTrackConst.Genus.loaded:
				case ZTrackConst.Genus.failed_display:
				case ZTrackConst.Genus.failed_load:
				case ZTrackConst.Genus.click:
				case ZTrackConst.Genus.close:
					//These are all valid, continue
					break;
				default:
					Singleton<Log>.instance.Error("W2eManager.Track called with an invalid videoAction={0}", videoAction.ToString());
					break;
			}
			
			// Adds per-event fields to the counter, kingdom and phylum set once in the
			// constructor.
			zTrackReport.Class(GetZadeNameForSlot(slot));
			zTrackReport.Family(source.ToString());
			zTrackReport.Genus(videoAction.ToString());
			zTrackReport.Milestone(ZTrackUtil.CurrentTotalChips().ToString());
			zTrackReport.Report();
		}
	}
	
	/// <summary>
	/// Holds a credit together with the grant validation request that goes with it.
	/// </summary>
	public struct W2eValidation
	{
		public Wellezo.ZAP.Unity.Credit credit;
		public ZadeGrantValidationRequest request;

		public W2eValidation(Wellezo.ZAP.Unity.Credit credit, ZadeGrantValidationRequest request)
		{
			this.credit = credit;
			this.request = request;
		}
	}
}
