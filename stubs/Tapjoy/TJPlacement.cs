// Stand-in for the Tapjoy Unity plugin (TapjoyUnity.TJPlacement): a placement whose content
// request succeeds with no content available, so it never becomes ready and shows nothing.
namespace TapjoyUnity
{
    public class TJPlacement
    {
        public delegate void OnRequestSuccessHandler(TJPlacement placement);

        public delegate void OnRequestFailureHandler(TJPlacement placement, string error);

        public delegate void OnContentReadyHandler(TJPlacement placement);

        public delegate void OnContentShowHandler(TJPlacement placement);

        public delegate void OnContentDismissHandler(TJPlacement placement);

        public static event OnRequestSuccessHandler OnRequestSuccess;

        public static event OnRequestFailureHandler OnRequestFailure;

        public static event OnContentReadyHandler OnContentReady;

        public static event OnContentShowHandler OnContentShow;

        public static event OnContentDismissHandler OnContentDismiss;

        private readonly string name;

        private TJPlacement(string name)
        {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement(placementName);
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// The request is answered at once: it succeeds, and there is no content for it.
        /// </summary>
        public void RequestContent()
        {
            if (OnRequestSuccess != null)
            {
                OnRequestSuccess(this);
            }
        }

        public bool IsContentAvailable()
        {
            return false;
        }

        public bool IsContentReady()
        {
            return false;
        }

        /// <summary>
        /// With no content there is nothing to show, so no show or dismiss event follows.
        /// </summary>
        public void ShowContent()
        {
        }
    }
}
