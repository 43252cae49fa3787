/*
 * Passes the serialized smart lobby anchor object to the fill controller as its lobbyCardAnchor
 * when this component wakes.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.SmartLobby.UI;

public class SmartLobbyAnchor : Behavior
{
    [SerializeField]
    [RequireField]
    private FillSmartLobbyScript fillController = null;

    [RequireField]
    [SerializeField]
    private GameObject smartLobbyAnchor = null;

    private void Awake()
    {
        this.fillController.lobbyCardAnchor = this.smartLobbyAnchor;
    }

}
