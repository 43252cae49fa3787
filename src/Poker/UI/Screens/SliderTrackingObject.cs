using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// This class tracks the position where the thumb of the slider is. Track only happens along
    /// the Y or X axis in order to reduce computations.  Assumes the slider will be moving on one
    /// axis depending on visual orientation
    /// </summary>
    public class SliderTrackingObject : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// This is the current slider we're tracking off of
        /// </summary>
        public UISlider slider;
        
        /// <summary>
        /// Place the object on the same position as where the tracking thumb currently is
        /// </summary>
        public void OnSliderChanged()
        {
            //get if the slider moves vertically
            bool verticalSlider = slider.fillDirection == UIProgressBar.FillDirection.BottomToTop 
                || slider.fillDirection == UIProgressBar.FillDirection.TopToBottom;
            
            //two dimension slider is the original placement of the bet slider on the table.
            Vector3 twoDimensionSliderTracker = gameObject.transform.position;
            
            //three dimension slider is the thumb we're currently tracking
            Vector3 threeDimensionSliderTracker = slider.thumb.position;
            
            // Follows the thumb along one axis only. On a vertical slider it copies the thumb's
            // world y, on a horizontal one its x, and it keeps its own other axis and z. Example:
            // an object at (5, 2, 0) with the thumb at (7, 3, 1) on a horizontal slider moves to
            // (7, 2, 0).
            gameObject.transform.position = new Vector3(verticalSlider ? twoDimensionSliderTracker.x : threeDimensionSliderTracker.x,
                                                  verticalSlider ? threeDimensionSliderTracker.y : twoDimensionSliderTracker.y,
                                                  twoDimensionSliderTracker.z);
        }
    }
}
