/*
 * Shows a debug panel of three side-by-side buttons at the top of the screen. The first steps
 * through the configured packet drop rates and passes each choice to
 * TestSmartfoxConnection.FailureRate. The second simulates suspending and resuming the app by
 * sending OnApplicationPause to every GameObject. The third loads the named bootstrap scene.
 */
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Utility.DeviceInformation;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkTestHarness : Wellezo.Casino.Unity.Behavior
{
	public string bootstrapSceneName;
	public float[] failRateSettings;
	public float buttonWidthRelative;
	public float buttonHeightRelative;
	public float buttonSpacingAbsolute;
	
	private int selectedFailRate = 0;
	
	private bool isSuspended = false;
	
	public float currentFailRate
	{
		// Throws if failRateSettings is empty, since selectedFailRate starts at 0.
		get { return failRateSettings[selectedFailRate]; }
	}
	
	private void Start()
	{
		// Keeps the panel and its selected rate alive when the third button loads another scene.
		Object.DontDestroyOnLoad(gameObject);
	}
	
	private void OnGUI()
	{
		// Sizes are fractions of the screen, e.g. 0.25 of 1920 pixels gives 480; all buttons sit
		// at y = 0.
		float buttonWidthAbsolute = DeviceInfo.currentDevice.screenWidthPixels * buttonWidthRelative;
		float buttonHeightAbsolute = DeviceInfo.currentDevice.screenHeightPixels * buttonHeightRelative;
		Rect firstRect = new Rect();
		firstRect.width = buttonWidthAbsolute;
		firstRect.height = buttonHeightAbsolute;
		Rect secondRect = new Rect();
		secondRect.xMin = firstRect.xMax + buttonSpacingAbsolute;
		secondRect.width = buttonWidthAbsolute;
		secondRect.height = buttonHeightAbsolute;
		Rect thirdRect = new Rect();
		thirdRect.xMin = secondRect.xMax + buttonSpacingAbsolute;
		thirdRect.width = buttonWidthAbsolute;
		thirdRect.height = buttonHeightAbsolute;
		
		// Wraps around, e.g. index 2 of 3 settings gives 0; the label shows this next rate, not
		// the current one.
		int nextFailRate = (selectedFailRate + 1) % failRateSettings.Length;
				if (GUI.Button(firstRect, "Set Packet Drop Rate to " + (failRateSettings[nextFailRate] * 100) + "%"))
				{
					selectedFailRate = nextFailRate;
					
					TestSmartfoxConnection.FailureRate = failRateSettings[selectedFailRate];
				}
				
				if (isSuspended)
				{
					if (GUI.Button(secondRect, "Resume Application"))
					{
						isSuspended = false;
						
						SendMessageToAll("OnApplicationPause", false);
					}
				}
				else if (GUI.Button(secondRect, "Suspend Application"))
				{
					isSuspended = true;
					
					SendMessageToAll("OnApplicationPause", true);
				}
				
				if (GUI.Button(thirdRect, "Load Bootstrap"))
				{
					SceneManager.LoadScene(bootstrapSceneName);
				}
	}
	
	private void SendMessageToAll(string message, object parameter)
	{
		// DontRequireReceiver lets objects without an OnApplicationPause handler be skipped
		// without error.
		foreach (Object o in FindObjectsOfType(typeof(GameObject)))
		{
			GameObject go = o as GameObject;
			go.SendMessage(message, parameter, SendMessageOptions.DontRequireReceiver);
		}
	}
}
