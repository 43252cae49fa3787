/*
 * Fetches one slot machine's info from the server and hands its "machine" dictionary to a caller's
 * handler. GetMachineInfo stores the handler and sends the request with a validator, a success
 * handler and a failure handler. The success path calls the handler once and then reports the
 * feature as initialized. The failure path logs, reports a failed initialization and drops the
 * handler without calling it.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.MachineInfoFeature
{
    [CasinoFeature("SlotsMachineInfo")]
    public class SlotsMachineInfoFeature : InstantFeature
    {
        public const string Name = "SlotsMachineInfo";

        public delegate void SlotsMachineInfoReceivedHandler(JSONDictionary machineData);

        private SlotsMachineInfoReceivedHandler callback;

        public void GetMachineInfo(string machineName, SlotsMachineInfoReceivedHandler handler)
        {
            // Only one handler is held at a time, so a second call made before the first reply
            // arrives replaces the first handler.
            callback = handler;
            SlotsGetMachineInfoRequest request = new SlotsGetMachineInfoRequest(machineName);

            request.Send(ValidateSlotsGetMachineInfoResponse, HandleSuccessfulSlotsGetMachineInfoResponse, HandleFailedSlotsGetMachineInfoResponse);
        }

        private bool ValidateSlotsGetMachineInfoResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            JSONDictionary machine = response.responseData.GetDictionaryCheckable<JSONDictionary>("machine");

            // A response passes only if it succeeded, carries data, and that data holds a
            // "machine" dictionary with at least one entry.
            if (machine == null || 0 >= machine.Count)
            {
                return false;
            }

            return true;
        }

        private void HandleFailedSlotsGetMachineInfoResponse(AjaxResponse response)
        {
            Log.instance.Error("Could not retrieve slots machine info, request failed");

            FinishInitialization(false);

            // The stored handler is cleared without being called, so a caller learns of the
            // failure only through the feature's initialization result.
            if (null != callback)
            {
                callback = null;
            }
        }

        private void HandleSuccessfulSlotsGetMachineInfoResponse(AjaxResponse response)
        {
            JSONDictionary machine = response.responseData.GetDictionaryCheckable<JSONDictionary>("machine");

            // The handler is cleared right after it is called, so it fires once per request.
            if (null != callback)
            {
                callback(machine);
                callback = null;
            }

            FinishInitialization(true);
        }
    }
}
