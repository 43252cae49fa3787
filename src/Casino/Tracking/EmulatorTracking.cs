/*
 * Scores the device for signs of running in an Android emulator and reports each signal as a
 * tracking counter. The constructor hooks login completion on the current user and moves that hook
 * whenever the app's user changes. Each completed login runs the probes listed in
 * OnLoginCompleted. These read Android values through the Java bridge, send each raw value through
 * DoTrack, and add to the shared score when a value contains a known emulator marker. The total
 * score is sent last, after the probes have run.
 */
using System;
using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Auth;


namespace Wellezo.Casino.Tracking
{
	public class EmulatorTracking : Singleton<EmulatorTracking>
	{
		/// <summary>
		/// Counter name under which every signal is recorded; the signal name and its values go
		/// into the sub-fields set in DoTrack.
		/// </summary>
		private const string ZTRACK_COUNTER_PREPEND = "DeviceSignals";
		/// <summary>
		/// Probes start from this, so a failed Java call reports a null value, which
		/// checkFieldSubstring treats as no match.
		/// </summary>
		private const string UNKNOWN = null;

		private const int	GL_RENDERER_KEY = 0x1F01;

		/// <summary>
		/// Static fields of android.os.Build read in this order; each is tracked, but only those
		/// with an entry in emulatorSearchStrings can raise the score.
		/// </summary>
		private static readonly IList<string> buildProperties = new List<string>() { "PRODUCT", "MANUFACTURER", "BRAND", "DEVICE", "MODEL", "HARDWARE", "FINGERPRINT", "BOARD", "BOOTLOADER", "SERIAL" };
		/// <summary>
		/// Emulator markers per field, matched as case-sensitive substrings, so "sdk" also matches
		/// "google_sdk". The GL_RENDERER entry is not a Build field and is read only by
		/// TrackAndroidGLRenderer.
		/// </summary>
		private static readonly Dictionary<string, IList<string>> emulatorSearchStrings = new Dictionary<string, IList<string>>() {
			{ "PRODUCT", new List<string> { "sdk", "Andy", "ttVM_Hdragon",  "google_sdk", "Droid4X", "sdk_x86", "sdk_google", "vbox86p" } },
			{ "MANUFACTURER", new List<string> { "unknown", "Genymotion", "Andy", "TiantianVM"} },
			{ "BRAND", new List<string> { "generic", "generic_x86", "TTVM", "Andy" } },
			{ "DEVICE", new List<string> { "generic", "generic_x86", "ttVM_Hdragon", "Andy", "Droid4X", "generic_x86_64", "vbox86p"} },
			{ "MODEL", new List<string> { "sdk", "Andy", "TiantianVM", "google_sdk", "Droid4X", "sdk_google", "Android SDK built for x86_64", "Android SDK built for x86" } },
			{ "HARDWARE", new List<string> { "goldfish", "vbox86", "ttVM_x86" } },
			{ "FINGERPRINT", new List<string> { "generic_x86/sdk_x86/generic_x86", "Andy", "ttVM_Hdragon", "generic_x86_64", "generic/google_sdk/generic", "vbox86p", "generic/vbox86p/vbox86p" } },
			
			{ "GL_RENDERER", new List<string> { "Bluestacks" } },
		};
		
		
		/// <summary>
		/// Built up during one login: plus one per matching Build field, plus ten each for a
		/// matching GL renderer and an existing BlueStacks shared folder, so the called probes give
		/// at most 7 + 10 + 10 = 27.
		/// </summary>
		private int score;


		/// <summary>
		/// Removing before adding keeps at most one subscription from this instance. If no user
		/// exists yet, OnUserChanged attaches to the login event later.
		/// </summary>
		public EmulatorTracking()
		{
			CasinoApp.instance.userChanged -= OnUserChanged;		
			CasinoApp.instance.userChanged += OnUserChanged;
		
			if (CasinoApp.instance.user != null)
			{
				CasinoApp.instance.user.loginCompleted -= OnLoginCompleted;
				CasinoApp.instance.user.loginCompleted += OnLoginCompleted;
			}
		}


		public void Initialize() 
		{			
		}

		
		#region Event Handlers

