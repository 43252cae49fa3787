/*
 * Answers GETFILTERS with one line that lists each calculator in the chain by name and filter
 * value, then the ALL entry paired with the calculator's SHOW_ALL value.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class AutomationGetFiltersCommand : IAutomationServerResponse
{
    public new const string Name = "GETFILTERS";

    public AutomationGetFiltersCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){}

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationGetFiltersCommand(calculator, callback, message);
    }

    string GetListOfFilters()
    {
        StringBuilder coordinates = new StringBuilder();
        coordinates.Append(Name).Append(":");
        foreach(ICoordenateCalculatorCommand c in calculator.chain.chain)
        {
            // Null entries and calculators without a name are skipped, so they never appear in the
            // reply.
            if(c == null || c.GetCalculatorName() == null)
                continue;
            coordinates.Append(c.GetCalculatorName());
            // Each entry adds "name,value,", so two filters A=1 and B=2 give "GETFILTERS:A,1,B,2,"
            // before the closing ALL pair.
            coordinates.Append("," + c.GetFilterValue() + ",");
        }
        coordinates.Append(string.Format("{0},{1}", HierarchyManager.All, CoordinatesCalculator.SHOW_ALL));
        return coordinates.ToString();
    }

    public override IEnumerator Execute()
    {
        if (callback != null)
        {
            callback(GetListOfFilters());
        }
        yield return null;
    }
}
