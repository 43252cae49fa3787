// Stands in for PlayMaker's FsmStateAction (HutongGames.PlayMaker): the base of the actions a
// state runs. The FSM calls OnEnter when the state is entered, OnUpdate each frame until the
// action calls Finish(), and OnExit when the state is left.
using System;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public abstract class FsmStateAction
    {
        [NonSerialized] private Fsm fsm;
        [NonSerialized] private FsmState state;
        [NonSerialized] private bool finished;

        /// <summary>The FSM running this action.</summary>
        public Fsm Fsm
        {
            get { return fsm; }
            set { fsm = value; }
        }

        /// <summary>The GameObject of the FSM's owner.</summary>
        public GameObject Owner
        {
            get { return fsm == null ? null : fsm.GameObject; }
        }

        public FsmState State
        {
            get { return state; }
            set { state = value; }
        }

        internal bool Finished
        {
            get { return finished; }
            set { finished = value; }
        }

        /// <summary>Sets the action's fields to their defaults (the editor calls it on a new action).</summary>
        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>An editor check of the fields; empty when they are fine.</summary>
        public virtual string ErrorCheck()
        {
            return string.Empty;
        }

        /// <summary>A copy for another FSM: the variable fields are copied too, so the two don't share values.</summary>
        internal FsmStateAction Copy()
        {
            FsmStateAction copy = (FsmStateAction)MemberwiseClone();
            copy.fsm = null;
            copy.state = null;
            copy.finished = false;
            for (Type type = GetType(); type != null && type != typeof(FsmStateAction); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    if (value is NamedVariable)
                    {
                        field.SetValue(copy, ((NamedVariable)value).Copy());
                    }
                    else if (value is FsmVar)
                    {
                        field.SetValue(copy, ((FsmVar)value).Copy());
                    }
                    else if (value is FsmOwnerDefault)
                    {
                        field.SetValue(copy, ((FsmOwnerDefault)value).Copy());
                    }
                    else if (value is FsmProperty)
                    {
                        field.SetValue(copy, ((FsmProperty)value).Copy());
                    }
                }
            }
            return copy;
        }

        /// <summary>The action is done: no more OnUpdate; once every action of the state is done the FSM sends FINISHED.</summary>
        public void Finish()
        {
            finished = true;
        }
    }
}
