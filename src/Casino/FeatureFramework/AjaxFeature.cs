using Wellezo.Casino.Network;

namespace Wellezo.Casino.FeatureFramework
{
    /// <summary>
    /// Base for features that initialize from a single backend request. Subclasses build the
    /// request and handle its outcome.
    /// </summary>
    public abstract class AjaxFeature : Feature
    {
        AjaxRequest request;

        protected abstract AjaxRequest GetRequest();
        protected abstract bool ValidateResponse(AjaxResponse response);
        protected abstract void HandleSuccess(AjaxResponse response);
        protected abstract void HandleFailure(AjaxResponse response);

        protected override void Init()
        {
            // An already initialized feature finishes at once without contacting the backend.
            if (isInitialized)
            {
                FinishInitialization(true, true);
                return;
            }

            RefreshFeature();
        }

        protected override void Dispose(bool disposing)
        {
            if (request != null)
			{
				request.Dispose();
				request = null;
			}

            base.Dispose(disposing);
        }

        /// <summary>
        /// Discards any pending request and sends a new one to the AJAX backend.
        /// </summary>
        public virtual void RefreshFeature()
        {
			isInitialized = false;

			// The previous request is disposed before a new one is made, so at most one request is
			// held.
			if (request != null)
			{
				request.Dispose();
				request = null;
			}

            request = GetRequest();

            // A subclass returning null ends initialization as failed.
            if (request == null)
            {
                FinishInitialization(false, true);
                return;
            }

            request.Send(ValidateResponse, HandleSuccess, HandleFailure);
        }

        /// <summary>
        /// If you enable the 'enableManualMarker' you will be able to retrieve the actual time take for the ajax request to complete processing
        /// </summary>
        /// <returns>Returns the ajax call elapsed time</returns>
        public long AjaxRequestElapsedTime()
        {
            // Returns -1 when no request exists or its request was built without a named manual
            // marker.
            if (request == null || !request.enableManualMarker || string.IsNullOrEmpty(request.manualMarkerName))
            {
                Log.instance.Warning("Enable manual marker and set a marker name in the constructor of the ajax request before getting elapsed time");
                return -1;
            }
            return request.serverRequestElapsedTime;
        }
    }
}