		/// <summary>
		/// Moves the login subscription from the replaced user to the new one, so logins of the old
		/// user no longer trigger probes.
		/// </summary>
		private void OnUserChanged(User oldUser, User newUser)
		{
			if (oldUser != null)
			{
				oldUser.loginCompleted -= OnLoginCompleted;				
			}
			
			if (newUser != null)
			{
				newUser.loginCompleted -= OnLoginCompleted;
				newUser.loginCompleted += OnLoginCompleted;				
			}
		}
		
		
		/// <summary>
		/// The score is reset after the accelerometer probe, which does not score, and before the
		/// scoring probes; sending it last makes the total cover only this login's shared folder,
		/// Build and GL renderer checks. Example: BRAND generic and HARDWARE goldfish, with no
		/// folder or renderer match, reports 2.
		/// </summary>
		private void OnLoginCompleted(User user)
		{
			TrackAccelerometer();
			score = 0;						
			TrackAndroidBlueStacksSharedFolder();
			TrackAndroidBuildProperties();
			TrackAndroidGLRenderer();
			TrackAndroidOSVersion();
			TrackAndroidSimAndNetworkOperators();
			TrackAndroidSystemProperties();
			
			DoTrack("score", score.ToString());
		}

		/// <summary>
		/// Sends the current x and y acceleration as strings; z is not tracked.
		/// </summary>
		private void TrackAccelerometer() {
			float x = UnityEngine.Input.acceleration.x;
			float y = UnityEngine.Input.acceleration.y;
			string xValue = WellezoConvert.ToStringInvariant(x);
			string yValue = WellezoConvert.ToStringInvariant(y);
			DoTrack("accelerometer", xValue, yValue);			
		}
		
		private void TrackAndroidBuildProperties()
		{
			try
			{
				using (UnityEngine.AndroidJavaClass buildClass = new UnityEngine.AndroidJavaClass("android.os.Build")) {
				
					for (int i = 0; i < buildProperties.Count; i++) {
						string fieldName = buildProperties[i];
						// A failing read throws out of the loop, so fields before it stay tracked
						// and scored while later fields are skipped.
						string value = buildClass.GetStatic<string>(fieldName);
						
						DoTrack(fieldName, value);
	
						if (!emulatorSearchStrings.ContainsKey(fieldName))
							continue;
						
						IList<string> checks = emulatorSearchStrings[fieldName];
						// At most one point per field, however many markers match.
						bool check = checkFieldSubstring(value, checks);
						if (check) {						
							score++;
						}
					}
				}
			}
			catch (UnityEngine.AndroidJavaException ex)
			{
				Singleton<Log>.instance.Error("Error tracking Android build properties. exception={0}",ex);
				// On failure a bare androidBuildProperties signal with no values is tracked.
				DoTrack("androidBuildProperties");
			}
		}

		private void TrackAndroidGLRenderer()
		{
			string result = UNKNOWN;
			
			try
			{
				using (UnityEngine.AndroidJavaClass unityPlayer = new UnityEngine.AndroidJavaClass("android.opengl.GLES20")) 
				{
					result = unityPlayer.CallStatic<string>("glGetString", GL_RENDERER_KEY);				
				}
			}
			catch (UnityEngine.AndroidJavaException ex) 
			{	
				Singleton<Log>.instance.Error("Error tracking Android GL Renderer. exception={0}",ex);				
			}
			
			// A failed call leaves result null, which is still tracked and never scores.
			DoTrack("glRenderer", result);
			
			IList<string> checks = emulatorSearchStrings["GL_RENDERER"];
			bool check = checkFieldSubstring(result, checks);
			if (check) {						
				score += 10;
			}
		}
		
		private void TrackAndroidOSVersion()
		{
			string osVersion = UNKNOWN;
			
			try
			{
				using (UnityEngine.AndroidJavaClass systemClass = new UnityEngine.AndroidJavaClass("java.lang.System")) 
				{
					// Reads the Java os.version system property; null is tracked if the call
					// fails.
					osVersion = systemClass.CallStatic<string>("getProperty", "os.version");
				}
			}
			catch (UnityEngine.AndroidJavaException ex) 
			{
				Singleton<Log>.instance.Error("Error tracking Android OS version. exception={0}",ex);				
			}
			
			DoTrack("osVersion", osVersion);		
		}

