/*
 * End-to-end tests start the app on the headless host, with or without a local backend server.
 * They check the database update, the upload of events held back while the server was unreachable,
 * server-side bottle images with their fallback, and deletion of stored events. Results are read
 * from the printed screen and from services resolved through Mvx. The "Mvx" collection makes xUnit
 * run these tests one after another with the other classes in that collection, because they all
 * share the static resolver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Hosting;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using Newtonsoft.Json.Linq;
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
                // The first start installs the newer database the backend serves, and the
                // assertion reads version "2" back through the data service.
                run.WaitFor("Update installed");
                run.Host.Dialog("OK");
                Assert.Equal("2", Mvx.Resolve<IBottlesInfoDataService>().GetDBVersion());

                // After a restart of the same install, the main screen appears and half a second
                // later no dialog is showing, so the update is not offered twice.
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
                    // This is set before the restart so that the restarted app sends its events to
                    // the local server's eventhub path.
                    Environment.SetEnvironmentVariable("ZENDATRA_EVENT_HUB_BASE_URL", backend.Url + "eventhub/");
                    // Events logged before this moment can only come from the first start, which
                    // ran while no server was listening.
                    var restartedAt = DateTimeOffset.UtcNow;
                    run.Restart();

                    // The first start's device-info event arrives, signed as the Event Hub checks.
                    Func<bool> firstStartEventArrived = () => backend.Events.Any(e => e.Contains("\"MD_Info\"")
                        && JObject.Parse(e).Value<DateTime>("LogDate") < restartedAt.UtcDateTime);
                    var watch = Stopwatch.StartNew();
                    // This polls every 50 ms for up to 10 s. The assertion below checks again, so
                    // a timeout fails the test.
                    while (!firstStartEventArrived() && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.True(firstStartEventArrived());
                }
                finally
                {
                    backend.Stop();
                }
            }
        }

        [Fact]
        public void BottleImagesComeFromTheServer_TheFallbackShowsWhenItIsAway()
        {
            MvxIoCProvider.Initialize();
            var settings = new HostSettings();
            settings.Peripherals.Add(SensorSteps.NewSensor("01"));
            using (var run = AppRun.Start(withBackend: true, settings: settings))
            {
                run.WaitFor("Update installed");
                run.Host.Dialog("OK").Tap("paired_devices_add");
                run.WaitFor("Level control TLC 01");
                run.Host.Tap("Level control TLC 01").Tap("country_select_name").Tap("Germany");
                // The image the backend serves for Germany shows on screen as a 1x1 bitmap.
                run.WaitFor("bitmap=1x1");

                // With the server stopped, France's bottle still shows but with the fallback
                // drawable, which the stub prints as "@bottle_fallback".
                run.Backend.Stop();
                run.Host.Tap("country_select_name").Tap("France");
                run.WaitFor("Butane 13 kg");
                run.WaitFor("@bottle_fallback");
            }
        }

        /// <summary>Deleting stored events skips an id whose event is already gone and still deletes the others.</summary>
        [Fact]
        public void DeletingEventsSkipsAnIdAlreadyRemoved()
        {
            using (var run = AppRun.Start(withBackend: false))
            {
                run.WaitFor("Update failed");
                var events = Mvx.Resolve<ITrackingDataService>();
                var stored = new TrackingEvent(Guid.NewGuid(), "EV_MeasureRefresh", null, DateTime.UtcNow, Guid.NewGuid(), false);
                events.InsertOrReplaceEventWithFailureTimeStamp(stored, DateTime.UtcNow).Wait();

                // The list holds the stored id and a fresh id that matches no event. The delete
                // must not stop at the missing one.
                events.DeleteAllById(new List<Guid> { stored.EventId, Guid.NewGuid() }).Wait();

                Assert.DoesNotContain(events.GetAllEvents().Result, e => e.EventId == stored.EventId);
            }
        }
    }
}
