using UnityEngine;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// Marks the dealer's spot on the table scene; chips given to the dealer (tips) fly there. A
    /// tap on the dealer tips the dealer.
    /// </summary>
    public class DealerScript : Behavior
    {
        /// <summary>
        /// Where the dealer of the current table sits, Vector3.zero when the scene has no dealer.
        /// </summary>
        public static Vector3 FindDealerPosition()
        {
            DealerScript dealer = FindObjectOfType(typeof(DealerScript)) as DealerScript;
            if (dealer == null)
            {
                Log.instance.Warning("DealerScript.FindDealerPosition: no dealer in the scene");
                return Vector3.zero;
            }
            return dealer.transform.position;
        }

        private void OnPress(bool isDown)
        {
            Wellezo.Poker.Table.PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<Wellezo.Poker.Table.PokerTableFeature>();
            if (this.PressInsideSelf(isDown) && tableFeature != null)
            {
                tableFeature.TipTheDealer();
            }
        }
    }
}
