/*
 * Contract that accepts a popup id and a trigger id as integers.
 */
namespace Wellezo.Poker.Message
{
	public interface IDelayDisplayRegistration
	{
		void SetPopupId (int popupId);
		 
		void SetTriggerId (int triggerId);
	}
}
