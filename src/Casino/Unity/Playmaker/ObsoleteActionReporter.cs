/*
 * Singleton reached through Singleton<ObsoleteActionReporter> whose ReportAction takes an owner
 * GameObject and two action names.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.Playmaker
{
    public class ObsoleteActionReporter : Singleton<ObsoleteActionReporter>
    {
        public ObsoleteActionReporter()
        {
        }

        public void ReportAction(GameObject ownerObject, string obsoleteActionName, string replacementActionName)
        {
        }
    }
}
