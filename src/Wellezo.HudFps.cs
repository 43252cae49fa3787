using UnityEngine;

[AddComponentMenu("Utilities/HUDFPS")]
public class HudFps : MonoBehaviour 
{
	/// <summary>
	/// Unity Rect is x, y, width, height: the window starts 10 pixels from the left and top, 75
	/// wide and 50 high.
	/// </summary>
	public Rect startRect = new Rect(10, 10, 75, 50); // The rect the window is initially displayed at.
	public bool updateColor = true; // Do you want the color to change if the FPS gets low
	public bool allowDrag = true; // Do you want to allow the dragging of the FPS window
	public float frequency = 0.5F; // The update frequency of the fps
	public int nbDecimal = 1; // How many decimal do you want to display
}
