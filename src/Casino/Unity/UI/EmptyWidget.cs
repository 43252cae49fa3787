/*
 * A UIWidget whose depth is replaced by depthOverride when it starts, after the base start logic
 * runs.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    public class EmptyWidget : UIWidget
    {
        public int depthOverride;

        protected override void OnStart()
        {
            base.OnStart();
            mDepth = depthOverride;
        }
    }
}