		private void TrackAndroidBlueStacksSharedFolder()
		{
			bool exists = false;
			
			try
			{
				using (UnityEngine.AndroidJavaClass env = new UnityEngine.AndroidJavaClass("android.os.Environment")) 
				using (UnityEngine.AndroidJavaClass fileClass = new UnityEngine.AndroidJavaClass("java.io.File")) 
				{
					UnityEngine.AndroidJavaObject exStorageDir = env.CallStatic<UnityEngine.AndroidJavaObject>("getExternalStorageDirectory");
					string resolvedExternalStorageDir = exStorageDir.Call<string>("toString");
					string fileSeparator = fileClass.GetStatic<string>("separator");
					// Example: with external storage /storage/emulated/0 and separator /, the path
					// is /storage/emulated/0/windows/BstSharedFolder.
					string path = resolvedExternalStorageDir + fileSeparator + "windows" + fileSeparator + "BstSharedFolder";
					
					UnityEngine.AndroidJavaObject bluestacksSharedFolder = new UnityEngine.AndroidJavaObject("java.io.File", path);
					
					exists = bluestacksSharedFolder.Call<bool>("exists");					
				}
			}
			catch (UnityEngine.AndroidJavaException ex)
			{				
				Singleton<Log>.instance.Error("Error tracking Blue Stacks Shared Folder. exception={0}",ex);
			}
			
			// Tracked as True or False; a failed lookup counts as False and does not score.
			DoTrack("bsSharedFolder", exists.ToString());
			if (exists)
			{
				score += 10;
			}
		}

		// this is not currently used because it causes a permissions error
		private void TrackAndroidBlueTooth()
		{
			string ip = UNKNOWN;
				
			try {
				using (UnityEngine.AndroidJavaClass adapter = new UnityEngine.AndroidJavaClass("android.bluetooth.BluetoothAdapter")) {
					UnityEngine.AndroidJavaObject defaultAdapter = adapter.CallStatic<UnityEngine.AndroidJavaObject>("getDefaultAdapter");
					ip = defaultAdapter.Call<string>("getAddress");					
				}
			}
			catch (UnityEngine.AndroidJavaException ex) 
			{
				Singleton<Log>.instance.Error("Error tracking android bluetooth ip address. exception={0}",ex);
			}
			
			DoTrack("bluetoothIP", ip);			
			if (ip == null) {
				score += 3;
			}
		}
		
		private void TrackAndroidSimAndNetworkOperators()
		{
			string simOperatorName = UNKNOWN;
			string networkOperatorName = UNKNOWN;
			
			try
			{
				using (UnityEngine.AndroidJavaClass playerClass = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
				{
					// If any call here fails, an operator name already read is kept and the other
					// stays null.
					UnityEngine.AndroidJavaObject currentActivity = playerClass.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
					UnityEngine.AndroidJavaObject telephonyManager = currentActivity.Call<UnityEngine.AndroidJavaObject>("getSystemService", "phone");
					simOperatorName = telephonyManager.Call<string>("getSimOperatorName");
					networkOperatorName = telephonyManager.Call<string>("getNetworkOperatorName");						
				}
			}
			catch (UnityEngine.AndroidJavaException ex) 
			{
				Singleton<Log>.instance.Error("Error tracking android sim and network operators. exception={0}",ex);				
			}
			
			DoTrack("simOperator", simOperatorName);
			DoTrack("networkOperator", networkOperatorName);
		}

		private void TrackAndroidSystemProperties()
		{
			string secure = UNKNOWN;
			string qemu = UNKNOWN;

			try
			{
				using (UnityEngine.AndroidJavaClass properties = new UnityEngine.AndroidJavaClass("android.os.SystemProperties")) 
				{		
					// Both values are tracked as read, without scoring; if a call throws, values
					// not yet read stay null.
					secure = properties.CallStatic<string>("get", "ro.secure");//only eclair and above
					qemu = properties.CallStatic<string>("get", "ro.kernel.qemu");
				}
			}
			catch (UnityEngine.AndroidJavaException ex) 
			{
				Singleton<Log>.instance.Error("Error tracking android system properties. exception={0}",ex);				
			}
			
			DoTrack("systemPropertiesRoSecure", secure);
			DoTrack("systemPropertiesQemu", qemu);
		}

		
		#endregion

		/// <summary>
		/// Returns true as soon as any marker occurs in value; a null value or an empty marker list
		/// gives false.
		/// </summary>
		private bool checkFieldSubstring(string value, IList<string> checks) {
			if (value == null) {
				return false;
			}
			for (int i=0; i < checks.Count; i++) {
				string check = checks[i];
				if (value.IndexOf(check) >= 0) {
					return true;
				}
			}
			return false;
		}		


		#region Helpers

		/// <summary>
		/// Appends a count of one to the DeviceSignals counter, with the signal name in kingdom and
		/// up to three values in phylum, zClass and family; omitted values are null.
		/// </summary>
		void DoTrack(string key, 
		             string value = null, 
		             string value2 = null, 
		             string value3 = null)
		{
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTRACK_COUNTER_PREPEND,
					1,
			    	kingdom: key,
					phylum: value,
		            zClass: value2,
		            family: value3);
		}
		#endregion
	}
}
