/*
 * Operation contract that pairs Do with an Undo meant to reverse it.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Commands
{
	public interface ReversibleOperation
	{
		void Do();
		void Undo();
	}
}
