using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Core.Util;

namespace Wellezo.Casino.Tracking.Crittercism
{
	/// <summary>
	/// Use this static class to interact with the native crittercism layer.
	/// The native layer will receive exceptions and crashes from the unity
	/// layer.
	/// Please see CrittercismIOS.cs for example usage.
	/// </summary>
	public static class CrittercismAndroid
	{
		/// <summary>
		/// Used for Log channeling.
		/// </summary>
        public const string Channel = "CrittercismAndroid";
		/// <summary>
		/// Used to validate that a thread is running on the UI thread.
		/// </summary>
		private const int InvalidThreadId = -1;
		/// <summary>
		/// Used to indicate an error is being logged if present at the front of a message.
		/// </summary>
		private const string ErrorPreface = "Just an error (not exception): ";
		/// <summary>
		/// The underlying crittercism plugin was initialized successfully.
		/// </summary>
		private static bool crittercismPluginInitialized;
		/// <summary>
		/// The unity plugin registered successfully.
		/// </summary>
		private static bool unityPluginInitialized;
		/// <summary>
		/// The reference to the c# java object acting as an interface between
		/// the android and the crittercism libraries.
		/// </summary>
		private static AndroidJavaClass crittercismPlugin;
		/// <summary>
		/// The main thread id.
		/// Calls to send exceptions into the native crittercism layer can come
		/// from worker threads and, since calls to UnityEngine are limited to the
		/// main thread, these thread ids are noted here for event driven invocation
		/// when those requests are not being made from the main thread.
		/// </summary>
		private static int mainThreadId = InvalidThreadId;

        /// <summary>
        /// The UI or main thread that was detected at the time Crittercism was initialized.
        /// </summary>
		public static bool isRunningInMainThread
		{
			// Until Init records an id, this compares against InvalidThreadId, which no managed
			// thread has, so it stays false before Init.
			get
			{
				return System.Threading.Thread.CurrentThread.ManagedThreadId == mainThreadId;
			}
		}

		// *********************************
		// Log Level Properties
		// *********************************
		/// <summary>
		/// If "set" to true, registers handlers with Log.cs for
		/// <see cref="Debug.LogException"/> calls.
		/// </summary>
		/// <value><c>true</c> if log exceptions; otherwise, <c>false</c>.</value>
		public static bool LogExceptions
		{
			set
			{
				// Removing first means calling the setter again never attaches a second handler,
				// since Init sets these on every call. Setting false just detaches it.
				Singleton<Log>.instance.ExceptionLog -= LogException;
				if (value)
				{
					Singleton<Log>.instance.ExceptionLog += LogException;
				}
			}
		}

		/// <summary>
		/// If "set" to true, registers handlers with Log.cs for
		/// <see cref="Debug.UnhandledExceptionLog"/> calls.
		/// </summary>
		/// <value><c>true</c> if log unhandled exceptions; otherwise, <c>false</c>.</value>
		public static bool LogUnhandledExceptions
		{
			set
			{
				Singleton<Log>.instance.UnhandledExceptionLog -= LogException;
				if (value)
				{
					Singleton<Log>.instance.UnhandledExceptionLog += LogException;
				}
			}
		}

		/// <summary>
		/// If "set" to true, registers handlers with Log.cs for 
		/// <see cref="Debug.LogError"/> calls.
		/// </summary>
		/// <value><c>true</c> if log errors; otherwise, <c>false</c>.</value>
		public static bool LogErrors
		{
			set
			{
				Singleton<Log>.instance.ErrorLog -= LogError;
				if (value)
				{
					Singleton<Log>.instance.ErrorLog += LogError;
				}
			}
		}

		/// <summary>
		/// Initialize the Crittercism library using the default settings.
		/// Please see <see cref="CrittercismAndroid.Init(string, bool)"/> for additional detail.
		/// </summary>
		/// <param name="appID">App I.</param>
		public static void Init(string appID)
		{
			Init(appID, true);
		}

