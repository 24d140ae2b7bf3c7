/*
 * Each test starts the app (on the refused URL unless the backend is needed), dismisses the update
 * dialog, opens drawer items by their menu ids through the Host and reads the printed screen.
 * Beyond navigation, the tests check the language-dependent page URL, links that go to other apps,
 * the hotline list, the About screen's versions and hidden device id, and the statistics switch.
 * That switch must reach FirebaseAnalytics, survive Restart and arrive at the backend as an event.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Hosting;
using Firebase.Analytics;
using MvvmCross.Platform;
using Xunit;
using ZendaTra.Core;

namespace ZendaTra.Tests.App
{
    /// <summary>The screens that need no sensor: drawer, info pages, hotline, about, analytics.</summary>
    [Collection("Mvx")]
    public class InfoScreensTests
    {
        private const string Site = "https://www.levelcontrol-vendor.example/";

        private static AppRun StartPastUpdate(bool withBackend = false, HostSettings settings = null)
        {
            var run = AppRun.Start(withBackend, null, settings);
            // Without a backend the update fails, and with one it installs; either way its dialog
            // is closed with OK before the drawer is used.
            run.WaitFor(withBackend ? "Update installed" : "Update failed");
            run.Host.Dialog("OK");
            return run;
        }

        /// <summary>
        /// Opens the drawer through the home button, then picks the item by its menu id.
        /// </summary>
        private static void Open(AppRun run, string menuItem) => run.Host.Menu("home").Menu(menuItem);

        [Fact]
        public void DrawerItemsShowTheirScreens_UpPopsAndBackReturnsToPairedDevices()
        {
            using (var run = StartPastUpdate())
            {
                Open(run, "NavigationRootViewPrivacyPolicyItem");
                Assert.Contains("url=" + Site + "int/en/home/privacy-policy.html", run.WaitFor("Title: Privacy policy"));
                Open(run, "TbanRootViewFrgAboutThisAppItem");
                run.WaitFor("Title: About this app");
                Open(run, "NavigationRootViewPairedDevicesItem");
                run.WaitFor("Title: My level controls");
                Open(run, "TbanRootViewFrgHotlineItem");
                // Row 0 of the hotline list opens a Service page; home then goes up to the hotline
                // list.
                run.Host.Row(0);
                run.WaitFor("Title: Service");
                run.Host.Menu("home");
                run.WaitFor("Title: Hotline");

                Open(run, "NavigationRootViewInstructionsItem");
                run.WaitFor("Title: Instructions");
                run.Host.Back();
                run.WaitFor("Title: My level controls");
                run.Host.Menu("home");
                // The open drawer marks the current item with "*"; two Backs from here must leave
                // no activity on top.
                Assert.Contains("* My level controls", run.Screen);
                run.Host.Back().Back();
                Assert.Null(run.Host.TopActivity);
            }
        }

        [Fact]
        public void InfoPageFollowsTheDeviceLanguage_AndHandsPhoneMailAndPdfLinksToOtherApps()
        {
            var settings = new HostSettings { Language = "de", Country = "DE" };
            // VIEW is marked unhandled, so a link that only VIEW could open, the PDF, finds no app
            // and shows a toast.
            settings.UnhandledIntentActions.Add("android.intent.action.VIEW");
            using (var run = StartPastUpdate(settings: settings))
            {
                Open(run, "NavigationRootViewInstructionsItem");
                Assert.Contains("url=" + Site + "de/de/service/mireto-service", run.Screen);

                // tel and mailto links are handed out as DIAL and SENDTO intents rather than
                // loaded in the page; the uppercase .PDF still counts as a PDF.
                Assert.Contains("Opened: android.intent.action.DIAL tel:+4930123", run.Host.Link("tel:+4930123").Screen());
                Assert.Contains("Opened: android.intent.action.SENDTO mailto:service@example.com", run.Host.Link("mailto:service@example.com").Screen());
                Assert.Contains("Toast: No app to open PDF files", run.Host.Link(Site + "manual.PDF").Screen());

                // A plain web link loads inside the page, and Back returns to the language page's
                // URL.
                run.Host.Link(Site + "faq.html");
                Assert.Contains("url=" + Site + "faq.html", run.Screen);
                run.Host.Back();
                Assert.Contains("url=" + Site + "de/de/service/mireto-service", run.Screen);
            }
        }

        [Fact]
        public void HotlineListsTheCountries_PickingOneOpensItsPage()
        {
            using (var run = StartPastUpdate())
            {
                Open(run, "TbanRootViewFrgHotlineItem");
                var screen = run.WaitFor("United Kingdom");
                // Danmark at row 3 and a row #15 fix the list's order and show at least 16 rows;
                // row 3 then opens the Danish hotline page.
                Assert.Contains("#3 TextView \"Danmark\"", screen);
                Assert.Contains("#15 TextView", screen);

                run.Host.Row(3);
                Assert.Contains("url=" + Site + "dk/dk/service/mireto-service-hotline.html", run.WaitFor("Title: Service"));
            }
        }

        [Fact]
        public void AboutShowsVersionsAndPairedSensors_ThreeFourFingerTapsShowTheDeviceId()
        {
            using (var run = StartPastUpdate())
            {
                // Put straight into the cache, so About lists a paired sensor (firmware 1.4.2,
                // hardware 3, database 7) without any Bluetooth link.
                var device = new PairedTlcDevice(Guid.NewGuid(), "Kitchen", 50, 5000, 80, 20, 1, MeasurementQuality.Good,
                    SignalStrength.Good, DateTime.UtcNow, "1.4.2", "3", 7, 11000, "SN1", "SYS1");
                Mvx.Resolve<ITlcDeviceDataService>().AddDeviceToCache(device).Wait();

                Open(run, "TbanRootViewFrgAboutThisAppItem");
                var screen = run.WaitFor("Kitchen");
                Assert.Contains("\"App version: 1.0 (1)\"", screen);
                Assert.Contains("\"Bottle database version: 1\"", screen);
                Assert.Contains("\"Level controls\"", screen);
                Assert.Contains("\"Firmware 1.4.2, hardware 3, database 7\"", screen);

                // Two four-finger taps do not reveal anything; the third shows the device id,
                // which must match the tracking service's id.
                run.Host.MultiTouch("fragment_about_this_app_recycler_view", 4).MultiTouch("fragment_about_this_app_recycler_view", 4);
                Assert.DoesNotContain("Device ID", run.Screen);
                run.Host.MultiTouch("fragment_about_this_app_recycler_view", 4);
                var deviceId = Mvx.Resolve<ITrackingDataService>().GetDeviceId().Result.Value;
                Assert.Contains(deviceId.ToString(), run.WaitFor("Device ID"));
            }
        }

        [Fact]
        public void StatisticsSwitchTurnsCollectionOffAndOn_IsKeptAcrossStartsAndTracked()
        {
            using (var run = StartPastUpdate(withBackend: true))
            {
                Open(run, "TbanRootViewFrgAboutThisAppItem");
                run.WaitFor("\"Send usage statistics\" [x]");
                // Switching off disables Firebase collection at once and must send an
                // EV_TrackingStatistics event containing "off".
                run.Host.Switch("about_this_app_row_switch", false);
                Assert.False(FirebaseAnalytics.IsCollectionEnabled);
                WaitForEvent(run, "off");

                run.Restart();
                // Checked right after Restart, before any screen is opened, so the kept off state
                // is applied at start.
                Assert.False(FirebaseAnalytics.IsCollectionEnabled);
                Open(run, "TbanRootViewFrgAboutThisAppItem");
                run.WaitFor("\"Send usage statistics\" [ ]");
                run.Host.Switch("about_this_app_row_switch", true);
                Assert.True(FirebaseAnalytics.IsCollectionEnabled);
                WaitForEvent(run, "on");
            }
        }

        /// <summary>
        /// Polls the backend's received events for up to 10 s; on failure the message lists every
        /// event received.
        /// </summary>
        private static void WaitForEvent(AppRun run, string state)
        {
            var watch = Stopwatch.StartNew();
            Func<bool> sent = () => run.Backend.Events.Any(e => e.Contains("EV_TrackingStatistics") && e.Contains(state));
            while (!sent() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            Assert.True(sent(), string.Join("\n", run.Backend.Events));
        }

        [Fact]
        public void EachScreenLogsItsViewOnlyWhileStatisticsAreOn()
        {
            using (var run = StartPastUpdate())
            {
                Open(run, "TbanRootViewFrgHotlineItem");
                // A screen view is logged as nm_screen_view with the view model's name.
                Assert.EndsWith("nm_screen_view screen_name=HotlineSelectCountryViewModel", FirebaseAnalytics.LoggedEvents.Last());
                Open(run, "TbanRootViewFrgAboutThisAppItem");
                Assert.EndsWith("screen_name=AboutThisAppViewModel", FirebaseAnalytics.LoggedEvents.Last());

                run.Host.Switch("about_this_app_row_switch", false);
                // With statistics off, opening two more screens must log nothing new.
                var count = FirebaseAnalytics.LoggedEvents.Count;
                Open(run, "NavigationRootViewInstructionsItem");
                Open(run, "NavigationRootViewPairedDevicesItem");
                Assert.Equal(count, FirebaseAnalytics.LoggedEvents.Count);
            }
        }
    }
}
