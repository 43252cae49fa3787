namespace Wellezo.Poker.UI
{
	using Wellezo.Casino.Unity;

	/* 
	* NOTE: This class is a quick hack to deal with the Challenge and Demand icons on the Action Bar 
	*/
	public abstract class NotificationCountListener : Behavior
	{
		/// <summary>
		/// Implementations receive a notification type and its current count.
		/// </summary>
		public abstract void CountChanged(string notifType, int count);
	}

}
