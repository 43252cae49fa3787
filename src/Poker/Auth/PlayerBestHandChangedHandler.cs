/*
 * Callback type that receives a user's data together with the old and new best-hand card lists.
 */
using System.Collections.Generic;

using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform;

namespace Wellezo.Poker.Auth
{
	public delegate void PlayerBestHandChangedHandler(UserData userData, List<SmartfoxCard> oldValue, List<SmartfoxCard> newValue);
}
