// Stands in for NGUI's UIButton: a clickable widget container. When it receives OnClick (see
// UICamera.Click) while enabled, it runs its onClick list. isEnabled follows the collider (or the
// component when there is none): a disabled button takes no clicks.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>The colour shown while disabled.</summary>
    public Color disabledColor = Color.grey;

    public bool isEnabled
    {
        get
        {
            if (!enabled)
            {
                return false;
            }
            Collider collider = GetComponent<Collider>();
            return collider == null || collider.enabled;
        }
        set
        {
            Collider collider = GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = value;
            }
            else
            {
                enabled = value;
            }
        }
    }

    protected virtual void OnClick()
    {
        if (isEnabled)
        {
            EventDelegate.Execute(onClick);
        }
    }
}
