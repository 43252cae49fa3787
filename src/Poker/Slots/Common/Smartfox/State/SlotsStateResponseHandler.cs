/*
 * Handler type that takes a command string and an ISmartFoxPacket and returns a bool.
 */
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Poker.Slots.Common.Smartfox.State
{
	public delegate bool SlotsStateResponseHandler(string command, ISmartFoxPacket packet);
}