		/// <summary>
		/// Initialize the Crittercism library.
		/// This should be setup as the first thing the application does in initialization.
		/// <b>Warning:</b> This method loads the UnityEngine.AndroidJavaObject (crittercismPlugin)
		/// and <see cref="CrittercismAndroid.crittercismPlugin"/> is non null as a side effect.
		/// </summary>
		/// <param name="appID">The appId for your application.</param>
		/// <param name="sendLogcat">If set to <c>true</c> send logcat.</param>
		public static void Init(string appID, bool sendLogcat)
		{
			// Whatever thread calls Init is treated as the main thread by LogException, so Init
			// has to run on Unity's main thread.
			mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			Singleton<Log>.instance.Channel(Channel, "mainThreadId={0}", mainThreadId);
			// Handlers are registered before the try and before the early return, so they stay
			// attached even when native setup fails. In that case LogException only warns.
			LogErrors = true;
			LogExceptions = true;
			LogUnhandledExceptions = true;
			try
			{
				// Since init can be invoked from multiple for different reasons, double check that it
				// has not already been completed before proceeding.
				if (crittercismPluginInitialized && unityPluginInitialized)
				{
					return;
				}
				// Both flags are only ever set together here, so this branch runs again whenever
				// an earlier attempt threw.
				if (!unityPluginInitialized)
				{
					AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					// crittercismPlugin is assigned before initialize can throw. A failed attempt
					// can therefore leave it non-null while crittercismPluginInitialized stays
					// false, which is why every guard tests both.
					crittercismPlugin = new AndroidJavaClass("com.crittercism.app.Crittercism");
					AndroidJavaObject config = new AndroidJavaObject("com.crittercism.app.CrittercismConfig");
					config.Call("setLogcatReportingEnabled", sendLogcat);
					config.Call("setNdkCrashReportingEnabled", true);
					crittercismPlugin.CallStatic("initialize", currentActivity, appID, config);
					crittercismPluginInitialized = true;
					// The flag was set on the previous line, so this test always passes. Reaching
					// it means initialize did not throw.
					if (crittercismPluginInitialized)
					{
						unityPluginInitialized = true;
						Singleton<Log>.instance.Channel(Channel, "Registered");
					}
				}
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.Channel(Channel, "Failed to initialize Crittercism. Exception={0}", e.Message);
				// Clearing this flag lets a later Init call retry the whole native setup.
				unityPluginInitialized = false;	// Force plugin registration later.
			}
		}

		#region Getters and Setters
		/// <summary>
		/// Sets the opt out flag of user who want Crittercism disabled.
		/// This is required by Google Play terms of service.
		/// </summary>
		/// <param name="optOut">If set to <c>true</c> disable reporting.</param>
		public static void SetOptOut(bool optOut)
		{
			// Every native call below is guarded the same way and swallows JNI exceptions after
			// logging them, so reporting calls never throw into game code.
			if (crittercismPlugin == null || !crittercismPluginInitialized)
			{
				Singleton<Log>.instance.Warning("Attempting to call SetOptOut in CrittercismAndroid when crittercism plugin has not been initialized.");
				return;
			}
			try
			{
				crittercismPlugin.CallStatic("setOptOutStatus", optOut);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.Channel(Channel, "Failed to SetOptOut with exception={0}", e.Message);
			}
		}

		/// <summary>
		/// Sets the unique string of an application user.
		/// This will be displayed in crittercism exception reports.
		/// Take care not to include personal or confidential information.
		/// </summary>
		/// <param name="username">Username.</param>
		public static void SetUsername(string username)
		{
			if (crittercismPlugin == null || !crittercismPluginInitialized)
			{
				Singleton<Log>.instance.Warning("Attempting to call SetUsername in CrittercismAndroid when crittercism plugin has not been initialized.");
				return;
			}
			try
			{
				crittercismPlugin.CallStatic("setUsername", username);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.Channel(Channel, "Failed to SetUsername with exception={0}", e.Message);
			}
		}

