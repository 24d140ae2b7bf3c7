/*
 * Checks that NMTaskCollapser shares one run among concurrent requests for the same key. Three
 * requests are started while a TaskCompletionSource keeps the first run pending, then completing
 * or failing that source must reach all three callers, with the work delegate invoked only once in
 * the success case.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Logging;
using Xunit;

namespace ZendaTra.Tests
{
    [Collection("Mvx")]
    public class TaskCollapserTests
    {
        /// <summary>Starts three requests for one key while the first run is still pending.</summary>
        private static Task<string>[] RunThreeCollapsed(TaskCompletionSource<string> work, Func<int> onRun)
        {
            MvxIoCProvider.Initialize();
            Mvx.LazyConstructAndRegisterSingleton<IQuasaDexLoggingService, QuasaDexLoggingService>();
            var collapser = new NMTaskCollapser<string>("test");
            // ToArray starts all three requests at once; a lazy Select would only start them when
            // later enumerated.
            return Enumerable.Range(0, 3).Select(i => collapser.RunCollapsed("key", () => { onRun(); return work.Task; })).ToArray();
        }

        [Fact]
        public async Task RunCollapsed_ConcurrentRequestsForOneKey_RunOnceAndAllGetTheResult()
        {
            var runs = 0;
            var work = new TaskCompletionSource<string>();
            var callers = RunThreeCollapsed(work, () => ++runs);

            // Completed only after all three requests have joined the pending run.
            work.SetResult("image.png");

            Assert.Equal(new[] { "image.png", "image.png", "image.png" }, await Task.WhenAll(callers));
            Assert.Equal(1, runs);
        }

        [Fact]
        public async Task RunCollapsed_FailingRun_ReachesEveryJoinedCallerWithItsException()
        {
            var work = new TaskCompletionSource<string>();
            // The run count is not checked in this test, so the callback just returns 0.
            var callers = RunThreeCollapsed(work, () => 0);

            work.SetException(new InvalidOperationException("download failed"));

            foreach (var caller in callers)
            {
                // Each joined caller must see the same exception, checked by its message.
                var e = await Assert.ThrowsAsync<InvalidOperationException>(() => caller);
                Assert.Equal("download failed", e.Message);
            }
        }
    }
}
