// Stands in for PlayMaker's FsmEvent and FsmEventData (HutongGames.PlayMaker): an event is a name
// that a state's transition answers to; FsmEventData carries values sent with an event.
using System;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmEvent
    {
        internal const string FinishedName = "FINISHED";

        public string name;

        public FsmEvent() { }

        public FsmEvent(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class FsmEventData
    {
        public int IntData;
    }
}
