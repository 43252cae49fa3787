/*
 * Represents one symbol on a reel that spans cellHeight cells. It can carry a violator object
 * loaded from Resources at Start, and it has a lock flag that makes the container leave the symbol
 * in place while the others move.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class ReelSymbol : Wellezo.Casino.Unity.Behavior {
		
        public UISprite sprite;
        public string symbolName;
        public float height = 150.0f;
		public string violatorName = string.Empty;
        public int cellHeight = 1;
        public bool locked { get; private set; }
        private GameObject violatorInstance;
        private Transform internalCachedTransform;
        public bool isBonus = false;
        
		virtual public Vector3 center {
			get {
				return Vector3.zero;
			}
		}

		virtual public float effectiveHeight {
			get {
				return height;
			}
		}
		
		private void Start()
		{
            if (violatorName != string.Empty)
            {
                violatorInstance = Instantiate(Resources.Load(violatorName)) as GameObject;
                // The violator is loaded by resource path and parented with its local offsets
                // kept, so it moves with the symbol.
                violatorInstance.transform.SetParentKeepLocalTransformation(this.transform);
            }
		}

        protected virtual void Awake()
        {
            locked = false;
        }
        
        public void Lock()
        {
            // Lock and Unlock go through the virtual LockSelf and UnlockSelf, so subclasses can
            // add behaviour while callers keep a single entry point.
            LockSelf();
        }
        
        public void Unlock()
        {
            UnlockSelf();
        }
        
        protected virtual void LockSelf()
        {
            locked = true;
        }
        
        protected virtual void UnlockSelf()
        {
            locked = false;
        }

        /// <summary>
        /// Hides Component.transform behind a lazily cached lookup; the container reads and writes
        /// this position on every scrolling frame.
        /// </summary>
        public new Transform transform
        {
            get
            {
                if ( internalCachedTransform == null )
                {
                    internalCachedTransform = gameObject.transform;
                }
                
                return internalCachedTransform;
            }
        }
    }
}
