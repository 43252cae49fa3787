/*
 * Writes one chat line into an NGUI label, with the sender's name in a set color when a name is
 * given.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;


namespace Wellezo.Poker.UI.Chat {
  public class ChatGridItem : Behavior {

    [SerializeField]
    private UILabel messageLabel;
    [SerializeField]
    private Color userNameTextColor = new Color(1f, 0.451f, 0.235f, 1f);

    private void Awake() {
      Behavior.AssertTrue(this.messageLabel != null, "ChatGridItem: messageLabel is null. Was the prefab set up properly?");
    }

    /// <summary>
    /// With a name, NGUI markup is stripped from both strings so user text is shown as typed, and
    /// the label shows "[rrggbb]name[-]   message". Without a name, the message is shown unchanged
    /// and encoding is left as it was.
    /// </summary>
    public void Set(string nameText, string messageText) {
      if (string.IsNullOrEmpty(nameText))
      {
        this.messageLabel.text = messageText;
      }
      else
      {
        this.messageLabel.supportEncoding = true;
        string strippedName = NGUIText.StripSymbols(nameText);
        string strippedMessage = NGUIText.StripSymbols(messageText);
        string nameColor = NGUIText.EncodeColor(this.userNameTextColor);
        this.messageLabel.text = string.Format("[{0}]{1}[-]   {2}", nameColor, strippedName, strippedMessage);
      }
    }

    public void SetMessage(string messageText) {
      this.Set(null, messageText);
    }
  }
}
