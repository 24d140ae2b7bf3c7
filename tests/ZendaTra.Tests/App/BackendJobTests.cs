using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MvvmCross.Platform;
using Xunit;
using ZendaTra.Backend;
using ZendaTra.Core;

namespace ZendaTra.Tests.App
{
    [Collection("Mvx")]
    public class BackendJobTests
    {
        [Fact]
        public void NewerDatabaseIsInstalledOncePerInstall()
        {
            using (var run = AppRun.Start(withBackend: true))
            {
                run.WaitFor("Update installed");
                run.Host.Dialog("OK");
                Assert.Equal("2", Mvx.Resolve<IBottlesInfoDataService>().GetDBVersion());

                run.Restart();
                run.WaitFor("Title: My level controls");
                run.Host.Wait(500);
                Assert.DoesNotContain("Dialog:", run.Screen);
            }
        }

        [Fact]
        public void EventsMadeWhileTheServerIsAwayAreSentOnALaterStart()
        {
            using (var run = AppRun.Start(withBackend: false))
            {
                run.WaitFor("Update failed");
                var backend = new BackendServer();
                backend.Start(0);
                try
                {
                    Environment.SetEnvironmentVariable("ZENDATRA_EVENT_HUB_BASE_URL", backend.Url + "eventhub/");
                    run.Restart();

                    // Both starts' device-info events arrive, signed as the Event Hub checks.
                    var watch = Stopwatch.StartNew();
                    while (backend.Events.Count(e => e.Contains("\"MD_Info\"")) < 2 && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.Equal(2, backend.Events.Count(e => e.Contains("\"MD_Info\"")));
                }
                finally
                {
                    backend.Stop();
                }
            }
        }
    }
}
