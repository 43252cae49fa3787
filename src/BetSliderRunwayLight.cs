/*
 * Wraps one runway light's sprite, depth and object; BetSlider positions each light once and,
 * every frame, sets its alpha from a sine wave and calls UpdateDepth.
 */
using UnityEngine;

public class BetSliderRunwayLight {
    private UISprite MySprite;
    private int MyDepth;
    private GameObject MyGameObject;
    
    // Light
    public int MyIndex;
    
    private float myAlpha;
    private Vector3 myPosition;
    
    public BetSliderRunwayLight(int index, int depth, GameObject gameobject, UISprite sprite) {
        MyIndex = index;
        MyDepth = depth;
        MyGameObject = gameobject;
        MySprite =  sprite;	
    }
    
    public float MyAlpha {
        get {
            return myAlpha;        
        }
        
        set {
            // Alpha is clamped to 0.125..0.35, so a sine of -1 gives 0.125 and the light never
            // goes fully dark.
            if (value > 0.35f) {
                myAlpha = 0.35f;                
            } else if (value < 0.125f) {
                myAlpha = 0.125f;                
            } else {
                myAlpha = value;
            }
            if (MySprite != null) {
                MySprite.alpha = myAlpha;
            }            
        }
    }
    
    public Vector3 MyPosition 
    {
        get {
            return this.myPosition;
        }
        set {
            // Setting the position also moves the object when one is attached.
            this.myPosition = value;
            if (MyGameObject != null) {
                this.MyGameObject.transform.localPosition = this.myPosition;
            }
        }
    }

    /// <summary>
    /// Updates the depth position of this sprite.
    /// </summary>
    public void UpdateDepth() {
	    // Restores the stored depth if something changed it.
	    if (this.MySprite.depth != this.MyDepth) {
		    this.MySprite.depth = this.MyDepth;
	    }
    }
}
