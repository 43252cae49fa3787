using UnityEngine;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// UnityExtensionMethods' NGUI label helpers, apart so the rest doesn't wait on the label's
    /// font members.
    /// </summary>
    public static partial class UnityExtensionMethods
    {
        /// <summary>
        /// Gives the label a dynamic font and its size in one step, as a banner switching between
        /// its action and win styles does.
        /// </summary>
        public static void SetFontAndSize(this UILabel label, Font font, int size)
        {
            label.trueTypeFont = font;
            label.fontSize = size;
        }
    }
}
