// Stands in for the Unity engine's immediate-mode GUI, the clipboard and the on-screen keyboard.
// Nothing is shown: buttons are never pressed; the keyboard opens and holds the text, done and
// canceled flags that a host or test sets.
namespace UnityEngine
{
    public class GUIStyle
    {
    }

    public class GUI
    {
        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }

    public class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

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

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            EngineHost.Keyboard = new TouchScreenKeyboard(text);
            return EngineHost.Keyboard;
        }
    }
}
