/*
 * Carries the result of a dismissal: the clicked button's index and object, plus any entered text
 * and its input field.
 */
using System;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
  public class PopupDismissedEventArgs : EventArgs
  {
    public static PopupDismissedEventArgs EmptyInstance = new PopupDismissedEventArgs();

    public int buttonClicked
    {
      get;
      private set;
    }

    public GameObject button
    {
      get;
      private set;
    }

    public string text
    {
      get;
      private set;
    }

    public UIInput textInput
    {
      get;
      private set;
    }

    /// <summary>
    /// The parameterless form reports Popup.CancelButtonClicked (-1) with no button, empty text and
    /// no input, and EmptyInstance is built this way.
    /// </summary>
    public PopupDismissedEventArgs() : this(Popup.CancelButtonClicked, null)
    {
    }

    public PopupDismissedEventArgs(int buttonClicked, GameObject button = null) : this(buttonClicked, button, string.Empty, null)
    {
    }

    public PopupDismissedEventArgs(int buttonClicked, GameObject button, string text, UIInput textInput)
    {
      this.buttonClicked = buttonClicked;
      this.button = button;
      this.text = text;
      this.textInput = textInput;
    }
  }
}
