/*
 * Builds a server request named Zade_ZadeAdManager that carries the device model and the system
 * memory size, logging the memory figure before adding it.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;
using UnityEngine;

namespace Wellezo.Poker.Features.Zade
{
    public class ZadeAdManagerRequest : AjaxRequest
    {
        private const string DeviceModel = "deviceModel";
        private const string DeviceMemory = "deviceMemory";

        public ZadeAdManagerRequest() : base("Zade_ZadeAdManager")
        {
            int deviceMemorySize = SystemInfo.systemMemorySize;
            Log.instance.Channel("ZadeAdManagerChannel","Device memory is={0}", deviceMemorySize);
            // Commas are removed from the model string before it is sent, so a model reading
            // "Phone10,3" goes out as "Phone103".
            AddParameter (DeviceModel, DeviceInfo.currentDevice.deviceModel.Replace (",", string.Empty));
            AddParameter (DeviceMemory, deviceMemorySize);
        }
    }
}