		/// <summary>
		/// Sets the meta data associated with the user.
		/// Meta data will be displayed in the user profile within the Crittercism
		/// portal. Once set, the data will persist through app termination and launch.
		/// </summary>
		/// <param name="keys">Keys.</param>
		/// <param name="values">Values.</param>
		public static void SetMetadata(string[] keys, string[] values)
		{
			if (crittercismPlugin == null || !crittercismPluginInitialized)
			{
				Singleton<Log>.instance.Warning("Attempting to call SetMetadata in CrittercismAndroid when crittercism plugin has not been initialized.");
				return;
			}
			// keys and values must both be non-null. When their lengths differ, pairs beyond the
			// shorter array are dropped after this log line.
			if (keys.Length != values.Length)
			{
				Singleton<Log>.instance.Channel(Channel, "Setting meta data with different number of keys than values. Keys={0} and values={1}", keys.Length, values.Length);
			}
			AndroidJavaObject metaDataObject = new AndroidJavaObject("org.json.JSONObject");
			int pairCount = Math.Min(keys.Length, values.Length);
			for (int i = 0; i < pairCount; ++i)
			{
				string key = keys[i];
				string value = values[i];
				try
				{
					// A failed put is logged and the loop moves on, so one bad pair does not stop
					// the remaining ones.
					metaDataObject.Call<AndroidJavaObject>("put", key, value);
				}
				catch (Exception e)
				{
					Singleton<Log>.instance.Channel(Channel, "Failed to call 'put' in SetMetadata with exception={0}", e.Message);
				}
			}
			try
			{
				crittercismPlugin.CallStatic("setMetadata", metaDataObject);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.Channel(Channel, "Failed to SetMetadata with exception={0}", e.Message);
			}
		}
		#endregion

		/// <summary>
		/// Leaves the bread crumb.
		/// This feature allows the SDK to record the events leading up to
		/// a crash. These events will appear in reports for app crashes and Handled Exceptions.
		/// </summary>
		/// <param name="breadcrumb">Breadcrumb.</param>
		public static void LeaveBreadcrumb(string breadcrumb)
		{
			if (crittercismPlugin == null || !crittercismPluginInitialized)
			{
				Singleton<Log>.instance.Warning("Attempting to call LeaveBreadcrumb in CrittercismAndroid when crittercism plugin has not been initialized.");
				return;
			}
			try
			{
				crittercismPlugin.CallStatic("leaveBreadcrumb", breadcrumb);
			}
			catch (Exception e)
			{
				Singleton<Log>.instance.Channel(Channel, "Failed to LeaveBreadcrumb with exception={0}", e.Message);
			}
		}

		/// <summary>
		/// I can't find evidence that this function is actually working for the Android Crittercism
		/// plugin - leaving this as a warning call to ping us if we need to use FilterUrls again.
		/// </summary>
		/// <param name="urls">List of URLs to filter from logs</param>
		public static void FilterUrls(List<string> urls)
		{
			if (crittercismPlugin == null || !crittercismPluginInitialized)
			{
				Singleton<Log>.instance.Warning("Attempting to call FilterUrls in CrittercismAndroid when crittercism plugin has not been initialized.");
				return;
			}
            // This call has no native effect. It only warns, and only once the plugin is
            // initialized.
            Singleton<Log>.instance.Warning("Calling FilterUrls when Android's Crittercism does not currently allow this");
        }

		/// <summary>
		/// Logs the error as a Crittercism exception.
		/// All errors appear with a separately from the actual unity Log Statement
		/// <see cref="Debug.LogError"/>for details.
		/// This method should only be called by registered log error handlers in
		/// <see cref="Log.cs"/>.
		/// </summary>
		/// <param name="channel">Channel.</param>
		/// <param name="output">Output.</param>
		/// <param name="stackTrace">Stack trace.</param>
		private static void LogError(string channel, string output, string stackTrace)
		{
			// The preface lets errors be told apart from real exceptions in the dashboard. The
			// channel argument is not forwarded.
			LogException(ErrorPreface + output, stackTrace);
		}

