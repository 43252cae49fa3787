/*
 * Three starting points for the creation flow, with explicit codes 0 to 2.
 */
namespace Wellezo.Poker.StatTracking
{
	public enum SmartfoxCreationFlow
	{
		Flow_StartAtGetServerList = 0,
		Flow_StartAtConnectToSmartfox = 1,
		Flow_StartAtSmartfoxLogin = 2,
	}
}
