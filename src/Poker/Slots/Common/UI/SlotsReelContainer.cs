/*
 * Builds a row of reels at runtime and drives their spinning and stopping. SetMachineInfo stores
 * the machine info and requests the reel prefab by name. When the prefab arrives, setup is put off
 * by one frame. The prefab is then copied numReels times, and each copy is centred, depth-shifted
 * and configured before reelContainerLoaded fires. SpinMachine starts every spinner, and
 * StopMachineAtSymbols runs a coroutine that stops the reels left to right, one per reelDelay, at
 * target or random symbols. spinList and reelSymbolContainerList are index-aligned by reel number
 * and are recreated on each SetMachineInfo call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsReelContainer : SlotsBehavior
    {
        /// <summary>
        /// Added to the depth of every UIWidget in each reel copy during play. Every widget in a
        /// reel gets the same shift, so the widgets keep their order relative to each other.
        /// </summary>
        private int ReelSymbolContainerDepthOffset = -200;

        /// <summary>
        /// Copied into each reel's ReelSymbolContainer during setup, together with
        /// idealSymbolHeight.
        /// </summary>
        public int reelVisibleCells = 3;
        public float idealSymbolHeight = 210.0f;

        /// <summary>
        /// Copied into each reel's ReelSpinner during setup, together with reelBounceTime and
        /// reelSpeed.
        /// </summary>
        public float reelBounceAmount = 500.0f;
        public float reelBounceTime = 0.2f;
        public float reelSpeed = 1.0f;
        /// <summary>
        /// Must be non-empty, which Awake asserts. It is the AssetManager path loaded in
        /// SetMachineInfo.
        /// </summary>
        public string reelAssetPrefabName = null;
        /// <summary>
        /// Number of prefab copies built. StopMachineReels asserts that it equals the number of
        /// spinners.
        /// </summary>
        public int numReels = 0;
        /// <summary>
        /// Becomes each reel's reelCenterPosition. It does not shift the horizontal layout.
        /// </summary>
        public float reelStartingOffset;

        /// <summary>
        /// Handed by reference to a ReelSpinHandler on the same object, if there is one. Later
        /// edits to this list are therefore seen by the handler.
        /// </summary>
        public List<int> validAnticipationReels = new List<int>();

        private SlotMachineInfo machineInfo;
        private List<ReelSpinner> spinList;
        private List<ReelSymbolContainer> reelSymbolContainerList;
        private int numSymbolWinAnimationsShown = 0;

        public delegate void ReelContainerLoadedHandler(SlotsReelContainer reelContainer);
        /// <summary>
        /// Raised once per SetupReels, after every reel has been built and given the machine info.
        /// </summary>
        public event ReelContainerLoadedHandler reelContainerLoaded = null;

        public void Awake()
        {
            Behavior.AssertTrue(!String.IsNullOrEmpty(this.reelAssetPrefabName), "this.reelAssetPrefabName was null", new object[] { LogChannels.Slots, "reel" });
        }

        private void OnDestroy()
        {
            // Cancels callbacks queued with this object as requester, such as the deferred
            // SetupReels. This keeps them from running on a destroyed object.
            CasinoUtility.CancelInvokeByRequester(this);
            
            // The AssetManager may already be gone during teardown, so its pending load callbacks
            // for this gameObject are removed only while it is valid.
            if (AssetManager.IsInstanceValid())
            {
                AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
            }
        }

        /// <summary>
        /// Entry point for building the reels. The lists are replaced before the load is requested,
        /// so the later callback fills fresh lists.
        /// </summary>
        public void SetMachineInfo(SlotMachineInfo machineInfo)
        {
            this.machineInfo = machineInfo;
            
            reelSymbolContainerList = new List<ReelSymbolContainer>();
            spinList = new List<ReelSpinner>();

            Log.instance.Channel(SlotsUIStateMachine.LogChannel, "SlotsReelContainer - about to load prefab: " + reelAssetPrefabName);
            // The request is keyed by gameObject, which matches the handler removal in OnDestroy.
            AssetManager.instance.Load<GameObject>(gameObject, reelAssetPrefabName, OnReelAssetPrefabLoaded);
            ReelSpinHandler spinHandler = this.GetComponent<ReelSpinHandler>();
            if (spinHandler != null)
            {
                spinHandler.anticipationReels = validAnticipationReels;
            }
        }

        private void OnReelAssetPrefabLoaded(string assetPath, UnityEngine.Object asset)
        {
            GameObject reelPrefab = asset as GameObject;
            // An asset that is not a GameObject leaves the container with no reels, and
            // reelContainerLoaded is never raised.
            if (reelPrefab == null)
            {
                Log.instance.Warning("Failed to load reel asset prefab with assetPath " + assetPath);
                return;
            }
            
            Log.instance.Channel(SlotsUIStateMachine.LogChannel, "SlotsReelContainer - Loaded Reel Asset Prefab: " + reelPrefab.name);

            // we don't want to modify this components width or sharedMaterials until next frame
            // as that will cause issues for the (montePlayer) as it grabs onto these values during awake
            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                SetupReels(reelPrefab);
            });
        }

        /// <summary>
        /// Runs one frame after the prefab load. Each copy is parented, positioned and configured,
        /// and then given the machine info.
        /// </summary>
        private void SetupReels(GameObject reelPrefab)
        {
            Log.instance.Channel(SlotsUIStateMachine.LogChannel, "SlotsReelContainer - Number of reels to instantiate={0}", new object[] { numReels });

            // instantiate the prefab as many times as needed and modify the object as needed
            for (int reel = 0; reel < numReels; ++reel)
            {
                GameObject thisReel = Instantiate(reelPrefab);
                thisReel.transform.parent = transform;
                thisReel.transform.localScale = Vector3.one;
                Log.instance.Channel(SlotsUIStateMachine.LogChannel, "SlotsReelContainer - Instantiated reel={0}", new object[] { reel });

                // modify depth
                UIWidget[] widgets = thisReel.GetComponentsInChildren<UIWidget>();
                foreach (UIWidget widget in widgets)
                {
                    // Depth is shifted only in play mode, so editor-time instantiation leaves
                    // prefab depths untouched.
                    if (Application.isPlaying)
                    {
                        widget.depth += ReelSymbolContainerDepthOffset;
                    }
                }
                
                // modify reel position and settings
                ReelSymbolContainer thisReelSymbolContainer = thisReel.GetComponent<ReelSymbolContainer>();
                float reelWidth = thisReelSymbolContainer.reelWidth;                
                // The reels are centred on the container's origin. For example, with numReels = 5
                // and reelWidth = 200, firstReelX is -400 and the reels sit at -400, -200, 0, 200
                // and 400.
                float firstReelX = 0.0f - ((numReels - 1) * reelWidth * 0.5f);
                float currentReelX = firstReelX + (reel * reelWidth);
                thisReel.transform.localPosition = new Vector3(currentReelX, 0.0f, 0.0f);            
                thisReelSymbolContainer.reelCenterPosition = reelStartingOffset;                
                thisReelSymbolContainer.reelVisibleCells = reelVisibleCells;
                thisReelSymbolContainer.idealSymbolHeight = idealSymbolHeight;
                thisReelSymbolContainer.reelId = reel;
                reelSymbolContainerList.Add(thisReelSymbolContainer);

                // modify spin mechanics
                ReelSpinner spinner = thisReel.GetComponent<ReelSpinner>();
                spinner.reelSpeed = reelSpeed;                
                spinner.bounceAmount = reelBounceAmount;
                spinner.bounceTime = reelBounceTime;                
                spinList.Add(spinner);
                
                // initialize symbol container - we need to do this last as it's the most expensive call in this method
                thisReelSymbolContainer.SetMachineInfo(this.machineInfo);
            }

            // Checked for null because nothing may have subscribed to the event.
            if (this.reelContainerLoaded != null)
            {
                this.reelContainerLoaded(this);
            }
        }
        
        /// <summary>
        /// Does nothing until SetupReels has filled spinList.
        /// </summary>
        public void SpinMachine()
        {
            foreach (ReelSpinner reel in spinList)
            {
                reel.StartReel();
            }
        }

        /// <summary>
        /// An empty target list makes every reel stop at a random index.
        /// </summary>
        public void StopMachine(float reelDelay)
        {
            CheckableList list = new CheckableList();
            StopMachineAtSymbols(list, reelDelay);
        }

        public void StopMachineAtSymbols(CheckableList targetSymbols, float reelDelay) 
        {
            StopMachineAtSymbols(targetSymbols, reelDelay, 0);
        }

        public void StopMachineAtSymbols(CheckableList targetSymbols, float reelDelay, int offset)
        {
            // Unity cannot start a coroutine on an inactive object, so the stop request is dropped
            // in that case.
            if (!this.gameObject.activeSelf)
            {
                return;
            }
            StartCoroutine(StopMachineReels(targetSymbols, reelDelay, offset));
        }

        /// <summary>
        /// Stops the reels in order, waiting reelDelay seconds after each one. The coroutine
        /// therefore finishes reelDelay seconds after the last reel stops.
        /// </summary>
        private IEnumerator StopMachineReels(CheckableList targetSymbols, float reelDelay, int offset)
        {
            int targetReelCount = 0;
            // A null target list is treated as having no targets, so every reel stops at random.
            if (targetSymbols != null)
            {
                targetReelCount = targetSymbols.Count;
            }

            // sanity check, these all should be equal
            Behavior.AssertTrue(this.numReels == spinList.Count, "this.numReels={0} != this.spinList.Count={1}", new object[] { this.numReels, spinList.Count, LogChannels.Slots, "reel" });
            Behavior.AssertTrue(spinList.Count == reelSymbolContainerList.Count, "this.spinListCount={0} != this.reelSymbolContainerList.Count={1}", new object[] { spinList.Count, reelSymbolContainerList.Count, LogChannels.Slots, "reel" });
            
            // Seeded anew on every stop request. It is used only for reels without a target.
            System.Random rand = new System.Random();
            for (int currReel = 0; currReel < numReels; ++currReel)
            {
                // Get the info about our reel
                int stopIndex = 0;
                int symbolsCount = reelSymbolContainerList[currReel].symbolsCount;

                // validate offset to ensure it's valid i.e. within -symbolsCount < offset < symbolsCount
                Behavior.AssertTrue(offset < symbolsCount, "offset={0} >= symbolsCount={1}", new object[] { offset, symbolsCount, LogChannels.Slots, "reel" });
                Behavior.AssertTrue(offset > -symbolsCount, "offset={0} < -symbolsCount={1}", new object[] { offset, -symbolsCount, LogChannels.Slots, "reel" });

                // if we have a target for this reel, stop at it; otherwise pick a random index
                if (currReel < targetReelCount)
                {
                    int index = reelSymbolContainerList[currReel].GetSymbolIndex(targetSymbols.GetStringStrict(currReel));
                    stopIndex = index;
                }
                else
                {
                    stopIndex = rand.Next(symbolsCount);
                }

                // add our offset
                stopIndex = (stopIndex + offset) % symbolsCount;
                // if we get a negative value, make it positive. And we only get a negative one 
                // if we got a negative from the offset so only adding symbolsCount once is fine
                stopIndex = stopIndex < 0 ? stopIndex + symbolsCount : stopIndex;

                // stop the machine
                spinList[currReel].StopReelAtIndex(stopIndex);
                // The wait comes after every reel, including the last one.
                yield return new WaitForSeconds(reelDelay);
            }

        }

    }
}
