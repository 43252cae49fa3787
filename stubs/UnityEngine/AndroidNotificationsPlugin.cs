// Stands in for the game's Java notification plugin on the device
// (com.wellezo.livepoker.notifications.NotificationsPluginUnityBridge), which the Java bridge
// (Android.cs) hands the calls made on that class: "register" gets a push token from the push
// service for the sender id and hands it to the game's listener object as the plugin does
// (NativeNotificationListener.RegistrationSucceeded); "scheduleLocalNotification" and
// "cancelLocalNotification" keep the device's scheduled reminders, which the device would show.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class AndroidNotificationsPlugin
    {
        public const string ClassName = "com.wellezo.livepoker.notifications.NotificationsPluginUnityBridge";
        const string ListenerName = "NativeNotificationListener";

        /// <summary>A reminder the device holds until it fires.</summary>
        public sealed class Reminder
        {
            public int id;
            public long fireDateMs;
            public string title;
            public string message;
        }

        static readonly List<Reminder> scheduled = new List<Reminder>();

        /// <summary>The reminders scheduled and not cancelled, oldest first.</summary>
        public static List<Reminder> Scheduled
        {
            get { lock (scheduled) return new List<Reminder>(scheduled); }
        }

        internal static void Reset()
        {
            lock (scheduled)
                scheduled.Clear();
        }

        static string Text(object javaString)
        {
            AndroidJavaObject o = javaString as AndroidJavaObject;
            return o != null && o.constructorArgs != null && o.constructorArgs.Length > 0 ? o.constructorArgs[0] as string : javaString as string;
        }

        internal static void Call(string method, object[] args)
        {
            Debug.Log("AndroidNotificationsPlugin." + method);
            switch (method)
            {
                case "register":
                    // (activity, senderId, service): the push service's token for this device and sender.
                    if (args.Length < 3)
                        return;
                    string token = Text(args[2]) + ":" + Text(args[1]) + ":" + SystemInfo.deviceUniqueIdentifier;
                    GameObject listener = GameObject.Find(ListenerName);
                    if (listener != null)
                        listener.SendMessage("RegistrationSucceeded", token);
                    break;
                case "scheduleLocalNotification":
                    // (activity, id, fireDateMs, title, message); the same id replaces the earlier one.
                    lock (scheduled)
                    {
                        scheduled.RemoveAll(r => r.id == (int)args[1]);
                        scheduled.Add(new Reminder { id = (int)args[1], fireDateMs = (long)args[2], title = Text(args[3]), message = Text(args[4]) });
                    }
                    break;
                case "cancelLocalNotification":
                    lock (scheduled)
                        scheduled.RemoveAll(r => r.id == (int)args[1]);
                    break;
            }
        }
    }
}
