using DarkTonic.MasterAudio;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Avatar
{
    /// <summary>
    /// Plays mouseDownSound when the button is pressed down.
    /// </summary>
    public class ButtonClicker : Behavior
    {
        public string mouseDownSound;

        public void OnPress(bool isDown)
        {
            if (isDown && !string.IsNullOrEmpty(mouseDownSound))
            {
                MasterAudio.PlaySoundAndForget(mouseDownSound);
            }
        }
    }
}
