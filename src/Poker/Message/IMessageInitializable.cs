/*
 * Contract to initialize an object from a CheckableDictionary, returning a bool result.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Message
{
    public interface IMessageInitializable
	{
		bool InitializeFromData (CheckableDictionary data);
	}
}
