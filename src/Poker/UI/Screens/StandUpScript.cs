/*
 * Offers a stand-up entry in the back menu: isValid decides whether the entry applies to the
 * current table, and releasing a press on it takes the user out of their seat before the base
 * press handling runs.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    public class StandUpScript : BaseBackMenuScript
    {
        private UIButton              button;
        private Collider              buttonCollider;
        
        override public bool isValid()
        {
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            Behavior.AssertTrue(feature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");

            if(feature.table != null)
            {
                // Standing up is offered only to a seated user at a non-tournament table; with no
                // table loaded yet, the entry is invalid.
                return feature.table.isUserSeated && (feature.table.config.gameType != TableConfiguration.GameType.Tournament);
            }
            return false;
        }
        
        override public void OnPress(bool isDown)
        {
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            Behavior.AssertTrue(feature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");
            
            // Acts only on release over this same object, so a press that ends elsewhere does
            // nothing; base.OnPress runs only after StandUp has been called.
            if(!isDown && UICamera.currentTouch.current == this.gameObject && feature.table!=null && feature.table.isUserSeated )
            {
                feature.StandUp();
                base.OnPress(isDown);
            }
        }
    }
}
