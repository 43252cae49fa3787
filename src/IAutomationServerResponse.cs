/*
 * Base of every driver command: it holds the shared calculator, the reply callback and the whole
 * request line for the Execute coroutine, which builds the reply and passes it to the callback.
 */
using System.Collections;
using UnityEngine;

public abstract class IAutomationServerResponse
{
    public delegate void ExecutionCallback(string message);

    protected CoordinatesCalculator calculator;
    protected ExecutionCallback callback;
    protected string message;

    public IAutomationServerResponse(CoordinatesCalculator calculator, ExecutionCallback callback, string message)
    {
        this.calculator = calculator;
        this.callback = callback;
        this.message = message;
    }

    public abstract IEnumerator Execute();
}
