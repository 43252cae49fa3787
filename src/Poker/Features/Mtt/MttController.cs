using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Features.Mtt
{
public class MttController : Behavior
{
        // Just a set of methods allowing to remotely call our feature's methods

        public void FindMultiTableTournament(int groupId)
        {
            // groupId is captured by the callback, so its value at call time is the one used.
            CasinoApp.instance.features.Request<MttFeature>(
                (mtt) =>
                {
                    mtt.FindMultiTableTournament(groupId);
                }
            );
        }
    }
}
