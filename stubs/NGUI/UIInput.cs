// Stands in for NGUI's UIInput: a text field. It holds its value and shows it on its label (or
// the default text while empty). Setting the value runs onChange; Submit runs onSubmit. Typing
// comes from the host or a test setting value; there is no keyboard.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType
    {
        Standard
    }

    public enum KeyboardType
    {
        Default,
        EmailAddress
    }

    public UILabel label;
    public InputType inputType = InputType.Standard;
    public KeyboardType keyboardType = KeyboardType.Default;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected string mValue = string.Empty;
    [SerializeField] protected string mDefaultText = string.Empty;

    public string value
    {
        get { return mValue; }
        set
        {
            string newValue = value ?? string.Empty;
            if (mValue == newValue)
            {
                return;
            }
            mValue = newValue;
            UpdateLabel();
            EventDelegate.Execute(onChange);
        }
    }

    public string defaultText
    {
        get { return mDefaultText; }
        set
        {
            mDefaultText = value ?? string.Empty;
            UpdateLabel();
        }
    }

    /// <summary>Whether the field has the keyboard focus (it is UICamera's selected object).</summary>
    public bool isSelected
    {
        get { return UICamera.selectedObject == gameObject; }
        set
        {
            if (value)
            {
                UICamera.selectedObject = gameObject;
            }
            else if (isSelected)
            {
                UICamera.selectedObject = null;
            }
        }
    }

    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
    }

    private void UpdateLabel()
    {
        if (label == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(mValue))
        {
            label.text = mDefaultText;
        }
        else
        {
            label.text = mValue;
        }
    }

    private void Start()
    {
        UpdateLabel();
    }
}
