// Stands in for NGUI's UIEventTrigger: runs its onClick list when its object is clicked, and its
// onSelect or onDeselect list when its object is selected or loses the selection.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onSelect = new List<EventDelegate>();
    public List<EventDelegate> onDeselect = new List<EventDelegate>();

    private void OnClick()
    {
        EventDelegate.Execute(onClick);
    }

    private void OnSelect(bool selected)
    {
        EventDelegate.Execute(selected ? onSelect : onDeselect);
    }
}
