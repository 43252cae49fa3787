using UnityEngine;
using System.Collections;

/// <summary>
/// Start reads the BoxCollider size, so this GameObject needs a BoxCollider or Start throws.
/// </summary>
public class CustomSlider : MonoBehaviour
{

    public BetSlider sliderController;	// Drag the controller GameObject here
    public UILabel ChipsLabel;			// Your UILabel that displays the value
    public UILabel BetLabel;			// Your UILabel that displays the value

    /// <summary>
    /// Collider height in local units, overwritten in Start, so an Inspector value never survives.
    /// </summary>
    public float MyHeight = 0f; 		// We use this value to calculate the size of the Stack

    // Use this for initialization
    private void Start()
    {
        // Getting the height of the Stack
        MyHeight = this.gameObject.GetComponent<BoxCollider>().size.y;

        // Calculating the UIRoot scale
        float UIRootScaleFactor = GameObject.Find("UI Root (2D)").transform.localScale.x;

        // This function builds the stack of pieces
        sliderController.InitializeStack(20000, UIRootScaleFactor, 60, MyHeight, 20, 200f);
    }
}
