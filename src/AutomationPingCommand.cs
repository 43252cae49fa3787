/*
 * Answers PING by sending the bare word "PING" back through the callback, taking no arguments and
 * touching no state, so the reply shows that requests are being read and run.
 */
using System.Collections;
using UnityEngine;

public class AutomationPingCommand : IAutomationServerResponse
{
    public new const string Name = "PING";
    public AutomationPingCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){}

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationPingCommand(calculator, callback, message);
    }


    public override IEnumerator Execute()
    {
        if (callback != null)
        {
            // The reply has no colon and no payload.
            callback(Name);
        }
        yield return null;
    }
}
