namespace Wellezo.Zdk
{
	/// <summary>
	/// Client ids the SDK sends. CasinoZDKComponent casts DeviceBase.PlatformId to this type for
	/// every platform but the iPad, so those members keep the numbers of DeviceBase.PlatformId; the
	/// iPad has a client id of its own.
	/// </summary>
	public enum ZDKClientID
	{
		Unknown = 0,
		Iphone = 1,
		Android = 3,
		KindleTablet = 4,
		Windows = 5,
		Editor = 6,
		iPad = 7,
	}
}
