using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Shows the mean per-frame FPS over each updateInterval seconds.
	/// </summary>
	public class FPSCounter : Behavior
	{
	    public UILabel label;
	    public float updateInterval = 0.5f;
	
	    private float accumulatedFPS;
	    private int framesDrawn;
	    private float timeLeft;
	
	    // Use this for initialization
	    void Start()
	    {
	        AssertTrue(this.label != null, "this.label was null", "Slots");
	
	        this.accumulatedFPS = 0.0f;
	        this.framesDrawn = 0;
	        this.timeLeft = this.updateInterval;
	    }
	
	    // Update is called once per frame
	    void Update()
	    {
	        this.timeLeft -= Time.deltaTime; // Decrease the time left in this interval
	        // Scaling by timeScale makes the figure fall with slow motion and read 0 while paused.
	        this.accumulatedFPS += Time.timeScale / Time.deltaTime; // Accumulate the FPS
	        ++this.framesDrawn; // Increment the framesDrawn number
	
	        if (this.timeLeft <= 0.00000f) 
	        {
	            // Example: frames of 0.02 s and 0.04 s average (50 + 25) / 2 = 37.5, not 2 / 0.06
	            // = 33.3.
	            float slotMachineFPS = this.accumulatedFPS / this.framesDrawn; // Calculate the FPSj
	            this.label.text = string.Format("FPS: {0:F2}", slotMachineFPS);
	
	            this.timeLeft = this.updateInterval; // setup for the next interval
	            this.accumulatedFPS = 0.0f;
	            this.framesDrawn = 0;
	        }
	    }
	}
}
