// Stands in for NGUI's UIDragScrollView: lets drags on its object move the scroll view above it.
// There are no drags without device input, so it only marks the object.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
}
