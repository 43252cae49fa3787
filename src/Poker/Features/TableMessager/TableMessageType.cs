/*
 * Table message kinds: None is 0 and JoiningNewTable is 1.
 */
namespace Wellezo.Poker.Features.TableMessager
{
	public enum TableMessageType
	{
		None,
		JoiningNewTable
	}
}
