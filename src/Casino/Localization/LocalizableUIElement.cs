using UnityEngine;

namespace Wellezo.Casino.Localization
{
    /// <summary>
    /// Localize runs from OnEnable, Start and OnLocalize, so implementations must tolerate being
    /// called repeatedly.
    /// </summary>
    public abstract class LocalizableUIElement : Wellezo.Casino.Unity.Behavior
    {

        public string key;



        public abstract void Localize();

		public virtual void OnLocalize ()
		{
			Localize();
		}

        // Make sure the correct string is displayed when this script is enabled
        public virtual void OnEnable ()
        {
            this.Localize();
        }

        // Make sure the correct string is displayed at the start of the scene
        public virtual void Start ()
        {
            this.Localize();
        }
    }
}
