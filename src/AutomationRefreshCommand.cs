/*
 * Answers REFRESH with the scene's object tree as JSON, built in one frame before the coroutine's
 * first yield. Each parentless object starts a walk down its transforms. Objects that the shared
 * calculator accepts become nodes with a numbered name, a centre, a size and a children list.
 * Rejected objects are passed over, so their children join the nearest accepted ancestor.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.JSON;

public class AutomationRefreshCommand : IAutomationServerResponse
{
    public new const string Name = "REFRESH";

    protected GameObject[] allSceneObjects;
    protected List<Dictionary<string,object>> roots = new List<Dictionary<string,object>>();
    protected string globeString = string.Empty;
    /// <summary>
    /// Counts how often each object name has been seen during one walk; the count becomes the
    /// suffix that GetName adds.
    /// </summary>
    protected Dictionary<string ,int> uniqueNames = new Dictionary<string ,int>();

    public AutomationRefreshCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message)
    {
        char[] splitter = {':'};

        string[] tmp = message.Split(splitter);
        if(tmp.Length > 1)
        {
            // A request such as "REFRESH:3" sets the shared calculator's filter to 3, and it stays
            // set for later commands; a bare "REFRESH" leaves the filter as it was, and a
            // non-numeric argument makes int.Parse throw here.
            this.calculator.filter = int.Parse(tmp[1]);
        }
    }

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationRefreshCommand(calculator, callback, message);
    }

    protected string GetName(GameObject go)
    {
        string currentName = go.name;
        if(uniqueNames.ContainsKey(currentName))
        {
            // The counter rises for every visited object, accepted or not, so two objects named
            // "Button" become "Button_0" and "Button_1" even if only the second is sent.
            uniqueNames[currentName]++;
        }
        else
        {
            uniqueNames.Add(currentName, 0);
        }

        string finalName = string.Format("{0}_{1}", currentName, uniqueNames[currentName]);
        return finalName;
    }

    protected void ProcessNode(GameObject go, List<Dictionary<string,object>> root)
    {
        string finalName = GetName(go);
        bool eval = calculator.IsValidObject(go);
        // Starts as the parent's list: with valid A, rejected B below it and valid C below B, C
        // lands in A's children.
        List<Dictionary<string,object>> currentRoot = root;
        if(eval)
        {
            Vector3 center, dimensions;
            calculator.GetCenterAndDimensions(go, out center, out dimensions);

            Dictionary<string, object> innerDictionary = new Dictionary<string, object>();
            innerDictionary.Add("inDriverName", finalName);
            innerDictionary.Add("x", center.x.ToString());
            innerDictionary.Add("y", center.y.ToString());
            innerDictionary.Add("w", dimensions.x.ToString());
            innerDictionary.Add("h", dimensions.y.ToString());
            calculator.GenerateObjectMetadata(go, innerDictionary);

            currentRoot = new List<Dictionary<string, object>>();

            innerDictionary.Add("children", currentRoot);
            root.Add(innerDictionary);
        }

        if (go.transform.childCount > 0)
        {
            RecurseChildren(currentRoot, go.transform);
        }
    }

    protected virtual bool EvaluateRootObject(GameObject go)
    {
        // Only parentless objects start a walk; every other object is reached through its parent,
        // so no object is listed twice.
        return go.transform.parent == null;
    }

    protected string GetHierarchy()
    {
        allSceneObjects = GameObject.FindObjectsOfType<GameObject>();
        foreach (GameObject go in allSceneObjects)
        {
            if(EvaluateRootObject(go))
            {
                ProcessNode(go, roots);
            }
        }

        globeString = Json.Serialize(roots);
        return "REFRESH:" + globeString;
    }

    protected void RecurseChildren(List<Dictionary<string,object>> root, Transform transform)
    {
        foreach (Transform childTransform in transform)
        {
            ProcessNode(childTransform.gameObject, root);
        }
    }

    public override IEnumerator Execute()
    {
        string completedRefresh = GetHierarchy();
        if (callback != null)
        {
            callback(completedRefresh);
        }
        yield return null;
    }
}
