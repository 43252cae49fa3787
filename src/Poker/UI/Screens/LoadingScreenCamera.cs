using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// The UI Camera for the loading screen.  This must be in the scene for the loading screen to work properly.
    /// This is a work-around for the fact that only one camera can render a Unity scene, which would mean that
    /// this camera would probably hide the rest of the UI.
    /// There can only be one UICamera active in any scene.  This is a bit of a heavy-handed approach to hide the
    /// camera and unhide once the LoadingScreen is dismissed as UICamera.enabled is apparently not sufficient for
    /// this purpose.
    /// </summary>
    [RequireComponent(typeof(UICamera))]
    public class LoadingScreenCamera : Wellezo.Casino.Unity.Behavior
    {
        private UICamera myCamera;

        public void Awake()
        {
			this.myCamera = GetComponent<UICamera>();
            AssertTrue(this.myCamera != null, "this.myCamera was null", "LoadingScreen");
        }

        /// <summary>
        /// Runs every frame so cameras that appear while the loading screen is up also lose mouse
        /// and touch input. This leaves input to this screen's camera.
        /// </summary>
        public void Update()
        {
            UICamera[] allCameras = FindObjectsOfType(typeof(UICamera)) as UICamera[];
            foreach (var camera in allCameras)
            {
                // Skip the camera on this screen.
                if (camera == myCamera)
                {
                    continue;
                }
                
                // Some other camera that isn't this one is probably active.  Deactivate all inputs on it to ensure this screen gets all the inputs.
				camera.useMouse = false;
				camera.useTouch = false;
            }
        }

        /// <summary>
        /// Sets mouse and touch back to true on every other active UICamera, whatever they were set
        /// to before.
        /// </summary>
        public void OnDisable()
        {
            UICamera[] allCameras = FindObjectsOfType(typeof(UICamera)) as UICamera[];
            foreach (var camera in allCameras)
            {
                // Skip the camera on this screen.
                if (camera == myCamera)
                {
                    continue;
                }

                // Some other camera that isn't this one is probably active.  Reactivate all inputs that we disabled in update.
				camera.useMouse = true;
				camera.useTouch = true;
            }
        }
    }
}
