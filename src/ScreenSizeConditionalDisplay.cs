using UnityEngine;
using Wellezo.Casino.Utility.DeviceInformation;

/// <summary>
/// Displays the gameobject containing this component only when the device
/// screen size meets certain criteria - measured in screen inches.
/// </summary>
public class ScreenSizeConditionalDisplay : MonoBehaviour
{
	public double maxScreenHeightInches;
	public double minScreenHeightInches;
	public double maxScreenWidthInches;
	public double minScreenWidthInches;
	
	/// <summary>
	/// The decision is made once at Start and is not rechecked later.
	/// </summary>
	void Start()
	{
		if (this.ShouldDisplay())
		{
			this.gameObject.SetActive(true);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
	
	bool ShouldDisplay()
	{
		// All four bounds are exclusive and must all hold, so a maximum left at 0 keeps the object
		// hidden.
		return (DeviceInfo.currentDevice.screenHeightInches < this.maxScreenHeightInches &&
				DeviceInfo.currentDevice.screenHeightInches > this.minScreenHeightInches &&
				DeviceInfo.currentDevice.screenWidthInches < this.maxScreenWidthInches &&
				DeviceInfo.currentDevice.screenWidthInches > this.minScreenWidthInches);
	}
	
}
