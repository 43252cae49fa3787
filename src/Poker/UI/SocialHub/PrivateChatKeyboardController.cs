/*
 * Collects a private chat message from the device's on-screen keyboard and raises MessageEntered
 * with the trimmed text. A tap opens at most one keyboard. Update then polls it each frame until
 * it is cancelled or done, and disabling or destroying the object closes it.
 */
namespace Wellezo.Poker.UI.SocialHub
{
    using UnityEngine;
    using Wellezo.Casino;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Utility;

    /// <summary>
    /// The text entry of a private chat window: a tap on keyboardButton opens the device keyboard,
    /// and the text typed is handed to MessageEntered when the player confirms it. Blank text and a
    /// cancelled keyboard send nothing.
    /// </summary>
    public class PrivateChatKeyboardController : Behavior
    {
        public const string PlaceholderLocKey = "privateChat.textentry";

        public delegate void MessageEnteredHandler(string message);

        public event MessageEnteredHandler MessageEntered;

        [SerializeField, RequireField]
        private GameObject keyboardButton;

        /// <summary>
        /// Non-null only while a keyboard opened here is showing. It is the single flag for "one at
        /// a time".
        /// </summary>
        private TouchScreenKeyboard activeKeyboard;

        private void Start()
        {
            UIEventListener.Get(keyboardButton).onClick += OnKeyboardButtonClicked;
        }

        private void OnDestroy()
        {
            // Checked because the button object can already be gone when this component is
            // destroyed.
            if (keyboardButton != null)
            {
                UIEventListener.Get(keyboardButton).onClick -= OnKeyboardButtonClicked;
            }
            CloseKeyboard();
        }

        private void OnDisable()
        {
            // Closing on disable means a hidden chat window can't leave the keyboard up or later
            // deliver text.
            CloseKeyboard();
        }

        private void OnKeyboardButtonClicked(GameObject button)
        {
            if (activeKeyboard == null)
            {
                // The keyboard opens empty and single-line, with autocorrection on, not secure,
                // and the localized placeholder.
                activeKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, true, false, false, false, PlaceholderLocKey.ZLocalize());
            }
        }

        private void Update()
        {
            if (activeKeyboard == null)
            {
                return;
            }

            // A cancel drops the keyboard without sending, even if text was typed.
            if (activeKeyboard.wasCanceled)
            {
                activeKeyboard = null;
                return;
            }

            if (!activeKeyboard.done)
            {
                return;
            }

            // Trimmed so whitespace-only input counts as empty and sends nothing. For example, "
            // hi " is sent as "hi".
            string message = activeKeyboard.text == null ? string.Empty : activeKeyboard.text.Trim();
            activeKeyboard = null;
            if (message.Length > 0 && MessageEntered != null)
            {
                MessageEntered(message);
            }
        }

        private void CloseKeyboard()
        {
            if (activeKeyboard != null)
            {
                // Hides the keyboard before dropping the reference, so Update no longer polls it.
                activeKeyboard.active = false;
                activeKeyboard = null;
            }
        }
    }
}
