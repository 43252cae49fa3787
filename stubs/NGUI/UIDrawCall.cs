// Stands in for NGUI's UIDrawCall: the batch of widgets a panel draws with one material. The
// stand-in draws nothing, so a panel's list of draw calls stays empty.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public int renderQueue;
}
