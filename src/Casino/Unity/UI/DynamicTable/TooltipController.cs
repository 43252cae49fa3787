/*
 * Component on a tooltip prefab that shows text, a chosen pointer graphic and an optional timed
 * dismissal, and reports selection changes through events. OnSelect and OnDeselect raise their
 * events, then hide the object when the matching dismiss flag is set. AutoDismissTooltip raises
 * its event and always hides the object. Subclasses extend Start, OnDestroy and auto-dismiss
 * through the virtual hooks.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class TooltipController : Behavior
    {
        public delegate void TooltipDeselected(GameObject tooltipGameobject);
        public event TooltipDeselected OnTooltipDeselected;

        public delegate void TooltipSelected(GameObject tooltipGameobject);
        public event TooltipSelected OnTooltipSelected;

        public delegate void TooltipAutoDismissed(GameObject tooltipGameobject);
        public event TooltipAutoDismissed OnTooltipAutoDismissed;

        public enum PointerPositions
        {
            UpperRight,
            UpperLeft,
            Left,
            Right,
            BottomRight,
            BottomLeft,
            Up,
            Bottom
        }

        /// <summary>
        /// Each entry pairs a pointer graphic with a position, and EnableTooltipPointer toggles
        /// them by comparing positions.
        /// </summary>
        [SerializeField, RequireField] pointer[] pointers;

        [SerializeField, RequireField] public UISprite backgroundUiSprite;
        [SerializeField, RequireField] public GameObject buttonDriver;

        [RequireField, SerializeField]
        protected UILabel contentLabel;

        public bool shouldDismissOnDeselect = true;
        public bool shouldDismissOnSelect = false;

        /// <summary>
        /// Set only by the timer callback, so subclasses can tell a timed dismissal from a direct
        /// call to AutoDismissTooltip.
        /// </summary>
        protected bool  hasFtueTooltipAutoDismissed = false;

        /// <summary>
        /// -1 means no timer. Start reschedules with this value, so a timer set before Start
        /// restarts its countdown from Start.
        /// </summary>
        long dismissTimeInSeconds = -1;

        void Awake()
        {
            // Clears any text authored in the prefab, so nothing shows until SetTooltipText is
            // called.
            contentLabel.text = string.Empty;
        }

        void Start()
        {
            ScheduleAutoDismissTooltipOnTimer(dismissTimeInSeconds);
            HandleStart();
        }

        void OnDestroy()
        {
            // Cancels the pending auto-dismiss so that it does not run after destruction.
            CasinoUtility.CancelInvokeByRequester(this);
            HandleDestroy();
        }
        protected virtual void HandleDestroy(){}
        protected virtual void HandleStart() { }

        public void SetTooltipText(string contentText)
        {
            contentLabel.text = contentText;
        }

        public void SetTooltipPosition(Vector3 tooltipPosition)
        {
            gameObject.transform.localPosition = tooltipPosition;
        }

        public void EnableTooltipPointer(PointerPositions pointerPosition)
        {
            for (int i=0; i < pointers.Length; i++)
            {
                // Every entry with the matching position is shown, and if none match, every
                // pointer is hidden.
                if(pointers[i].position == pointerPosition)
                {
                    pointers[i].pointerGameobject.SetActive(true);
                } else {
                    pointers[i].pointerGameobject.SetActive(false);
                }
            }
        }

        [System.Serializable]
        struct pointer
        {
            public GameObject pointerGameobject;
            public PointerPositions position;
        }

        public void ScheduleAutoDismissTooltipOnTimer(long dismissTime)
        {
            // Cancels every invoke registered by this object, so each call replaces the earlier
            // schedule; zero or a negative value leaves no timer.
            CasinoUtility.CancelInvokeByRequester(this);
            dismissTimeInSeconds = dismissTime;
            if(dismissTimeInSeconds > 0)
            {
                // Seconds are multiplied by 1000, so 5 becomes 5000.
                CasinoUtility.InvokeAfterDelay(this, dismissTimeInSeconds * 1000,
                                               ()=>{hasFtueTooltipAutoDismissed = true; AutoDismissTooltip(); });
            }
        }

        protected virtual void AutoDismissTooltip()
        {
            if(OnTooltipAutoDismissed != null)
            {
                OnTooltipAutoDismissed(gameObject);
            }
            // The object is only deactivated, not destroyed or recycled.
            gameObject.SetActive(false);
        }

        public void OnDeselect()
        {
            if (OnTooltipDeselected != null)
            {
                // Listeners run before the object is hidden, so they still see it active.
                OnTooltipDeselected(this.gameObject);
            }

            if(shouldDismissOnDeselect)
                gameObject.SetActive(false);
        }

        public void OnSelect()
        {
            if(OnTooltipSelected != null)
            {
                OnTooltipSelected(this.gameObject);
            }

            if(shouldDismissOnSelect)
                gameObject.SetActive(false);
        }
    }
}
