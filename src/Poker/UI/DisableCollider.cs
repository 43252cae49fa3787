using UnityEngine;
using Wellezo.Poker.Commands;

namespace Wellezo.Poker.UI
{
    /// <summary>
    /// Turns a collider off so that its object takes no touches; Undo gives it back the state it
    /// had before.
    /// </summary>
    public class DisableCollider : ReversibleOperation
    {
        private readonly Collider collider;
        private bool wasEnabled;

        public DisableCollider(Collider collider)
        {
            this.collider = collider;
        }

        public void Do()
        {
            wasEnabled = collider.enabled;
            collider.enabled = false;
        }

        public void Undo()
        {
            // The collider may have been destroyed with its object meanwhile.
            if (collider != null)
            {
                collider.enabled = wasEnabled;
            }
        }
    }
}
