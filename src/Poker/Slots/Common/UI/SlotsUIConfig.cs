/*
 * Scene component holding the machine config that SlotsUIStateMachine reads through its manager.
 */
namespace Wellezo.Poker.Slots.Common.UI
{
	public class SlotsUIConfig : SlotsBehavior
    {
		public SlotsMachineConfig machineConfig;
	}
}
