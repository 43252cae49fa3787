// Stands in for NGUI's UIRoot: the top of a UI hierarchy, with the height in virtual pixels the
// UI is laid out for. Every enabled root is in list.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}
