// Stands in for the Unity engine's immediate-mode GUI, the clipboard and the on-screen keyboard.
// Nothing is shown: buttons are never pressed; the keyboard opens and waits for text the host sets.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
        }

        public int fontSize;
        public bool wordWrap;
        public TextAnchor alignment;
    }

    public class GUI
    {
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    /// <summary>The on-screen keyboard: Open returns one that stays active until done or canceled.</summary>
    public class TouchScreenKeyboard
    {
        public string text;
        public bool active;
        public bool done;
        public bool wasCanceled;

        TouchScreenKeyboard(string text)
        {
            this.text = text;
            active = true;
        }

        public static bool isSupported
        {
            get { return true; }
        }

        public static TouchScreenKeyboard Open(string text)
        {
            return new TouchScreenKeyboard(text);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return new TouchScreenKeyboard(text);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            return new TouchScreenKeyboard(text);
        }
    }
}
