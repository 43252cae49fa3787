/*
 * PlayMaker state action that writes its message through the casino log. Warning and Error go to
 * those levels, and Default goes to the channel named by the static Channel field, which all
 * instances share. With everyFrame set, the action stays active and logs again on each update
 * instead of finishing.
 */
using HutongGames.PlayMaker;
using Wellezo.Casino;

namespace Wellezo.Poker.UI.PlayMaker.Actions
{
	[Tooltip("Logs a message using the Casino logging system.")]
    [ActionCategory(ActionCategory.Debug)]
	public class LogMessage : HutongGames.PlayMaker.FsmStateAction
	{
        public static string Channel = "FSM";

        public enum LoggingType
        {
            Default,
            Warning,
            Error,
        }

        public LoggingType loggingType;

		[Tooltip("Message to be logged.")]
		public HutongGames.PlayMaker.FsmString message;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			loggingType = LoggingType.Default;
			message = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
            DoLogging();

			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
            DoLogging();
		}

        private void DoLogging()
        {
			if(loggingType == LoggingType.Warning)
			{
				Singleton<Log>.instance.Warning(message.Value);
			}
			else if (loggingType == LoggingType.Error)
			{
				Singleton<Log>.instance.Error(message.Value);
			}
			else
			{
				Singleton<Log>.instance.Channel(Channel, message.Value);
			}
        }

	}
}
