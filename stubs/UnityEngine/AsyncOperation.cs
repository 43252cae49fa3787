// Stands in for the Unity engine's AsyncOperation: background work a coroutine can wait on.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;

        public AsyncOperation()
        {
        }

        internal AsyncOperation(bool done)
        {
            this.done = done;
        }

        public bool isDone
        {
            get { return done; }
        }

        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            done = true;
        }
    }
}
