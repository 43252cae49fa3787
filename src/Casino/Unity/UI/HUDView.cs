/*
 * Sets this view's depth to 100 after base View initialization runs.
 */
using System;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    public class HUDView : View
    {
        private const Int32 Depth = 100;

        public override void Awake()
        {
            base.Awake();

            SetViewDepth(Depth);
        }
    }
}
