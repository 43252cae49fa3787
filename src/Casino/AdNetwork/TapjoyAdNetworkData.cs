/*
 * Holds Tapjoy settings that are read once, in the constructor, from a CheckableDictionary.
 * TapjoyAdNetwork later passes eventName to CreatePlacement as the placement name.
 */
namespace Wellezo.Casino.AdNetwork
{
	using Wellezo.Casino.FeatureFramework;
	using Wellezo.Casino.Auth;
	using UnityEngine;
	using Wellezo.Casino.Utility;
	
	/// <summary>
	/// Tap joy ad network data from the lines.
	/// </summary>
	public class TapjoyAdNetworkData
	{
		public bool enableAndroidLogging;
		public bool enableIOSLogging;

		public string androidAppId;
		public string androidSecretKey;
		public string iOSAppId;
		public string iOSSecretKey;
		public string eventName;
		public bool isStreaming;

		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.AdNetwork.TapjoyAdNetworkData"/> class.
		/// </summary>
		public TapjoyAdNetworkData(CheckableDictionary data)
		{
			// The four app id and secret key entries use the strict getter. The logging flags,
			// eventName and isStreaming fall back to the defaults given here when their entries
			// are absent.
			this.androidAppId = data.GetStringStrict("androidAppId");
			this.androidSecretKey = data.GetStringStrict("androidSecretKey");
			this.iOSAppId = data.GetStringStrict("iOSAppId");
			this.iOSSecretKey = data.GetStringStrict("iOSSecretKey");
			this.enableAndroidLogging = data.GetBool("enableAndroidLogging", false);
			this.enableIOSLogging = data.GetBool("enableIOSLogging", false);

			// With no entry, the placement is created under the name "video_unit".
			this.eventName = data.GetString("eventName", "video_unit");

			this.isStreaming = data.GetBool("isStreaming", true);
		}
	}
}
