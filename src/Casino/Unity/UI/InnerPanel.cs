/*
 * Keeps an NGUI panel's depth at its nearest parent panel's depth plus innerDepth, so it stays
 * layered relative to that panel. The outer panel is looked up on Start, on parent changes and
 * when the panel is taken from a pool, and any direct write to depth is recomputed from it.
 */
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.UI
{
    public class InnerPanel : UIPanel, IPoolable
    {
        public int innerDepth
        {
            get
            {
                return internalInnerDepth;
            }
            set
            {
                internalInnerDepth = value;
                UpdateDepth();
            }
        }

        public override int depth
        {
            get
            {
                return base.depth;
            }
            set
            {
                base.depth = value;
                if (!isUpdatingDepth)
                {
                    UpdateDepth();
                }
            }
        }

        [SerializeField] private int    internalInnerDepth;

        /// <summary>
        /// Guards UpdateDepth against re-entry, because it writes depth and the depth setter calls
        /// UpdateDepth.
        /// </summary>
        private bool                    isUpdatingDepth;
        private UIPanel                 outerPanel;

        protected override void Start()
        {
            base.Start();
            UpdateDepth();
        }

        public override void ParentHasChanged()
        {
            base.ParentHasChanged();
            UpdateOuterPanel();
            UpdateDepth();
        }

        public void OnRetrievedFromPool()
        {
            UpdateOuterPanel();
            UpdateDepth();
        }

        public void OnReturnedToPool(GameObject instance)
        {
        }

        private void UpdateOuterPanel()
        {
            if (transform.parent == null)
            {
                return;
            }

            // The search starts at the parent because this panel is itself a UIPanel and would
            // otherwise find itself.
            outerPanel = NGUITools.FindInParents<UIPanel>(transform.parent);
        }

        private void UpdateDepth()
        {
            if (isUpdatingDepth)
            {
                return;
            }

            isUpdatingDepth = true;
            if (outerPanel == null)
            {
                UpdateOuterPanel();
                if(outerPanel == null)
                {
                    depth = internalInnerDepth;
                    isUpdatingDepth = false;
                    return;
                }
            }
            // Example: outer depth 10 and innerDepth 3 give 13; with no outer panel the depth is
            // innerDepth alone.
            depth = outerPanel.depth + internalInnerDepth;
            isUpdatingDepth = false;
        }
    }
}
