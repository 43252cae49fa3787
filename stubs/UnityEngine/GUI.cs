// Stands in for the Unity engine's immediate-mode GUI, the clipboard and the on-screen keyboard.
// Nothing is shown: a button is pressed only by its text, as a host says (EngineHost.PressGuiButton); the keyboard opens and holds the text, done and
// canceled flags that a host or test sets.
namespace UnityEngine
{
    public class GUIStyle
    {
    }

    public class GUI
    {
        /// <summary>The text of the button a host pressed (EngineHost.PressGuiButton), until drawn.</summary>
        internal static string pressed;

        /// <summary>Nothing is drawn: a button answers true once, when drawn with the text a host pressed.</summary>
        public static bool Button(Rect position, string text)
        {
            if (pressed == null || pressed != text)
                return false;
            pressed = null;
            return true;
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
