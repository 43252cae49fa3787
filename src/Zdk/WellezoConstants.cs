namespace Wellezo.Zdk
{
	/// <summary>
	/// Process-wide values the SDK sends with its calls. The game fills them at start-up
	/// (CasinoZDKComponent.InitializeConstants) and the active server sets ApiUrl.
	/// </summary>
	public static class WellezoConstants
	{
		public static string AppId;
		public static string FacebookAppId;
		public static int GameSkuId;
		public static string GameSkuVersion;
		public static string BundleId;
		public static ZDKClientID ClientId;
		public static string LocaleCode;
		public static string macAddress;
		public static string MecoClientReceiptKey;

		/// <summary>
		/// Root of the API service that DapiClientV2 posts to. Set from the active server config.
		/// </summary>
		public static string ApiUrl;

		/// <summary>
		/// Fetched by NetStatusPassiveImpl to tell whether the API answers; it is the API root, whose
		/// answers carry a REQUEST-ID header.
		/// </summary>
		public static string ApiCheckUrl
		{
			get { return ApiUrl; }
		}
	}
}
