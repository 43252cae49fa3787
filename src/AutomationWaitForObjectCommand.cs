/*
 * Waits for the object named in "WAITFOROBJECT:name" to exist and pass the calculator's check. It
 * polls once a second, up to timeout times, and replies "WAITFOROBJECT:name" at the end of the
 * frame in which the object is found; if the object is never found, no reply is sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutomationWaitForObjectCommand : IAutomationServerResponse
{
    public new const string Name = "WAITFOROBJECT";

    private string objectToFind;
	/// <summary>
	/// Counts polls, not seconds; with one-second waits, 30 gives about half a minute.
	/// </summary>
	private int timeout = 30;

	public AutomationWaitForObjectCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){
        char[] splitter = {':'};
        string[] tmp = message.Split(splitter);
        if(tmp.Length > 1)
        {
            objectToFind = tmp[1];
        }
    }

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationWaitForObjectCommand(calculator, callback, message);
    }

    public override IEnumerator Execute()
    {
        int calculatorDefaultFilter = calculator.filter;
        for(int i = 0; i < timeout; i++)
        {
            GameObject go = GameObject.Find(objectToFind);
            if(go != null)
            {
				// The check runs with every filter shown, and the old filter is restored before
				// any yield, so other commands never see SHOW_ALL.
				calculator.filter = CoordinatesCalculator.SHOW_ALL;
				bool isObjectValid = calculator.IsValidObject(go);
				calculator.filter = calculatorDefaultFilter;

                if (isObjectValid)
                {
                    yield return new WaitForEndOfFrame();
                    if(callback != null){
                        callback(Name + ":" + objectToFind);
                    }
                    yield break;
                }
            }
            yield return new WaitForSeconds(1);
        }
    }
}
