using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using QuasaDex.Misc.Core.Logging;

namespace QuasaDex.Misc.Core
{
    /// <summary>
    /// Takes a list of tasks which have already been started and returns a single task which
    /// when awaited ensures that the passed in task will be evaluated
    /// </summary>
	public class NMTaskCollapser
	{
        private readonly string _tag;

        public NMTaskCollapser()
            : this("NMTaskCollapser")
        {
        }

		public NMTaskCollapser(string tag)
		{
            // The tag is used as a format string with the hash code as argument, so a "{0}" in it
            // becomes this instance's hash code; any other brace pattern makes string.Format
            // throw.
            _tag = string.Format(tag, GetHashCode());
		}

	    /// <summary>
	    /// Maps each collapse key to its in-flight task; guarded by locking on the dictionary
	    /// itself. An entry is removed once its task finishes, so a later request with the same key
	    /// starts a new run.
	    /// </summary>
	    private readonly IDictionary<string, Task> _tasks = new Dictionary<string, Task>();

        /// <summary>
        /// Runs a task once for all requesters such that the first requester finishes
        /// </summary>
		public Task RunCollapsed(string collapseKey, Func<Task> delayedTaskRunnerFunc)
		{
		    return RunCollapsed(collapseKey, delayedTaskRunnerFunc, new CancellationToken());
		}

        /// <summary>
        /// Runs a task once for all requesters such that the first requester finishes
        /// </summary>
        public Task RunCollapsed(string collapseKey, Func<Task> delayedTaskRunnerFunc, CancellationToken cancellationToken)
        {
            // Wraps the untyped task so it can share the generic path; the true result is
            // discarded by callers of this overload.
            return RunCollapsed(collapseKey, async () =>
            {
                await delayedTaskRunnerFunc.Invoke();

                return true;
            }, cancellationToken);
        }

        /// <summary>
        /// Runs a task once for all requesters such that the first requester finishes
        /// </summary>
        protected Task<TResult> RunCollapsed<TResult>(string collapseKey, Func<Task<TResult>> delayedTaskRunnerFunc, CancellationToken cancellationToken)
        {
            lock (_tasks)
            {
                Task existingTask;
                if (!_tasks.TryGetValue(collapseKey, out existingTask))
                {
                    // Only the first requester's function is invoked; later requesters with the
                    // same key get continuations of that task and their functions never run.
                    var result = delayedTaskRunnerFunc.Invoke();
                    _tasks[collapseKey] = result;
                    // This continuation removes the key when the shared task ends, regardless of
                    // outcome. It is never cancelled, so removal always happens.
                    existingTask = CreateContinuationTask(result, () => TaskHasFinished(collapseKey), new CancellationToken());
                    NMLog.Log(_tag, "running task for key: {0}", collapseKey);
                }
                else
                {
                    NMLog.Log(_tag, "did collapse for key: {0}", collapseKey);
                }

                // Return a separate continuation task for each consumer. This is important for two reasons:
                // 1. Await of a task running on the UI thread might result in a deadlock if the Result property is accessed from the task.
                // 2. It allows each consumer to have an individual cancellationToken without the side effects of cancelling the event for all consumers
                var task2 = CreateContinuationTask(existingTask as Task<TResult>, null, cancellationToken);

                return task2;
            }
        }

        private void TaskHasFinished(string collapseKey)
		{
            lock (_tasks)
            {
                _tasks.Remove(collapseKey);
            }
        }

        private Task<TResult> CreateContinuationTask<TResult>(Task<TResult> baseTask, Action onContinue, CancellationToken cancellationToken = default(CancellationToken))
        {
            var continuationSpecificCancellationTokenSource = new CancellationTokenSource();

            // Linking the caller's token to a private source lets one consumer cancel its own
            // continuation without touching the shared task or other consumers.
            var registration = cancellationToken.Register(() => continuationSpecificCancellationTokenSource.Cancel());

            return baseTask.ContinueWith(previousTask =>
            {
                // Once the continuation runs the caller's token can no longer stop it, so the
                // registration is released instead of living as long as the token.
                registration.Dispose();

                if (onContinue != null)
                {
                    onContinue.Invoke();
                }

                switch (previousTask.Status)
                {
                    case TaskStatus.RanToCompletion:
                        return previousTask.Result;
                    case TaskStatus.Faulted:
                        // Rethrows the run's own exception (stack trace kept), so every awaiting
                        // caller sees the original exception, not an AggregateException.
                        return previousTask.GetAwaiter().GetResult();
                    case TaskStatus.Canceled:
                        continuationSpecificCancellationTokenSource.Cancel();
                        continuationSpecificCancellationTokenSource.Token.ThrowIfCancellationRequested();

                        // If no exception is thrown at least ensure that no uninitialized value is returned:
                        return default(TResult);
                    default:
                        throw new Exception("Illegal state");
                }
            }, continuationSpecificCancellationTokenSource.Token);
        }
	}

    /// <summary>
    /// Takes a list of tasks which have already been started and returns a single task which
    /// when awaited ensures that the passed in task will be evaluated
    /// </summary>
    public class NMTaskCollapser<TResult> : NMTaskCollapser where TResult : class
    {
        public NMTaskCollapser()
        {
        }

        public NMTaskCollapser(string tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Runs a task once for all requesters such that the first requester finishes
        /// </summary>
        public Task<TResult> RunCollapsed(string collapseKey, Func<Task<TResult>> delayedTaskRunnerFunc)
        {
            return RunCollapsed(collapseKey, delayedTaskRunnerFunc, new CancellationToken());
        }

        /// <summary>
        /// Runs a task once for all requesters such that the first requester finishes
        /// </summary>
        public Task<TResult> RunCollapsed(string collapseKey, Func<Task<TResult>> delayedTaskRunnerFunc, CancellationToken cancellationToken)
        {
            return RunCollapsed<TResult>(collapseKey, delayedTaskRunnerFunc, cancellationToken);
        }
    }
}
