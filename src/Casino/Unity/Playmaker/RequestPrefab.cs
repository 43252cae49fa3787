/*
 * Playmaker action that asks the PrefabPoolManager for an instance of a named prefab under a
 * chosen parent and waits for the loaded callback. OnPrefabLoaded stores the instance, sends the
 * optional event and finishes. OnExit calls RemovePrefabRequest with this action, the same key
 * passed to RequestInstance, when the manager is still valid.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("GameObject")]
    [Tooltip("Requests a prefab instance from the Prefab Pool Manager")]
    public class RequestPrefab : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The Prefab to Request")]
        public FsmString prefabToInstantiate;

        [Title("Store Result")]
        public FsmGameObject storeResult;

        [Title("Parent Object")]
        public FsmOwnerDefault parent;

        [Title("Event to fire")]
        public FsmEvent objectCreatedEvent;

        public override void OnEnter()
        {
            // A missing or empty name logs an error and finishes without making any request.
            if (prefabToInstantiate == null || string.IsNullOrEmpty(prefabToInstantiate.Value))
            {
                this.LogErrorWithContext("RequestPrefab: No prefab defined");
                Finish();
                return;
            }

            // An explicit GameObject wins; otherwise the owner is used when the option is
            // UseOwner, and a null transform is passed when neither applies.
            Transform parentTransform = null;
            if (parent.GameObject != null && parent.GameObject.Value != null)
            {
                parentTransform = parent.GameObject.Value.transform;
            }
            else if (parent.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                parentTransform = Owner.transform;
            }

            PrefabPoolManager.instance.RequestInstance(this, prefabToInstantiate.Value, parentTransform, OnPrefabLoaded);
        }

        public override void OnExit()
        {
            if (PrefabPoolManager.IsInstanceValid())
            {
                PrefabPoolManager.instance.RemovePrefabRequest(this);
            }
        }

        private void OnPrefabLoaded(GameObject prefabInstance)
        {
            if (storeResult != null)
            {
                storeResult.Value = prefabInstance;
            }

            if (objectCreatedEvent != null)
            {
                this.Fsm.Event(objectCreatedEvent);
            }

            Finish();
        }
    }
}
