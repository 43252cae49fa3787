/*
 * Builds the Casino_Slots_GetMachineInfo request, which carries the requested machine's name as
 * its machineName parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Slots.Common.MachineInfoFeature
{
    public class SlotsGetMachineInfoRequest : AjaxRequest
    {
        public SlotsGetMachineInfoRequest(string machineName)
            : base("Casino_Slots_GetMachineInfo")
        {
            AddParameter("machineName", machineName);
        }
    }
}
