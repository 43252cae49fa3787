/*
 * Declares a handler type that receives a command, a variable name, an integer and data.
 */
using SimpleJSON;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.StateMachine
{
    public delegate void SelectIntEventHandler(string command, string variableName, int val, CheckableDictionary data);
}
