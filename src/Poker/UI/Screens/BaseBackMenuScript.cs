using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Base of the entries of the table's back menu (return to lobby, stand up, new table...).
    /// The menu shows an entry only while isValid, and closes when an entry is released.
    /// </summary>
    public class BaseBackMenuScript : Behavior
    {
        public delegate void ReleaseInsideHandler();

        /// <summary>
        /// The entry was pressed and released over itself.
        /// </summary>
        public event ReleaseInsideHandler onReleaseInside;

        /// <summary>
        /// Whether the entry applies to the current table; entries that always apply keep this.
        /// </summary>
        public virtual bool isValid()
        {
            return true;
        }

        /// <summary>
        /// Entries do their own work first and then call this, which tells the menu.
        /// </summary>
        public virtual void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown) && onReleaseInside != null)
            {
                onReleaseInside();
            }
        }
    }
}
