/*
 * Combines cancel handles. From copies the given handles, without the nulls, into a private list
 * when it is called, and Cancel on the returned object walks that list.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// One ICancelable for several: Cancel cancels each of them in the given order.
    /// </summary>
    public static class CompositeCancelable
    {
        public static ICancelable From(params ICancelable[] cancelables)
        {
            return new Composite(cancelables);
        }

        private sealed class Composite : ICancelable
        {
            private readonly List<ICancelable> cancelables;

            public Composite(ICancelable[] cancelables)
            {
                this.cancelables = new List<ICancelable>();
                // A null array and null entries are dropped, so From() and From(null) give an
                // object whose Cancel does nothing.
                if (cancelables != null)
                {
                    foreach (ICancelable cancelable in cancelables)
                    {
                        if (cancelable != null)
                        {
                            this.cancelables.Add(cancelable);
                        }
                    }
                }
            }

            public void Cancel()
            {
                foreach (ICancelable cancelable in cancelables)
                {
                    // No exception is caught here, so a handle that throws stops the loop before
                    // the ones after it. A second Cancel calls every handle again.
                    cancelable.Cancel();
                }
            }
        }
    }
}
