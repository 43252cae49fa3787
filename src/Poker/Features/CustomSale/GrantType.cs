/*
 * Grant kinds with explicit codes 0 to 3, where Unknown is the default value 0.
 */
namespace Wellezo.Poker.Features.CustomSale
{
	public enum GrantType
	{
		Unknown = 0,
		Chips = 1,
		Gold = 2,
		Bundle = 3
	}
}
