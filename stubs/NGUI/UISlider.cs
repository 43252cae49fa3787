// Stands in for NGUI's UISlider: a progress bar the user drags (see UIProgressBar).
public class UISlider : UIProgressBar
{
}
