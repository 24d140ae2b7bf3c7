// Stand-in for MvvmCross 5's main-thread dispatcher (not served here): actions are posted to the
// main thread's SynchronizationContext.
using System;
using System.Threading;

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    /// <summary>Posts actions to a SynchronizationContext, or runs them at once where none is given.</summary>
    public class MvxSynchronizationContextDispatcher : IMvxMainThreadDispatcher
    {
        private readonly SynchronizationContext _context;

        public MvxSynchronizationContextDispatcher(SynchronizationContext context = null)
        {
            _context = context;
        }

        /// <summary>An exception the action throws is written to the trace, not passed on.</summary>
        public bool RequestMainThreadAction(Action action)
        {
            Action run = () =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Mvx.Error("Exception masked on the main thread: {0}", e);
                }
            };
            if (_context == null || SynchronizationContext.Current == _context)
            {
                run();
            }
            else
            {
                _context.Post(_ => run(), null);
            }
            return true;
        }
    }
}
