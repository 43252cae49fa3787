// Stands in for NGUI's UIImageButton: a button that swaps its sprite by state. The stand-in draws
// nothing; touch messages reach the object's own scripts.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
}
