/*
 * Passes crash reporting calls on to a set of ICrashReporter instances built by the app's
 * crashReporterFactory. Init enables reporting and subscribes to user changes. It asks for
 * device-log reporters only in the editor and for online trackers everywhere, then rebuilds the
 * set. Finally it tags the session with the build number and hands a URL list to each reporter.
 * Metadata, user ids and breadcrumbs go to every current reporter; once a new user's first login
 * completes, that user's zid becomes the user id.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.Compilation;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Tracking
{
	public class CrashReporter : Singleton<CrashReporter>
	{	
		public static string Channel = "CrashReporter";
		public bool useDeviceLog;
		public bool useOnlineTracker;
		/// <summary>
		/// Rebuilt by ResetReporters; every forwarding method walks this set.
		/// </summary>
		private HashSet<ICrashReporter> crashReporters;
		/// <summary>
		/// Stored because enabled has no getter; new reporters take this value before their Init.
		/// </summary>
		private bool enabledInternal;
		public CrashReporter() : base()		
		{
			this.crashReporters = new HashSet<ICrashReporter>();
		}

		/// <summary>
		/// Stores the flag and pushes it to the current reporters; reporters created later pick it
		/// up from enabledInternal in ResetReporters.
		/// </summary>
		public bool enabled
		{
			set 
			{ 
				Log.instance.Channel(Channel, "Setting enabled={0}", value); 
				this.enabledInternal = value;
				foreach (ICrashReporter crashReporter in this.crashReporters)
				{
					crashReporter.enabled = value;
				}
			}
		}

		public void Init()
		{
			Log.instance.Channel(Channel, "Init called"); 
			// Log the Crash Reporter capabilities
			Log.instance.Channel(Channel, "Crash reporter enabled, initializing"); 
		    // Set before ResetReporters so that the reporters it creates start enabled.
		    this.enabled = true;
            CasinoApp.instance.userChanged += this.OnUserChanged;
			if (CompilationUtilites.IsEditor())
			{
				this.useOnlineTracker = true;
				this.useDeviceLog = true;
			}
			else
			{
				this.useOnlineTracker = true;
				this.useDeviceLog = false;
			}

			// Must follow the two use flags above, which it reads to choose reporter types. It
			// must also come before the breadcrumb and URL calls, which only reach reporters
			// already in the set.
			ResetReporters();

			LeaveDebugVersionNumber();

		    List<string> urls = new List<string>();
            urls.Add("gameservice.example");
            FilterUrls(urls);
		}

		private void LeaveDebugVersionNumber()
		{
			//Label the session with the buildNumber as a breadcrumb so we understand the poor traces we get a little more.
			TextAsset buildNumberAsset = Resources.Load("buildNumber") as TextAsset;
			// A missing buildNumber text asset only logs an error; no breadcrumb is left.
			if(buildNumberAsset == null || buildNumberAsset.text == null)
			{
				Log.instance.Error("Build Number could not be found!");
				return;
			}

			LeaveBreadcrumb("Debug Version Number____" + buildNumberAsset.text + "____");
		}

        private void FilterUrls(List<string> urls)
        {
            Log.instance.Channel(Channel, "Filtering Urls");
            foreach (ICrashReporter crashReporter in this.crashReporters)
            {
                crashReporter.FilterUrls(urls);
            }
        }

		/// <summary>
		/// Old reporters are disabled and disposed before the set is cleared. Each factory call
		/// returns new instances, so every reset makes fresh reporters; each is added, given
		/// enabledInternal, and then initialised. With both use flags false, the set stays empty.
		/// </summary>
		public void ResetReporters()
		{
			Log.instance.Channel(Channel, "Resetting crash reporters"); 

			// Clean up any active ones
			foreach (ICrashReporter crashReporter in this.crashReporters)
			{
				Log.instance.Channel(Channel, "Cleaning up crashReporter={0}", crashReporter);
				// Turn it off for now while iterating
				crashReporter.enabled = false;
				// Dispose of it to free resources
				crashReporter.Dispose();
			}

			this.crashReporters.Clear();

			var shadowReporter = new HashSet<ICrashReporter>();
			if (this.useDeviceLog)
			{
				Log.instance.Channel(Channel, "Getting device log crash reporters"); 
				HashSet<ICrashReporter> deviceLogReporters = CasinoApp.instance.crashReporterFactory.ReportersOfType(CrashReporterAttribute.ReporterType.DeviceLog);
				// A null or empty result from the factory adds nothing.
				if (deviceLogReporters != null && deviceLogReporters.Count > 0)
				{
					shadowReporter.UnionWith(deviceLogReporters);
				}

			}

			if (this.useOnlineTracker)
			{
				Log.instance.Channel(Channel, "Getting online tracker reporters");
				HashSet<ICrashReporter> onlineTrackerReporters = CasinoApp.instance.crashReporterFactory.ReportersOfType(CrashReporterAttribute.ReporterType.OnlineTracker);
				if (onlineTrackerReporters != null && onlineTrackerReporters.Count > 0)
				{
					shadowReporter.UnionWith(onlineTrackerReporters);
				}
			}

			foreach (var reporter in shadowReporter)
			{
                Log.instance.Channel(Channel, "Adding crash reporter={0} enabled={1}", reporter, this.enabledInternal);
                this.crashReporters.Add(reporter);
                reporter.enabled = this.enabledInternal;
                reporter.Init();
            }
		}

        /// <summary>
        /// Removing before adding keeps at most one OnLoginCompleted subscription on a user,
        /// however many times that user becomes current.
        /// </summary>
        private void OnUserChanged(User oldUser, User newUser)
        {
            // If the user logged in, register for login events so we can get the ZID
            if (newUser != null)
            {
                Log.instance.Channel(Channel, "User changed, registering for login events");
                newUser.loginCompleted -= OnLoginCompleted;
                newUser.loginCompleted += OnLoginCompleted;
            }
        }

        /// <summary>
        /// Unsubscribes on the first completion, so only that login's zid is used; if the zid is
        /// empty at that point, no user id is set.
        /// </summary>
        private void OnLoginCompleted(User user)
        {
            // Sanity check - only want zids
            if (user == null)
            {
                return;
            }
            // We only want to listen once
            user.loginCompleted -= OnLoginCompleted;
			if (!string.IsNullOrEmpty(user.zid)) // This gets triggered many times
			{
                SetUserId(user.zid);
			}
        }

		/// <summary>
		/// These forwarding methods act only on the reporters present now; nothing is kept for
		/// reporters added by a later reset.
		/// </summary>
		public void SetUserMetaData(string key, string value)
		{
			foreach (ICrashReporter crashReporter in this.crashReporters)
			{
				crashReporter.SetUserMetaData(key, value);
			}
		}
		public void SetUserMetaData(Dictionary<string,string> metaData)
		{
			foreach (ICrashReporter crashReporter in this.crashReporters)
			{
				crashReporter.SetUserMetaData(metaData);
			}
		}
		public void SetUserId(string id)
		{
			foreach (ICrashReporter crashReporter in this.crashReporters)
			{
				Log.instance.Channel(Channel, "Setting user id={0} on crash reporter={1}", id, crashReporter);
				crashReporter.SetUserId(id);
			}
		}

		public void LeaveBreadcrumb(string breadcrumb)
		{
			foreach (ICrashReporter crashReporter in this.crashReporters)
			{
				Log.instance.Channel(Channel, "Leaving breadcrumb={0} on crashReporter={1}", breadcrumb, crashReporter);
				crashReporter.LeaveBreadcrumb(breadcrumb);
			}
		}
	}
	
}
