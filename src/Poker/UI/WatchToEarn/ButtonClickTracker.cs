using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.WatchToEarn
{
    /// <summary>
    /// Reports a click on this button; the popup sets the phylum, class and value to what the
    /// button means at that moment (watch a first video, watch again, close).
    /// </summary>
    public class ButtonClickTracker : Behavior
    {
        public string counter = "flow";
        public string kingdom = "popup_dialog";
        public string phylum;
        public string classValue;
        public string family;
        public string genus = "click";
        public string value;

        public void OnPress(bool isDown)
        {
            if (!this.PressInsideSelf(isDown))
            {
                return;
            }

            if (string.IsNullOrEmpty(phylum))
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(counter, value, kingdom, phylum, classValue, family, genus);
                return;
            }

            new ZTrackReport()
                .Counter(counter)
                .Kingdom(kingdom)
                .Phylum(phylum)
                .Class(classValue)
                .Family(family)
                .Genus(genus)
                .Value(value)
                .Report();
        }
    }
}
