/*
 * Answers GETIPID by sending back "GETIPID:" followed by the unique device id that the device
 * information reports, through the callback when one is set.
 */
using System.Collections;
using UnityEngine;
using Wellezo.Casino.Utility.DeviceInformation;

public class AutomationGetIpidCommand : IAutomationServerResponse
{
    public new const string Name = "GETIPID";

    public AutomationGetIpidCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){}

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationGetIpidCommand(calculator, callback, message);
    }

    public override IEnumerator Execute()
    {
        // The prefix is written out literally; it matches Name, so the reply carries the same tag
        // as the request.
        string coordinates = "GETIPID:" + DeviceInfo.currentDevice.uniqueDeviceId;
        if (callback != null)
        {
            callback(coordinates);
        }
        yield return null;
    }
}
