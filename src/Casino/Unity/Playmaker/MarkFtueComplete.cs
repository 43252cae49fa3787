/*
 * Playmaker action that marks the FTUE named by ftueKey complete through the cached
 * FtueStatusFeature, then finishes in the same frame. It does nothing when the app instance is
 * invalid or the feature is not cached.
 */
using HutongGames.PlayMaker;

namespace Wellezo.Casino.Unity.Playmaker
{
    public class MarkFtueComplete : FsmStateAction
    {
        [Tooltip("Name of the FTUE to mark")]
        public FsmString ftueKey;

        public override void Reset()
        {
            ftueKey = null;
        }

        public override void OnEnter()
        {
            if (CasinoApp.IsInstanceValid())
            {
                var ftueFeature = CasinoApp.instance.features.GetCached<Wellezo.Casino.Features.Ftue.FtueStatusFeature>();
                if (ftueFeature != null)
                {
                    ftueFeature.MarkFtueComplete(ftueKey.Value);
                }
            }

            Finish();
        }
    }
}
