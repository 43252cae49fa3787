using System;

using UnityEngine;

using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Notifications
{
	/// <summary>
	/// Android notification manager. 
	/// Provides an interface between the Android Unity UI and the Android GCM API
	/// </summary>
	public class AndroidNotificationManager
	{
		public const string Channel = "AndroidNotificationManager";

		#region Constants

		private const string ListenerName = "NativeNotificationListener";
		
		// should be the fully qualified name of the Java class that implements our plugin
		const string PluginClassPath = "com.wellezo.livepoker.notifications.NotificationsPluginUnityBridge";
		
		// Android Class path to the main Activity from which we will obtain the context
		const string UnityClassPath = "com.unity3d.player.UnityPlayer";
		
		const string JavaStringType = "java.lang.String";
		
		// The name of the static var from which to obtain the context
		const string CurrentActivity = "currentActivity";
		
		#endregion Constants
		
		#region Enums
		
		/// <summary>
		/// Register sends these names via ToString, so they must match the names the Java plugin
		/// accepts.
		/// </summary>
		public enum PushNotificationService
		{
			GCM, 
			ADM
		}
		
		#endregion Enums
		
		#region Variables
		
		private AndroidJavaObject pluginClass;
		
		private PushNotificationService pushNotificationService;
		
		#endregion Variables

		#region Event Delegates

		public event System.Action<JSONDictionary> pushNotificationReceivedEvent;
		public event System.Action<JSONDictionary> appStartedByPushNotificationEvent;
		public event System.Action<string> registrationSucceededEvent;
		public event System.Action<string> registrationFailedEvent;
		public event System.Action<JSONDictionary> appStartedByLocalNotificationEvent;
		public event System.Action<JSONDictionary> localNotificationReceivedEvent;
		#endregion Event Delegates
		
		public AndroidNotificationManager(PushNotificationService pushNotificationService)
		{
			Log.instance.Channel(Channel, "Initializing plugin class={0}", PluginClassPath);

			this.pushNotificationService = pushNotificationService;

			// The class is held as an AndroidJavaObject, and only static methods are ever called
			// on it.
			pluginClass = new AndroidJavaClass(PluginClassPath);
			if(null == pluginClass)
			{
				Log.instance.Error("AndroidNotificationManager could not find plugin={0}, aborting initialization", PluginClassPath);
				return;
			}

			//Coroutine to register native listener on the next event frame.
			CasinoUtility.InvokeOnNextFrame(this, delegate() { RegisterWithNativeNotificationListener() ; });
		}
		
		public bool RequiresSenderIdForRegistration()
		{
			// GCM needs a sender id and ADM does not. Any other value is treated as not needing
			// one.
			switch(pushNotificationService)
			{
			case PushNotificationService.GCM:
				return true;
			case PushNotificationService.ADM:
				return false;
			}
			return false;
		}
		
		/// <summary>
		/// Registers for notifications without a sender id
		/// </summary>
		public void Register()
		{
			// This overload is only valid for services without a sender id. Otherwise it logs and
			// returns.
			if(RequiresSenderIdForRegistration())
			{
				Log.instance.Error("Called Register on AndroidNotificationManager with no senderId when a senderId was required");
				return;
			}

			Log.instance.Channel(Channel, "Registering for notifications with no id");

			//Registration to start listening for notifications
			using (AndroidJavaClass jc = new AndroidJavaClass(UnityClassPath))
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(CurrentActivity);			
				// Java receives the arguments in this order: activity, then service name.
				pluginClass.CallStatic("register", jo, this.pushNotificationService.ToString());
				
			}
		}
		
		/// <summary>
		/// Registers for notifications with a sender id
		/// </summary>
		/// <param name="senderId">GCM sender identifier</param> 
		public void Register(string senderId)
		{
			// An empty sender id is rejected before the service check, so nothing is sent to Java.
			if(string.IsNullOrEmpty(senderId))
			{
				Log.instance.Error("AndroidNotificationManager.Register called with invalid senderId parameter, aborting"); 
				return;
			}

			if(!RequiresSenderIdForRegistration())
			{
				Log.instance.Error("Called Register on AndroidNotificationManager with a senderId when a senderId was not required");
				return;
			}

			Log.instance.Channel(Channel, "Registering for notifications with id={0}", senderId);

			//Registration to start listening for GCM notifications
			using (AndroidJavaClass jc = new AndroidJavaClass(UnityClassPath))
			{
				AndroidJavaObject pluginEnum = new AndroidJavaObject(JavaStringType, this.pushNotificationService.ToString());
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(CurrentActivity);
				AndroidJavaObject senderIdAsJavaString = new AndroidJavaObject(JavaStringType, senderId);
				
				// Argument order is activity, sender id, service name. It must match the Java
				// register signature.
				pluginClass.CallStatic("register", 
					jo, 
					senderIdAsJavaString,
					pluginEnum);
				
			}
		}
		
		/// <summary>
		/// Registration succeeded, broadcast registration successful event so that other listeners 
		/// can tie in to this information.
		/// </summary>
		/// <param name="registrationId">Registration identifier</param>
		public void RegistrationSucceeded(string registrationId)
		{
			// An empty id is dropped, so subscribers never see an empty registration id.
			if(string.IsNullOrEmpty(registrationId))
			{
				Log.instance.Error("AndroidNotificationManager.RegistrationSucceeded called with invalid registrationId, aborting");
				return;
			}

			Log.instance.Channel(Channel, "Registration succeeded, firing registration succeeded event with id={0}",registrationId);

			if(null != registrationSucceededEvent)
			{
				registrationSucceededEvent(registrationId);
			}
		}
		
		
		/// <summary>
		/// notifies us that the device registration failed
		/// </summary>
		/// <param name='error'>
		/// Error string
		/// </param>
		public void RegistrationFailed(string error)
		{
			// An empty error is dropped with a warning, and no failure event fires.
			if(string.IsNullOrEmpty(error))
			{
				Log.instance.Warning("AndroidNotificationManager.RegistrationFailed called with invalid error string");
				return;
			}

			Log.instance.Channel(Channel, "Registration failed, firing registration event with error={0}",error);
			
			if(null != registrationFailedEvent)
			{
				registrationFailedEvent(error);
			}
		}
		
		/// <summary>
		/// notifies us that the device has unregistered from Google Cloud Messaging notifications
		/// Currently unused
		/// </summary>
		/// <param name='registrationId'>
		/// Registration identifier.
		/// </param>
		public void Unregistered(string registrationId)
		{
		}
		
		#region GameObject Listener Methods
		private void RegisterWithNativeNotificationListener()
		{			
			Log.instance.Channel(Channel, "Initializing listener object={0}", ListenerName);

			//find the gameobject we will use to listen for native messages
			GameObject listenerObject = GameObject.Find(ListenerName);
			// An existing object with this name is reused, so repeated initialisation does not
			// create duplicates.
			if (null == listenerObject)
			{
				//create it if it doesn't exist
				listenerObject = new GameObject(ListenerName);
			}
			
			NativeNotificationListener listener = listenerObject.GetComponent<NativeNotificationListener>();
			if (null == listener)
			{
				//if it doesn't exist, add it to the object
				listener = listenerObject.AddComponent<NativeNotificationListener>();
			}
			
			// Reached only if neither GetComponent nor AddComponent produced a listener.
			if (null == listener)
			{
				Log.instance.Error("Failed to find or add NativeNotificationListener.");
				return;
			}
			
			// Gives the listener component a reference to this manager.
			listener.SetAndroidNotificationManager(this);
		}
		#endregion
		
		#region Push notification events
		
		public void PushNotificationReceived(string json)
		{
			if(string.IsNullOrEmpty(json))
			{
				Log.instance.Error("AndroidNotificationManager.PushNotificationReceived invalid json parameter, ignoring");
				return; 
			}

			Log.instance.Channel(Channel, "Push notification received, firing event with dictionary parsed from={0}", json);
			
			// The JSON is only parsed when someone is subscribed. With no subscriber the message
			// is logged and discarded.
			if(null != pushNotificationReceivedEvent)
			{
				JSONDictionary dictionary = new JSONDictionary(json);
				pushNotificationReceivedEvent(dictionary);
			}
		}
		
		public void AppStartedByPushNotification(string json)
		{
			if(string.IsNullOrEmpty(json))
			{
				Log.instance.Error("AndroidNotificationManager.AppStartedByPushNotification called with invalid json parameter, ignoring");
				return; 
			}

			Log.instance.Channel(Channel, "App started by push notification, firing event with dictionary parsed from={0}", json);
			
			if(null != appStartedByPushNotificationEvent)
			{
				JSONDictionary dictionary = new JSONDictionary(json);
				appStartedByPushNotificationEvent(dictionary);
			}
		}

		public void CheckForNotifications()
		{			
			Log.instance.Channel(Channel, "Checking for notifications");

			//Check whether the app was started by a notification
			pluginClass.CallStatic("checkIfAppStartedByNotification");
		}
		
		#endregion Push notification events
		
		#region Local notification management

		/// <summary>
		/// fireDateMS is Unix time in milliseconds. The same id must be passed to
		/// CancelNotification to remove this notification.
		/// </summary>
		public void ScheduleNotification(int id, long fireDateMS, string title, string message)
		{
			// Both title and message must be non-empty, or nothing is scheduled.
			if(string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message))
			{
				Log.instance.Error("AndroidNotificationManager encountered invalid local notif parameters, local notif not scheduled.");
				return;
			}
			
			Log.instance.Channel(Channel, "Scheduling local notification with id={0}, fireDate={1}, title={2}, message={3}", id, fireDateMS, title, message);

			using (AndroidJavaClass jc = new AndroidJavaClass(UnityClassPath))
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(CurrentActivity);
				
				AndroidJavaObject titleAsJavaString = new AndroidJavaObject(JavaStringType, title);
				AndroidJavaObject messageAsJavaString = new AndroidJavaObject(JavaStringType, message);

				// id and fireDateMS cross into Java as int and long.
				pluginClass.CallStatic("scheduleLocalNotification", jo, id, fireDateMS, titleAsJavaString, messageAsJavaString);
			}
		}

		public void CancelNotification(int id)
		{
			using (AndroidJavaClass jc = new AndroidJavaClass(UnityClassPath))
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(CurrentActivity);
				pluginClass.CallStatic("cancelLocalNotification", jo, id);
			}
		}
		
		public void LocalNotificationReceived(string json)
		{
			if(string.IsNullOrEmpty(json))
			{
				Log.instance.Error("AndroidNotificationManager.LocalNotificationRecieved called with invalid json parameter, ignoring"); 
				return;
			}

			Log.instance.Channel(Channel, "Local notification received, firing event with dictionary parsed from={0}", json);
			
			if(null != localNotificationReceivedEvent)
			{
				JSONDictionary dictionary = new JSONDictionary(json);
				localNotificationReceivedEvent(dictionary);
			}			
		}
		
		public void AppStartedByLocalNotification(string json)
		{
			if(string.IsNullOrEmpty(json))
			{
				Log.instance.Error("AndroidNotificationManager.AppStartedByLocalNotification called with invalid json parameter, ignoring");
				return; 
			}
			
			Log.instance.Channel(Channel, "App started by local notification, firing event with dictionary parsed from={0}", json);

			if(null != appStartedByLocalNotificationEvent)
			{
				JSONDictionary dictionary = new JSONDictionary(json);
				appStartedByLocalNotificationEvent(dictionary);
			}
		}
		
		#endregion Local notification management
	}
}
