/*
 * Manages the app's local and push notifications. It schedules and cancels local notifications
 * through a platform wrapper and follows each local notification by id through scheduled,
 * received, clicked and canceled tracking events. It runs deep links from clicked notifications
 * and sends the device token for push registration. The per-id LocalNotificationInfo records are
 * kept in player-prefs-backed storage, so events that happen after a restart can still be matched
 * to the notification that caused them. Most tracking and deep-link work is deferred through
 * AuthListeners.OnLoggedIn, because it needs the logged-in user.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config; // LocalStorage
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.Poker.Notifications;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DeepLink;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Unity.Platforms;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Zdk;

namespace Wellezo.Casino.Unity.Notifications
{
	/// <summary>
	/// Describes one local notification before it goes to the platform wrapper; the manager copies
	/// its id, category, family, fire date and deep-link payload into a LocalNotificationInfo
	/// record.
	/// </summary>
	public class CasinoLocalNotification
	{
		/// <summary>
		/// Key under which the id setter mirrors the notification id into userInfo.
		/// </summary>
		public const string IdKey = "casinoId";

		public string alertTitle;
		public string alertBody;
		private DateTime internalFireDate;
		public string category;
		public string family;

		public string deepLinkPayload;

		public string alertLaunchImage;
		public int applicationIconBadgeNumber;
		public bool hasAction;
		public string soundName;
		public CasinoNotificationWrappers.CasinoNotificationCalendarIdentifier repeatCalendar;
		public CasinoNotificationWrappers.CasinoNotificationCalendarUnit repeatInterval;

		public string timeZone;

		/// <summary>
		/// The dictionary object is fixed (readonly), but its entries are not; setting id writes
		/// into it.
		/// </summary>
		public readonly IDictionary<string, object> userInfo = new Dictionary<string, object>();

		/// <summary>
		/// Defaults are an id of 0, a fire date of now, a badge number of 1, no repeat, and the
		/// device's current time zone name.
		/// </summary>
		public CasinoLocalNotification()
		{
			alertTitle = string.Empty;
			alertBody = string.Empty;
			internalFireDate = DateTime.Now;
			id = 0;
			alertLaunchImage = string.Empty;
			applicationIconBadgeNumber = 1;
			hasAction = true;
			soundName = string.Empty;
			repeatCalendar = CasinoNotificationWrappers.CasinoNotificationCalendarIdentifier.None;
			repeatInterval = CasinoNotificationWrappers.CasinoNotificationCalendarUnit.None;
			// Uses the daylight-saving name when the current moment is in daylight time and the
			// standard name otherwise.
			timeZone = TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) ? TimeZone.CurrentTimeZone.DaylightName : TimeZone.CurrentTimeZone.StandardName;
		}

		public DateTime fireDate
		{
			get
			{
				return internalFireDate;
			}
			set
			{
				internalFireDate = value;
			}
		}

		private int idInternal;

		/// <summary>
		/// Each assignment also stores the value in userInfo under IdKey, so the id travels with
		/// the platform payload.
		/// </summary>
		public int id
		{
			get
			{
				return idInternal;
			}
			set
			{
				idInternal = value;
				userInfo[IdKey] = id;
			}
		}

		/// <summary>
		/// Prints fireDate as Unix milliseconds and userInfo as JSON, for the log lines that
		/// include this object.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[id:{0},alertTitle:{1},alertBody:{2},fireDate:{3},alertLaunchImage:{4},applicationIconBadNumber:{5},hasAction:{6},soundName:{7},repeatCalendar:{8},repeatInterval{9},timeZone{10},userInfo:{11}]",
			                     id,
			                     alertTitle,
			                     alertBody,
			                     fireDate.ToUnixTimeInMilliseconds().ToString(),
			                     alertLaunchImage,
			                     applicationIconBadgeNumber,
			                     hasAction.ToString(),
			                     soundName,
			                     repeatCalendar.ToString(),
			                     repeatInterval.ToString(),
			                     timeZone,
			                     Json.Serialize(userInfo));
		}
	}

	/// <summary>
	/// Created once through Singleton; the constructor wires app lifecycle and auth events, so
	/// later calls only need the instance.
	/// </summary>
	public sealed class CasinoNotificationManager : Singleton<CasinoNotificationManager>
	{
		/// <summary>
		/// Badge values that callers can pass to SetAppBadgeNumber.
		/// </summary>
		public const int ResetAppBadgeNumber = -1;
		public const int DefaultAppBadgeNumber = 1;

		public const string DeviceTokenSentKey = "DeviceTokenSentKey";
		public const string DeviceTokenStorageKey = "PushNotificationDeviceTokenKey";

		public PlatformNotificationWrapper platformWrapper;
		/// <summary>
		/// Persisted under DeviceTokenSentKey and set to true only after the server accepts the
		/// token.
		/// </summary>
		private bool didSendDeviceToken;
		/// <summary>
		/// Set to true before the token request is sent and not cleared anywhere in this class.
		/// </summary>
		private bool isHandlingDeviceTokenReceived;

		/// <summary>
		/// Holds the id-to-LocalNotificationInfo map that every tracking step reads and writes
		/// back.
		/// </summary>
		private readonly LocalNotificationInfoStorage localNotificationInfoStorage = new LocalNotificationInfoStorage();

		public const string Channel = "CasinoNotificationManager";

		public delegate void LocalNotificationRegistrationHandler();
		/// <summary>
		/// Raised on app pause and quit through RegisterLocalNotifications, so subscribers can
		/// schedule their notifications then.
		/// </summary>
		public static event LocalNotificationRegistrationHandler localNotificationRegistration;

		public CasinoNotificationManager()
		{
			// Always the Android wrapper in this constructor.
			platformWrapper = new AndroidNotificationWrapper();
			// If LocalStorage is not yet valid, didSendDeviceToken keeps its default of false.
			if (LocalStorage.IsInstanceValid())
			{
				didSendDeviceToken = LocalStorage.instance.GetBool(DeviceTokenSentKey, false);

			}

			Bootstrap.instance.AppPaused += RegisterLocalNotifications;
			Bootstrap.instance.AppQuit += RegisterLocalNotifications;

			// Whenever the wrapper reports a device-token registration, CheckDeviceRegistration
			// tries to send the token.
			platformWrapper.deviceTokenRegistration += CheckDeviceRegistration;

			AuthListeners.AlwaysOnLoggedIn(user => TrackPNSettings());

			Wellezo.Zdk.DapiClientV2.Singleton.CheckInternetConnectionAndFlush();

			// Clears records that fired more than two days ago, so the stored map does not keep
			// growing across sessions.
			PruneMissedLocalNotifications();
		}

		/// <summary>
		/// Constants for tracking: the local-notification channel, on/off flags for notification
		/// settings, and the counter and kingdom used by TrackPNSettings.
		/// </summary>
		private const string ZTrackLocalNotifChannel = "local_notif";
		private const string PNFlagOn = "on";
		private const string PNFlagOff = "off";
		private const string PNCounter = "player";
		private const string PNKingdom = "settings";

		public void HandleRemoteNotificationReceived(CasinoPushNotification pushNotification)
		{
			Singleton<Log>.instance.Channel(Channel, "HandleRemoteNotificationReceived() RemoteNotification={0}", pushNotification.ToString());
		}

		/// <summary>
		/// The deep link and the click tracking both wait for a logged-in user; an empty payload or
		/// send key skips that step.
		/// </summary>
		public void HandleRemoteNotificationClicked(CasinoPushNotification pushNotification)
		{
			Singleton<Log>.instance.Channel(Channel, "Tracking PN Click with sendkey={0}", pushNotification.sendKey);

			AuthListeners.OnLoggedIn(user =>
			{
				string deeplinkCommand;
				Dictionary<string, string> parameters;
				if (!string.IsNullOrEmpty(pushNotification.deepLinkPayload) &&
				    ParseDeepLinkJsonPayload(pushNotification.deepLinkPayload, out deeplinkCommand, out parameters))
				{
					DeepLinkController.instance.ExecuteDeepLink(TriggerType.PushNotification, deeplinkCommand, parameters);
				}

				if (!string.IsNullOrEmpty(pushNotification.sendKey))
				{
					Singleton<ZTrackPhpWrapper>.instance.AppendMessageClickTracking(pushNotification.sendKey,
																		 ZTrackPhpWrapper.DefaultTimestamp);
				}
			});
		}

		/// <summary>
		/// Receipt tracking needs the stored record and the login state, so it is deferred to
		/// login.
		/// </summary>
		public void HandleLocalNotificationReceived(CasinoLocalNotification localNotification)
		{
			Singleton<Log>.instance.Channel(Channel, "HandleLocalNotificationReceived() LocalNotification={0}", localNotification.ToString());

			AuthListeners.OnLoggedIn(user =>
			{
			    TrackLocalNotificationReceived(localNotification);
			});
		}

		/// <summary>
		/// Expects an object with a string command under "c" and an optional object under "p". For
		/// example, {"c":"open","p":{"a":"1","b":2}} gives command "open" and parameters {a:"1"};
		/// "b" is dropped because its value is not a string. The method returns false on a
		/// non-object, a missing or non-string "c", or a non-object "p". In the last case, command
		/// has already been set.
		/// </summary>
		public bool ParseDeepLinkJsonPayload(string json, out string command, out Dictionary<string, string> parameters)
		{
			command = string.Empty;
			parameters = new Dictionary<string, string>();

			var rootDict = Json.Deserialize(json) as Dictionary<string, object>;
			if (rootDict == null)
			{
				Singleton<Log>.instance.Warning("CasinoNotificationManager.HandleDeepLinkJsonPayload cannot deserialize to dict, json=\"{0}\"", json);
				return false;
			}

			if (!rootDict.ContainsKey("c"))
			{
				Singleton<Log>.instance.Warning("CasinoNotificationManager.HandleDeepLinkJsonPayload missing command key, json=\"{0}\"", json);
				return false;
			}

			command = rootDict["c"] as string;
			if (command == null)
			{
				Singleton<Log>.instance.Warning("CasinoNotificationmanger.HandleDeepLinkJsonPayload command is not string, json=\"{0}\"", json);
				return false;
			}

			if (rootDict.ContainsKey("p"))
			{
				var paramDict = rootDict["p"] as Dictionary<string, object>;
				if (paramDict == null)
				{
					Singleton<Log>.instance.Warning("CasinoNotificationmanager.HandleDeepLinkJsonPayload parameters is not a dict, json=\"{0}\"", json);
					return false;
				}

				foreach (var pair in paramDict)
				{
					string value = pair.Value as string;
					if (value != null)
					{
						parameters[pair.Key] = value;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Tracks "c:received" at most once per record, and only after its UTC fire date has
		/// passed. The record is changed in place inside the loaded map, and that map is then
		/// written back.
		/// </summary>
		private void TrackLocalNotificationReceived(CasinoLocalNotification localNotification)
		{
			var allInfo = localNotificationInfoStorage.Get();
			LocalNotificationInfo info;
			if (!allInfo.TryGetValue(localNotification.id, out info))
			{
				Singleton<Log>.instance.Warning(
					"TrackLocalNotificationReceived() Missing cached information for received LocalNotification={0}",
					localNotification);
				return;
			}

			if (!info.receiveTracked && info.fireDate < DateTime.UtcNow)
			{
				ZTrackLocalNotificationMessage(info, "c:received");
				info.receiveTracked = true;

				localNotificationInfoStorage.Set(allInfo);
			}
		}

		/// <summary>
		/// A click runs the stored deep link and makes sure receipt was tracked. It then tracks the
		/// click if a send key was fetched, and removes the record, so a second click with the same
		/// id finds nothing and only logs a warning.
		/// </summary>
		public void HandleLocalNotificationClicked(CasinoLocalNotification localNotification)
		{
			Singleton<Log>.instance.Channel(Channel, "HandleLocalNotificationClicked() LocalNotification={0}", localNotification.ToString());

			var allInfo = localNotificationInfoStorage.Get();
			LocalNotificationInfo info;
			if (!allInfo.TryGetValue(localNotification.id, out info))
			{
				Singleton<Log>.instance.Warning(
				    "HandleLocalNotificationClicked() Received Clicked Local Notification, but the cached information was missing. LocalNotification={0}",
				    localNotification);
				return;
			}

			AuthListeners.OnLoggedIn(user =>
			{
				string deeplinkCommand;
				Dictionary<string, string> parameters;
				if (!string.IsNullOrEmpty(info.deepLinkPayload) &&
				    ParseDeepLinkJsonPayload(info.deepLinkPayload, out deeplinkCommand, out parameters))
				{
					DeepLinkController.instance.ExecuteDeepLink(TriggerType.LocalNotification, deeplinkCommand, parameters);
				}

			    TrackLocalNotificationReceived(localNotification);

				if (!string.IsNullOrEmpty(info.sendKey))
				{
					Singleton<ZTrackPhpWrapper>.instance.AppendMessageClickTracking(info.sendKey, false,
																		 ZTrackPhpWrapper.DefaultTimestamp);
				}

				allInfo.Remove(info.id);
				localNotificationInfoStorage.Set(allInfo);
			});
		}
		/// <summary>
		/// Records whose fire date is more than two days older than now are dropped at startup. For
		/// example, a record whose fire date is 2 days and 1 minute before now is removed, and one
		/// whose fire date is 1 day and 23 hours before now is kept.
		/// </summary>
		private static readonly TimeSpan LocalNotificationMissedBuffer = TimeSpan.FromDays(2);

		/// <summary>
		/// Returns true as soon as the request is sent; success and failure come back through the
		/// three callbacks at the end of this class.
		/// </summary>
		public bool HandleDeviceTokenReceived(string deviceToken)
		{
			Singleton<Log>.instance.Channel(Channel, "HandleDeviceTokenReceived() DeviceToken={0}", deviceToken);

			var request = new SetDeviceTokenRequest();
			request.Send(
				ValidateDeviceTokenSetResponse,
				HandleDeviceTokenSetRequestSuccess,
				HandleDeviceTokenSetRequestFailure
			);
			return true;
		}

		public static void RegisterLocalNotifications()
		{
			if (localNotificationRegistration != null)
			{
				localNotificationRegistration();
			}
		}

		/// <summary>
		/// Does nothing if the wrapper gives no settings. Otherwise it sends one
		/// "player"/"settings" counter with on/off flags for alert, badge and sound.
		/// </summary>
		public void TrackPNSettings()
		{
			DeviceNotificationSettings settings = platformWrapper.GetDeviceNotificationSettings();

			if (settings == null)
				return;

			string alertFlag = settings.IsEnabled(DeviceNotificationSettings.Settings.Alert) ? PNFlagOn : PNFlagOff;
			string badgeFlag = settings.IsEnabled(DeviceNotificationSettings.Settings.Badge) ? PNFlagOn : PNFlagOff;
			string soundFlag = settings.IsEnabled(DeviceNotificationSettings.Settings.Sound) ? PNFlagOn : PNFlagOff;

			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(PNCounter,
				null,
				PNKingdom,
				alertFlag,
				badgeFlag,
				soundFlag,
				null,
				null,
				null);
		}

		/// <summary>
		/// A fire date in the past, compared in UTC, is rejected and logged. Otherwise scheduling
		/// and storing wait for login, because building the send key needs the user.
		/// </summary>
		public void ScheduleLocalNotification(CasinoLocalNotification localNotification)
		{
			if (localNotification.fireDate.ToUniversalTime() < DateTime.UtcNow)
			{
				Singleton<Log>.instance.Warning("ScheduleLocalNotification fireDate is in past localNotification={0}", localNotification);
				return;
			}

			AuthListeners.OnLoggedIn(user =>
			{
			    platformWrapper.ScheduleLocalNotification(localNotification);
			    StoreLocalNotificationInfo(user, localNotification);
			});
		}

		/// <summary>
		/// Stores the record in two steps. It is saved first with an empty send key so that
		/// receive, click and cancel can already find it. When the send key arrives, the record is
		/// rebuilt with that key and "c:scheduled" is tracked. If the id already had a record that
		/// had not been tracked as received, that earlier one is tracked as "d:canceled" before it
		/// is replaced.
		/// </summary>
		private void StoreLocalNotificationInfo(User user, CasinoLocalNotification localNotification)
		{
			var info = localNotificationInfoStorage.Get();
			LocalNotificationInfo notifInfo;
			if (info.TryGetValue(localNotification.id, out notifInfo) && !notifInfo.receiveTracked)
			{
				ZTrackLocalNotificationMessage(notifInfo, "d:canceled");
			}

			var newInfo = new LocalNotificationInfo(
				localNotification.id,
				localNotification.category,
				localNotification.family,
				localNotification.fireDate.ToUniversalTime(),
				string.Empty,
				localNotification.deepLinkPayload);
			info[newInfo.id] = newInfo;

			localNotificationInfoStorage.Set(info);

			WithSendKey(user, localNotification.category, ZTrackLocalNotifChannel, localNotification.family, sendKey =>
			{
				// Reloads storage because the record may have changed or been removed while the
				// send key was being built; if it is gone, nothing is tracked.
				info = localNotificationInfoStorage.Get();
				if (info.TryGetValue(localNotification.id, out notifInfo))
				{
					newInfo = new LocalNotificationInfo(
						notifInfo.id,
						notifInfo.category,
						notifInfo.family,
						notifInfo.fireDate.ToUniversalTime(),
						sendKey,
						notifInfo.deepLinkPayload);
					info[newInfo.id] = newInfo;
					localNotificationInfoStorage.Set(info);


					ZTrackLocalNotificationMessage(newInfo, "c:scheduled");
				}
			});
		}

		/// <summary>
		/// Asks the server, in a batched call, to build a send key for this user, kingdom, channel
		/// and family. The callback runs only when the response data is a string, so on any other
		/// response the record keeps an empty send key.
		/// </summary>
		private void WithSendKey(User user, string category, string channel, string family, Action<string> callback)
		{
			DapiClientV2.Singleton.CallBatched("track.buildSendKey", new Dictionary<string, object>
			{
				{ "SNUid", user.zid },
				{ "clientId", (int)DeviceInfo.currentDevice.platformId },
				{ "kingdom", category },
				{ "channel", channel },
				{ "family", family },
				{ "zid", user.userData.zLiveId.zLiveId },
				{ "toZid", user.userData.zLiveId.zLiveId },
				{ "toSnid", SnidUid.SnidFromZid(user.zid).snid }
			}, response =>
			{
				if (response.Data is string)
				{
					callback((string) response.Data);
				}
			});
		}

		/// <summary>
		/// Formats the platform id as "Poker {id} LN".
		/// </summary>
		private string LocalNotificationZTrackCategory()
		{
			return string.Format("Poker {0} LN", DeviceInfo.currentDevice.platformId.ToString());
		}

		private void PruneMissedLocalNotifications()
		{
			var now = DateTime.UtcNow;
			var allInfo = localNotificationInfoStorage.Get();
			// Keys are collected first and removed after the loop, because a dictionary cannot be
			// changed while it is being enumerated; storage is written only if something was
			// removed.
			IList<int> remove = new List<int>(allInfo.Count);
			foreach (var pair in allInfo)
			{
				if (pair.Value.fireDate < now - LocalNotificationMissedBuffer)
				{
					remove.Add(pair.Key);
				}
			}

			foreach (var removeKey in remove)
			{
				allInfo.Remove(removeKey);
			}

			if (remove.Count > 0)
			{
				localNotificationInfoStorage.Set(allInfo);
			}
		}

		public void SendPushNotificaton(CasinoPushNotification pushNotification)
		{
			platformWrapper.SendPushNotification(pushNotification);
		}

		public void SetAppBadgeNumber(int badgeNumber)
		{
			Singleton<Log>.instance.Channel(Channel, "Setting app badge number to: " + badgeNumber);

			platformWrapper.SetAppBadgeNumber(badgeNumber);
		}

		/// <summary>
		/// After the wrapper's startup check, every record whose fire date has passed is tracked as
		/// received, so notifications that fired while the app was closed are still counted.
		/// </summary>
		public void CheckForNotificationsOnStartup()
		{
			platformWrapper.CheckForNotificationsOnStartup();
			TrackReceivedLocalNotifications();
		}

		/// <summary>
		/// Tracks "c:received" for each past, untracked record and writes the map back once, only
		/// if at least one record changed.
		/// </summary>
		private void TrackReceivedLocalNotifications()
		{
			Singleton<Log>.instance.Channel(Channel, "Tracking received local notifications.");

			var now = DateTime.UtcNow;
			var allInfo = localNotificationInfoStorage.Get();
			bool changed = false;
			foreach (var pair in allInfo)
			{
				LocalNotificationInfo info = pair.Value;
				if (info.fireDate < now && !info.receiveTracked)
				{
					Singleton<Log>.instance.Channel(Channel, "Tracking notification {0}, fire date was {1} and now is {2}", info.id, info.fireDate, now);
					ZTrackLocalNotificationMessage(info, "c:received");
					info.receiveTracked = true;
					changed = true;
				}
				else
				{
					Singleton<Log>.instance.Channel(Channel, "Skipping tracking notification {0}, fire date is {1} and now is {2}", info.id, info.fireDate, now);
				}
			}

			if (changed)
			{
				localNotificationInfoStorage.Set(allInfo);
			}
		}

		private void ZTrackLocalNotificationMessage(LocalNotificationInfo info, string status)
		{
			Singleton<ZTrackPhpWrapper>.instance.AppendMessageTracking(info.sendKey,
				info.category,
				null,
				ZTrackLocalNotifChannel,
				status,
				info.family,
				null,
				ZTrackPhpWrapper.DefaultTimestamp);
		}

		/// <summary>
		/// Persistent record of one scheduled local notification. fireDate is compared against
		/// DateTime.UtcNow in the manager, and receiveTracked is the only mutable field.
		/// </summary>
		private sealed class LocalNotificationInfo
		{
			public readonly int id;
			public readonly string category;
			public readonly string family;
			public readonly DateTime fireDate;
			public readonly string deepLinkPayload;
			public readonly string sendKey;
			public bool receiveTracked;

		    /// <summary>
		    /// The last parameter sets receiveTracked; the six-argument overload passes false.
		    /// </summary>
		    public LocalNotificationInfo(int id, string category, string family, DateTime fireDate, string sendKey, string deepLinkPayload, bool sendTracked)
		    {
		        this.id = id;
		        this.category = category;
		        this.family = family;
		        this.fireDate = fireDate;
		        this.fireDate.ToUniversalTime();
		        this.sendKey = sendKey;
		        this.deepLinkPayload = deepLinkPayload;
		        this.receiveTracked = sendTracked;
		    }

		    public LocalNotificationInfo(int id, string category, string family, DateTime fireDate, string sendKey, string deepLinkPayload)
				: this(id, category, family, fireDate, sendKey, deepLinkPayload, false)
			{
			}

		    /// <summary>
		    /// Rebuilds a record from the shape written by ToDictionary. Key "f" holds the category
		    /// and "c" holds the family, and they are passed back into the matching constructor
		    /// parameters. A missing "i", "c", "t", "s" or "a" key, or a value of the wrong type,
		    /// is caught and logged, and the method returns null. A non-integer "i" is logged and
		    /// also returns null. Missing "f" or "d" values fall back to an empty string.
		    /// </summary>
		    public static LocalNotificationInfo FromDictionary(IDictionary<string, object> dict)
		    {
					try
					{
						string family = string.Empty;
						        object familyValue;
						        if (dict.TryGetValue("f", out familyValue))
						{
							family = familyValue as string;
						}

						string deepLinkPayload = string.Empty;
						object deepLinkValue;
							if (dict.TryGetValue("d", out deepLinkValue))
						{
							deepLinkPayload = deepLinkValue as string;
						}

						int id;
						if (int.TryParse(dict["i"].ToString(), out id))
						{
							return new LocalNotificationInfo(id,
								family,
								(string)dict["c"],
								          new DateTime((long)dict["t"], DateTimeKind.Utc),
								(string)dict["s"],
								deepLinkPayload,
													(bool)dict["a"]);
						}

						Singleton<Log>.instance.Error("Id (under key 'i') is not a serialized integer. Got " + dict["i"] + " instead.");
					}
					catch (Exception exc)
					{
						Singleton<Log>.instance.LogException(exc, "LocalNotificationInfo.FromDictionary encountered exception");
					}

					return null;
		    }

		    /// <summary>
		    /// Uses short keys; "t" stores UTC ticks, which FromDictionary reads back with
		    /// DateTimeKind.Utc.
		    /// </summary>
		    public IDictionary<string, object> ToDictionary()
		    {
			    IDictionary<string, object> dict = new Dictionary<string, object>(7);
			    dict["c"] = family;
			    dict["f"] = category;
			    dict["t"] = fireDate.Ticks;
			    dict["i"] = id;
			    dict["s"] = sendKey;
			    dict["a"] = receiveTracked;
			    dict["d"] = deepLinkPayload;
			    return dict;
		    }
		}

		/// <summary>
		/// Wraps a cached player-prefs store that holds the whole id-to-record map as one JSON
		/// string under a single key; each Get and Set works with the full map.
		/// </summary>
		private sealed class LocalNotificationInfoStorage
		{
			// Contains a dictionary containing all LocalNotificationInfo
			private const string Key = "CasinoNotificationManager_LocalNotificationInfoStorage";

		    private readonly ITypedStorage<string, IDictionary<int, LocalNotificationInfo>> storage =
		        new CachedTypedStorage<string, IDictionary<int, LocalNotificationInfo>>(new TypedPlayerPrefsStorage<string, IDictionary<int, LocalNotificationInfo>>(Deserialize, Serialize, key => key));

		    /// <summary>
		    /// The int keys become strings because the JSON object keys are strings; each value is
		    /// the record's ToDictionary form.
		    /// </summary>
		    private static string Serialize(IDictionary<int, LocalNotificationInfo> info)
		    {
					IDictionary<string, object> cache = new Dictionary<string, object>(info.Count);
					foreach (var pair in info)
					{
						cache[pair.Key.ToString()] = pair.Value.ToDictionary();
					}

					return Json.Serialize(cache);
		    }

		    /// <summary>
		    /// Entries that are not objects, or that FromDictionary rejects, are skipped, so one
		    /// bad record does not discard the others. Results are keyed by each record's own id,
		    /// not by the outer string key.
		    /// </summary>
		    private static IDictionary<int, LocalNotificationInfo> Deserialize(string serialized)
		    {
			    var cache = (IDictionary<string, object>) Json.Deserialize(serialized);
					var dict = new Dictionary<int, LocalNotificationInfo>(cache.Count);
					foreach (var pair in cache)
					{
						var d = pair.Value as IDictionary<string, object>;
						if (d == null)
						{
							Singleton<Log>.instance.Error("Failed to deserialize IDictionary<string, object> for LocalNotificationInfo");
							continue;
						}

						var notif = LocalNotificationInfo.FromDictionary(d);
						if (notif == null) continue;

						dict[notif.id] = notif;
					}

				return dict;
		    }

		    /// <summary>
		    /// Never returns null; when nothing is stored, callers get an empty map.
		    /// </summary>
		    public IDictionary<int, LocalNotificationInfo> Get()
		    {
		        return storage.Get(Key) ?? new Dictionary<int, LocalNotificationInfo>();
		    }

		    public void Set(IDictionary<int, LocalNotificationInfo> info)
		    {
		        storage.Set(Key, info);
		    }
		}

		/// <summary>
		/// Cancels through the platform first, then removes and tracks as "d:canceled" every stored
		/// record whose fire date is still in the future.
		/// </summary>
		public void CancelAllScheduledLocalNotifications()
		{
			Singleton<Log>.instance.Channel(Channel, "Cancelling all scheduled local notifications");
			platformWrapper.CancelAllScheduledLocalNotifications();
			PruneCanceledLocalNotificationInfo();
		}

		public void CancelScheduledNotification(int id)
		{
			Singleton<Log>.instance.Channel(Channel, "Attempting to cancel scheduled local notification. id={0}", id);
			platformWrapper.CancelScheduledLocalNotification(id);
			PruneCanceledLocalNotificationInfo(id);
		}

		/// <summary>
		/// Only a record whose fire date is still in the future is tracked as canceled and removed.
		/// An already fired or unknown id leaves storage unchanged.
		/// </summary>
		private void PruneCanceledLocalNotificationInfo(int id)
		{
			AuthListeners.OnLoggedIn(user =>
			{
				var allInfo = localNotificationInfoStorage.Get();
				LocalNotificationInfo info;
				if (allInfo.TryGetValue(id, out info) && info.fireDate > DateTime.UtcNow)
				{
					ZTrackLocalNotificationMessage(info, "d:canceled");
					allInfo.Remove(id);
					localNotificationInfoStorage.Set(allInfo);
				}
			});
		}

		private void PruneCanceledLocalNotificationInfo()
		{
			AuthListeners.OnLoggedIn(user =>
			{
				var allInfo = localNotificationInfoStorage.Get();
				IList<int> remove = new List<int>(allInfo.Count);
				var now = DateTime.UtcNow;
				foreach (var pair in allInfo)
				{
					var info = pair.Value;
					if (info.fireDate > now)
					{
						ZTrackLocalNotificationMessage(info, "d:canceled");
						remove.Add(pair.Key);
					}
				}

				foreach (var removeKey in remove)
				{
					allInfo.Remove(removeKey);
				}

				if (remove.Count > 0)
				{
					localNotificationInfoStorage.Set(allInfo);
				}
			});
		}

		public void RegisterForRemoteNotifications(CasinoNotificationWrappers.CasinoPushNotificationType notificationTypes)
		{
			Singleton<Log>.instance.Channel(Channel, "Registering for remote notifications");
			platformWrapper.RegisterForRemoteNotifications(notificationTypes);
		}

		/// <summary>
		/// Counts the request as successful only when the response is successful and carries
		/// non-empty data.
		/// </summary>
		private bool ValidateDeviceTokenSetResponse(EPResponse response)
		{
			return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
		}

		private void HandleDeviceTokenSetRequestFailure(EPResponse response)
		{
			Singleton<Log>.instance.Channel(Channel, "request was not successful");
			Singleton<Log>.instance.Warning("CasinoNotificationManager failed at sending Push Notification Device Token with errorCode={0}", response.errorCode);
		}

		/// <summary>
		/// Persists that the token was sent, then runs the startup notification check.
		/// </summary>
		private void HandleDeviceTokenSetRequestSuccess(EPResponse response)
		{
			Singleton<Log>.instance.Channel(Channel, "request was successful");
			LocalStorage.instance.SetBool(DeviceTokenSentKey, true);
			didSendDeviceToken = true;

			CheckForNotificationsOnStartup();
		}

		/// <summary>
		/// The two warnings above only log; the token is sent again whenever the platform wrapper
		/// returns a non-empty one.
		/// </summary>
		public void CheckDeviceRegistration()
		{
			Singleton<Log>.instance.Channel(Channel, "Checking device registration");

			if (didSendDeviceToken)
			{
				Singleton<Log>.instance.Warning("CasinoNotificationManager: Already sent device token");
			}

			if (isHandlingDeviceTokenReceived)
			{
				Singleton<Log>.instance.Warning("CasinoNotificationManager: Already handling device token received");
			}

			string deviceToken = platformWrapper.GetDeviceToken();
			if (string.IsNullOrEmpty(deviceToken))
			{
				Singleton<Log>.instance.Warning("CasinoNotificationManager: Device token not set");
				return;
			}

			isHandlingDeviceTokenReceived = true;
			HandleDeviceTokenReceived(deviceToken);
		}
	}
}
