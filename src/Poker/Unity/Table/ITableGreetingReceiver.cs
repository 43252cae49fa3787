/*
 * Contract for showing or hiding the table greeting text and for setting what it says.
 */
using Wellezo.Core.Util;

namespace Wellezo.Poker.Unity.Table
{
    public interface ITableGreetingReceiver
    {
        void DisplayTableGreetingText(bool displayed);

        void SetTableGreetingText(string text);
    }
}
