/*
 * Handler type that takes a command string and untyped data and returns a bool.
 */
namespace Wellezo.Poker.Slots.Common.UI.States
{
	public delegate bool SlotsUIStateResponseHandler(string command, object data);
}
