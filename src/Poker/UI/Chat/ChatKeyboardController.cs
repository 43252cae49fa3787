/*
 * Manages the touch-screen keyboard used to type chat messages. Finished text is sent through the
 * chat window and the chat popup is closed. Unsent text is kept in the static keyboardCache, so it
 * outlasts this instance. Pausing the app, dismissing the popup or destroying the object closes
 * the keyboard and saves its text. A later instance that finds text in the cache reopens the
 * keyboard on its first Update and restores it. Update polls the keyboard each frame for cancel,
 * done or changed text.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.UI.Chat {
  public class ChatKeyboardController : Behavior {

    /// <summary>
    /// Shared by every instance; an empty string means there is no unsent text.
    /// </summary>
    public static string keyboardCache = string.Empty;

    public GameObject keyboardButton;
    public PlayerChatWindow chatWindow;
    public ChatWindowPopup chatPopup;

    private bool shouldOpenKeyboardImmediately;
    /// <summary>
    /// Set when DisableKeyboard saves non-empty text, and cleared by EnableKeyboard.
    /// </summary>
    private bool wasAutoClosed;


    public delegate void KeyboardShownHandler();
    public event KeyboardShownHandler keyboardShown;


    public TouchScreenKeyboard activeKeyboard { get; protected set; }


    private void Awake() {
      Behavior.AssertTrue(this.keyboardButton != null, "this.keyboardButton was null", "chat", "table");
      Behavior.AssertTrue(this.chatWindow != null, "this.chatWindow was null", "chat", "table");
      Behavior.AssertTrue(this.chatPopup != null, "this.chatPopup was null", "chat", "table", "popup");
      if (string.IsNullOrEmpty(ChatKeyboardController.keyboardCache))
        return;
      this.shouldOpenKeyboardImmediately = true;
    }

    public void Start() {
      UIEventListener.Get(this.keyboardButton).onClick += new UIEventListener.VoidDelegate((GameObject GameObject) => {
        this.EnableKeyboard();
      });
      Bootstrap.instance.AppPaused += new Bootstrap.AppPauseResumeHandler(this.AppPausedHandler);
      if (!(this.chatPopup != null))
        return;
      this.chatPopup.dismissed += new Popup.DismissedEventHandler(this.PopupDismissed);
    }

    public void EnableKeyboard() {
      if (!(this.chatWindow != null))
        return;
      // Opens empty and is then filled from the cache, which is cleared so the text is not
      // restored twice.
      this.activeKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, true, false, false, false, "chatwindow.textentry".ZLocalize());
      this.wasAutoClosed = false;
      if (!string.IsNullOrEmpty(ChatKeyboardController.keyboardCache)) {
        this.activeKeyboard.text = ChatKeyboardController.keyboardCache;
        ChatKeyboardController.keyboardCache = string.Empty;
      }
      if (this.keyboardShown == null)
        return;
      this.keyboardShown();
    }

    private void DisableKeyboard() {
      if (this.activeKeyboard == null)
        return;
      // Saves the current text before closing the keyboard, so a pause or dismiss keeps the draft.
      ChatKeyboardController.keyboardCache = this.activeKeyboard.text;
      if (!string.IsNullOrEmpty(ChatKeyboardController.keyboardCache))
        this.wasAutoClosed = true;
      this.activeKeyboard.active = false;
      this.activeKeyboard = null;
    }

    private void PopupDismissed(Popup popup, PopupDismissedEventArgs eventArgs) {
      this.DisableKeyboard();
    }

    public void Update() {
      if (this.activeKeyboard != null) {
        // Cancelling drops the draft, not just the keyboard.
        if (this.activeKeyboard.wasCanceled) {
          ChatKeyboardController.keyboardCache = string.Empty;
          this.activeKeyboard = null;
        } else {
          // A finished keyboard is sent only if this instance has not auto-closed one with text
          // since the keyboard was last opened.
          if (this.activeKeyboard.done && !this.wasAutoClosed) {
            if (this.chatWindow != null)
              this.chatWindow.SendChatMessage(this.activeKeyboard.text, PlayerChatWindow.ChatMessageType.CustomMessage);
            ChatKeyboardController.keyboardCache = string.Empty;
            this.activeKeyboard = null;
            if (!(this.chatPopup != null))
              return;
            this.chatPopup.Dismiss();
            return;
          }
          // Mirrors the typed text into the cache only when it has changed.
          if (ChatKeyboardController.keyboardCache.Equals(this.activeKeyboard.text))
            return;
          ChatKeyboardController.keyboardCache = this.activeKeyboard.text;
        }
      } else {
        // Deferred from Awake, so a saved draft reopens the keyboard once, on the first Update.
        if (!this.shouldOpenKeyboardImmediately)
          return;
        this.shouldOpenKeyboardImmediately = false;
        this.EnableKeyboard();
      }
    }

    public void AppPausedHandler() {
      this.DisableKeyboard();
    }

    public void OnDestroy() {
      this.DisableKeyboard();
      // Detaches only if the bootstrap instance still exists.
      if (Bootstrap.doesInstanceExist)
        Bootstrap.instance.AppPaused -= new Bootstrap.AppPauseResumeHandler(this.AppPausedHandler);
      if (!(this.chatPopup != null))
        return;
      this.chatPopup.dismissed -= new Popup.DismissedEventHandler(this.PopupDismissed);
    }
  }
}