		/// <summary>
		/// Logs the exception into Crittercism.
		/// This method should only be called by registered exception handlers in
		/// <see cref="Log.cs"/>.
		/// </summary>
		/// <param name="channel">Channel.</param>
		/// <param name="e">The exception to log.</param>
		/// <param name="message">The Crittercism line of this exception in the dashboard.</param>
		private static void LogException(string channel, System.Exception e, string message)
		{
			// The exception's own message becomes the condition and the handler's message is
			// appended to it later.
			LogException(e.Message, e.StackTrace, message);
		}

		/// <summary>
		/// Logs the exception into Crittercism.
		/// Crittercism will escape any forward slashes in the message provided and std::string's and CCb assert macros unexpectedly.
		/// To ensure Crittercism captures the information from these log message, call logHandledException with a valid exception object and stack trace.
		/// This method should only be called by registered exception handlers in
		/// <see cref="Log.cs"/>.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="stackTrace">Stack trace.</param>
		private static void LogException(string condition, string stackTrace)
		{
			// An empty message leaves the condition as the whole exception reason.
			LogException(condition, stackTrace, string.Empty);
		}

		/// <summary>
		/// Logs the exception into Crittercism.
		/// Crittercism groups exceptions by their type and where they originate in code.
		/// In Android, the stack trace parameter is the second parameter for the
		/// java.lang.Exception(String message, Throwable throwable) constructor.
		/// If the application code threw the exception, use java.lang.Throwable.getStackTrace to extract the Stack Trace.
		/// Crittercism filters exceptions based on the message and class that threw it. Exceptions thrown with the same
		/// message are displayed grouped together in the application's Crittercism web dashboard.
		/// If the exception was thrown by application code, the method must be overridden in the base Application class.
		/// If the exception was thrown by native code class library code, this method can be called.
		/// The exception object is initiated by calling the constructor java.lang.Exception(Exception cause).
		/// Crittercism will escape any forward slashes in the message provided and std::string's and CCb assert macros unexpectedly.
		/// To ensure Crittercism captures the information from these log message, call logHandledException with a valid exception object and stack trace.
		///
		/// This method should only be called by registered exception handlers in
		/// <see cref="Log.cs"/>.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="stackTrace">Stack trace.</param>
		private static void LogException(string condition, string stackTrace, string message)
		{
			if (crittercismPlugin == null || !crittercismPluginInitialized)
			{
				Singleton<Log>.instance.Warning("Attempting to call LogException in CrittercismAndroid when crittercism plugin has not been initialized.");
				return;
			}
			Singleton<Log>.instance.Channel(Channel, "LogException isRunningInMainThread={0}", isRunningInMainThread);
			// Off the main thread the report is deferred to the next frame. The closure captures
			// the three strings, so the same text is sent later.
			if (isRunningInMainThread)
			{
				LogExceptionInternal(condition, stackTrace, message);
			} else {
				CasinoUtility.InvokeOnNextFrame(null, () =>
				{
					LogExceptionInternal(condition, stackTrace, message);
				});
			}
		}

		/// <summary>
		/// This is the internal implementation of logging exceptions located in the JVM layer.
		/// This is a separate method from <see cref="LogException(string, string, string)"/>
		/// in order to facilitate invocation from any thread when that thread is not the UI or main
		/// thread.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="stackTrace">Stack trace.</param>
		/// <param name="message">Message.</param>
		private static void LogExceptionInternal(string condition, string stackTrace, string message)
		{
			// For example, condition "NullReferenceException" and message "Spin failed" give
			// "NullReferenceException: Spin failed". A null or empty message leaves the condition
			// unchanged.
			string exceptionReason = condition;
			if (!String.IsNullOrEmpty(message))
			{
				exceptionReason = string.Format("{0}: {1}", condition, message);
			}
			// The Unity stack trace string is carried as the message of a Throwable that becomes
			// the exception's cause.
			AndroidJavaObject throwable = new AndroidJavaObject("java.lang.Throwable", stackTrace);
			AndroidJavaObject exception = new AndroidJavaObject("java.lang.Exception", exceptionReason, throwable);
			crittercismPlugin.CallStatic("logHandledException", exception);
		}
	}
}
