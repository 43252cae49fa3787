/*
 * Three trigger sources with codes 0, 1 and 2: URL, local notification and push notification.
 */
namespace Wellezo.Casino.Unity.DeepLink
{
	public enum TriggerType
	{
		Url = 0, 
		LocalNotification, 
		PushNotification, 
	}
}
