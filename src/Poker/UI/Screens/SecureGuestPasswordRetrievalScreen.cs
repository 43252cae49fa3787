/*
 * Declares the secure guest password retrieval screen, registered under its name, with no behavior
 * of its own.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
[Wellezo.Casino.Unity.UI.ScreenName(Name)]
public class SecureGuestPasswordRetrievalScreen : Wellezo.Casino.Unity.UI.CasinoScreen
{
    public const string Name = "SecureGuestPasswordRetrievalScreen";
}

} //Wellezo.Poker.UI.Screens
