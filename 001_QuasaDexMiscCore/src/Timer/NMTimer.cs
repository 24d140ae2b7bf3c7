using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaDex.Misc.Core.Timer
{
    /// <summary>
    /// Class NMTimer.
    /// </summary>
    public class NMTimer
    {
        /// <summary>
        /// Delay in milliseconds before the callback runs; applied anew on each start.
        /// </summary>
        private readonly int _delay;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Gets the callback.
        /// </summary>
        /// <value>The callback.</value>
        public Action Callback { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NMTimer"/> class.
        /// </summary>
        /// <param name="millis">The millis.</param>
        /// <param name="callback">The callback.</param>
        public NMTimer(int millis, Action callback)
        {
            _delay = millis;
            Callback = callback;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Starting while already running does nothing, so the delay is not reset.
            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();

                Execute();
            }
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Cancel()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();

                // Clearing the source lets Start be called again after a cancel.
                _cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// async void: exceptions thrown by the callback are not caught here and reach the
        /// synchronization context.
        /// </summary>
        private async void Execute()
        {
            try
            {
                var cancellationToken = _cancellationTokenSource.Token;
                await Task.Delay(_delay, cancellationToken);

                // Covers a cancel that arrives after the delay finished but before this line ran.
                cancellationToken.ThrowIfCancellationRequested();

                // Cleared before the callback so the callback can restart the timer.
                _cancellationTokenSource = null;

                if (Callback != null)
                {
                    Callback.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
                // We don't care
            }
        }
    }
}
