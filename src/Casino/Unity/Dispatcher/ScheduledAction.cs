using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Dispatcher
{
    /// <summary>
    /// One invocation waiting in the ActionDispatcher: it runs once, on the main thread, in the
    /// first frame after the one it was scheduled in that reaches both its frame and its time.
    /// Cancel (or CasinoUtility.CancelInvokeByRequester for its requester) keeps it from running.
    /// </summary>
    public class ScheduledAction : ICancelable
    {
        internal readonly object requester;
        internal readonly InvocationHandler action;
        internal readonly int dueFrame;
        internal readonly float dueTime;
        private volatile bool canceled;

        internal ScheduledAction(object requester, InvocationHandler action, int dueFrame, float dueTime)
        {
            this.requester = requester;
            this.action = action;
            this.dueFrame = dueFrame;
            this.dueTime = dueTime;
        }

        public bool isCanceled
        {
            get { return canceled; }
        }

        public void Cancel()
        {
            canceled = true;
            ActionDispatcher.Remove(this);
        }

        internal bool IsDue(int frame, float time)
        {
            return frame >= dueFrame && time >= dueTime;
        }
    }
}
