/*
 * Narrows the REFRESH walk: only parentless objects that are active in the hierarchy and have at
 * least one child start a tree, so an inactive or childless root and everything below it stay out
 * of the reply.
 */
using UnityEngine;

public class AutomationPokerRefreshCommand : AutomationRefreshCommand
{
    public new const string Name = "REFRESH";
    public AutomationPokerRefreshCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){}

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationPokerRefreshCommand(calculator, callback, message);
    }

    protected override bool EvaluateRootObject(GameObject go)
    {
        return go.transform.parent == null && go.activeInHierarchy && go.transform.childCount > 0;
    }
}
