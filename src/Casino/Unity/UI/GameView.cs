/*
 * Sets this view's depth to 200 after the base View initialization runs.
 */
using System;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    public class GameView : View
    {
        private const Int32 Depth = 200;

        public override void Awake()
        {
            base.Awake();

            SetViewDepth(Depth);
        }
    } 
}
