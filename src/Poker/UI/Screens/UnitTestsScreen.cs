/*
 * Declares an empty screen registered as "UnitTestsScreen".
 */
using UnityEngine;

using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
[Wellezo.Casino.Unity.UI.ScreenName("UnitTestsScreen")]
public class UnitTestsScreen : Wellezo.Casino.Unity.UI.CasinoScreen
{
}

}
