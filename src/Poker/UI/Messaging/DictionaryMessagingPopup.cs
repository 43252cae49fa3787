/*
 * After base initialization, takes the "payload" sub-dictionary and delivers it as
 * UpdateFromDictionary through Unity's SendMessage and BroadcastMessage to this object and its
 * children.
 */
namespace Wellezo.Poker.UI.Messaging
{
using Wellezo.Casino.Utility;

public class DictionaryMessagingPopup : ZTrackMessagingPopup
{
    protected override void OnInitializeFinished(CheckableDictionary dictionary)
    {
        base.OnInitializeFinished(dictionary);

        CheckableDictionary payload = dictionary.GetDictionaryCheckable<CheckableDictionary>("payload");
        SendMessage("UpdateFromDictionary", payload, UnityEngine.SendMessageOptions.DontRequireReceiver);
        BroadcastMessage("UpdateFromDictionary", payload);
    }
}
}
