/*
 * Initializes a feature by sending one network request built by the subclass and routing the
 * response through the subclass's validation, success and failure hooks. An already initialized
 * feature finishes at once, a null request finishes as failed, and disposing releases any request
 * still held.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FeatureFramework
{
    public abstract class EPRequestFeature : Feature
    {
        private EPRequest request;

        protected abstract EPRequest GetRequest();

        protected abstract bool ValidateResponse(EPResponse response);

        protected abstract void HandleSuccess(EPResponse response);

        protected abstract void HandleFailure(EPResponse response);

        protected override void Init()
        {
            if (isInitialized)
            {
                FinishInitialization(true, true);
                return;
            }

            request = GetRequest();
            if (request == null)
            {
                FinishInitialization(false, true);
                return;
            }

            // Init does not call FinishInitialization after sending; completion is left to the
            // response handlers.
            request.Send(
                new EPResponseDataValidator(ValidateResponse),
                new EPResponseHandler(HandleSuccess),
                new EPResponseHandler(HandleFailure));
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
    }
}
