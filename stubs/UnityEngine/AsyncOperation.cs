// Stands in for the Unity engine's AsyncOperation: background work a coroutine can wait on.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        internal UnityEngine.SceneManagement.LoadSceneMode sceneMode;

        public event Action<AsyncOperation> completed;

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

        public float progress
        {
            get { return done ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        internal void Complete()
        {
            done = true;
            Action<AsyncOperation> handler = completed;
            if (handler != null)
                handler(this);
        }
    }
}
