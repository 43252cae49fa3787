// Stands in for NGUI's UIButtonMessage: on the chosen touch event it sends the named message to
// the target object (its own object when no target is set).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger
    {
        OnClick
    }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;

    private void OnClick()
    {
        if (trigger == Trigger.OnClick)
        {
            Send();
        }
    }

    private void Send()
    {
        if (string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
