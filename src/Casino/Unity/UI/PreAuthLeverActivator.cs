/*
 * Requests the PreAuthAppConfig feature in Awake and evaluates the inherited lever through
 * CheckLever once it loads. On failure it only logs, so the lever is never checked.
 */
namespace Wellezo.Casino.Unity.UI
{
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.Config;

    public class PreAuthLeverActivator : BooleanLeverActivator
    {
        protected override void Awake()
        {
            CasinoApp.instance.features.Request<PreAuthAppConfig>(PreAuthConfigLoaded, PreAuthConfigLoadFailed, false);
        }

        private void PreAuthConfigLoaded(PreAuthAppConfig feature)
        {
            this.CheckLever();
        }

        private void PreAuthConfigLoadFailed()
        {
            Log.instance.Error("PreAuthLeverActivator.PreAuthConfigLoadFailed - PreAuthConfig feature failed to load. Could not retrieve lever. No game objects were enabled. lever={0}", this.lever);
        }
    }
}
