/*
 * Extension methods on FsmStateAction that log through the Log singleton, adding a context suffix
 * that names the owning GameObject and the current state. Each logging helper appends one space
 * and the context string to the message and passes the arguments on unchanged, so format
 * placeholders in the message still index into them.
 */
using System;
using HutongGames.PlayMaker;

namespace Wellezo.Casino.Unity.Playmaker
{
    public static class FSMUtilities
    {
        /**
            Gets a canned context string to use for logging.
        */
        public static string GetActionContextForLogging(this FsmStateAction action)
        {
            if (action == null)
            {
                Singleton<Log>.instance.Warning("FSMUtilities: Attempting to get action context on a null action.");
                return string.Empty;
            }

            // A missing owner or state becomes an empty name rather than an exception; for an
            // owner named Lobby in state Idle the result is gameObject="Lobby" state="Idle".
            string gameObjectName = action.Owner != null ? action.Owner.name : string.Empty;
            string stateName = action.State != null ? action.State.Name : string.Empty;
            return string.Format("gameObject=\"{0}\" state=\"{1}\"", gameObjectName, stateName);
        }

        /**
            Logs a warning in the Log singleton instance with the given action's context appended for better debugging.
        */
        public static void LogWarningWithContext(this FsmStateAction action, string message, params object[] arguments)
        {
            Singleton<Log>.instance.Warning(message + " " + action.GetActionContextForLogging(), arguments);
        }

        public static void LogErrorWithContext(this FsmStateAction action, string message, params object[] arguments)
        {
            Singleton<Log>.instance.Error(message + " " + action.GetActionContextForLogging(), arguments);
        }

        public static void LogExceptionWithContext(this FsmStateAction action, Exception e, string message, params object[] arguments)
        {
            Singleton<Log>.instance.LogException(e, message + " " + action.GetActionContextForLogging(), arguments);
        }

        public static void AssertTrueWithContext(this FsmStateAction action, bool condition, string message, params object[] arguments)
        {
            // Only logs an error when the condition is false; it neither throws nor stops the
            // caller, which keeps running afterwards.
            if (!condition)
            {
                Singleton<Log>.instance.Error(message + " " + action.GetActionContextForLogging(), arguments);
            }
        }
    }
}
