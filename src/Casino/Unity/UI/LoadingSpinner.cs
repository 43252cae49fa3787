using System;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Busy indicator laid over a widget or object while something it shows is loading. The
    /// spinner is a sprite made on the first Start, as a child of the target, the target's size
    /// and drawn above it; Stop hides it and Dispose destroys it. GetIsStarted lets callers ignore
    /// presses while a load runs.
    /// </summary>
    public class LoadingSpinner : IDisposable
    {
        public const string SpinnerObjectName = "LoadingSpinner";
        public const string SpinnerSpriteName = "loading_spinner";

        /// <summary>
        /// Size used when the target has no widget to take one from.
        /// </summary>
        public const int DefaultSize = 64;

        /// <summary>
        /// How far above the target widget the spinner is drawn.
        /// </summary>
        public const int DepthAboveTarget = 100;

        private readonly Transform parent;
        private readonly int width;
        private readonly int height;
        private readonly int depth;

        private GameObject spinnerObject;
        private bool isStarted;
        private bool isDisposed;

        /// <summary>
        /// Spins over the object; its widget, if it has one, gives the size and depth.
        /// </summary>
        public LoadingSpinner(GameObject target)
            : this(target == null ? null : target.GetComponent<UIWidget>(), target == null ? null : target.transform)
        {
        }

        public LoadingSpinner(UIWidget widget)
            : this(widget, widget == null ? null : widget.transform)
        {
        }

        public LoadingSpinner(float width, float height, int depth, Transform parent)
        {
            this.width = Mathf.RoundToInt(width);
            this.height = Mathf.RoundToInt(height);
            this.depth = depth;
            this.parent = parent;
        }

        private LoadingSpinner(UIWidget widget, Transform parent)
            : this(widget == null ? DefaultSize : widget.width,
                   widget == null ? DefaultSize : widget.height,
                   widget == null ? DepthAboveTarget : widget.depth + DepthAboveTarget,
                   parent)
        {
        }

        public bool GetIsStarted()
        {
            return isStarted;
        }

        public void Start()
        {
            if (isDisposed)
            {
                Singleton<Log>.instance.Warning("LoadingSpinner.Start called after Dispose");
                return;
            }

            if (spinnerObject == null)
            {
                spinnerObject = CreateSpinnerObject();
            }

            spinnerObject.SetActive(true);
            isStarted = true;
        }

        public void Stop()
        {
            isStarted = false;

            if (spinnerObject != null)
            {
                spinnerObject.SetActive(false);
            }
        }

        public void Dispose()
        {
            isStarted = false;
            isDisposed = true;

            if (spinnerObject != null)
            {
                UnityEngine.Object.Destroy(spinnerObject);
                spinnerObject = null;
            }
        }

        private GameObject CreateSpinnerObject()
        {
            GameObject spinner = new GameObject(SpinnerObjectName);
            if (parent != null)
            {
                spinner.layer = parent.gameObject.layer;
                spinner.transform.parent = parent;
                spinner.transform.localPosition = Vector3.zero;
                spinner.transform.localScale = Vector3.one;
            }

            UISprite sprite = spinner.AddComponent<UISprite>();
            sprite.spriteName = SpinnerSpriteName;
            sprite.depth = depth;
            sprite.SetDimensions(width, height);
            return spinner;
        }
    }
}
