/*
 * Answers the driver's GETDEVICEDIMENSIONS request: the calculator's screen dimensions go through
 * its correction table, and the x and y of the result are sent back through the callback as
 * "GETDEVICEDIMENSIONS:x,y".
 */
using System.Collections;
using UnityEngine;

public class AutomationGetDeviceDimensionsCommand : IAutomationServerResponse
{
    public new const string Name = "GETDEVICEDIMENSIONS";

    public AutomationGetDeviceDimensionsCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){}

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationGetDeviceDimensionsCommand(calculator, callback, message);
    }

    public override IEnumerator Execute()
    {
        Vector3 dimensions = calculator.RunCorrectionTable(calculator.GetScreenDimensions());
        // Only x and y go into the reply; the z component of the corrected vector is dropped.
        string coordinates = string.Format("{0}:{1},{2}", Name, dimensions.x, dimensions.y);

        if (callback != null)
        {
            callback(coordinates);
        }
        yield return null;
    }
}
