// Stands in for PlayMaker's FsmOwnerDefault (HutongGames.PlayMaker): an action field naming either
// the FSM's own GameObject or another one (see Fsm.GetOwnerDefaultTarget).
using System;

namespace HutongGames.PlayMaker
{
    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    [Serializable]
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption ownerOption = OwnerDefaultOption.UseOwner;
        public FsmGameObject gameObject = new FsmGameObject();

        public OwnerDefaultOption OwnerOption
        {
            get { return ownerOption; }
            set { ownerOption = value; }
        }

        public FsmGameObject GameObject
        {
            get { return gameObject; }
            set { gameObject = value; }
        }

        internal FsmOwnerDefault Copy()
        {
            FsmOwnerDefault copy = (FsmOwnerDefault)MemberwiseClone();
            copy.gameObject = gameObject == null ? null : (FsmGameObject)gameObject.Copy();
            return copy;
        }
    }
}
