using System.IO;
using Android.Hosting;
using MvvmCross.Platform;
using QuasaDex.Misc.Core.Alerts;
using Xunit;
using ZendaTra.Core;

namespace ZendaTra.Tests.App
{
    [Collection("Mvx")]
    public class AppStartTests
    {
        [Fact]
        public void FirstStartCopiesTheDatabaseAndCreatesTheDeviceId_SecondStartKeepsBoth()
        {
            using (var run = AppRun.Start(withBackend: false))
            {
                var screen = run.WaitFor("Update failed");
                Assert.Contains("Title: My level controls", screen);
                Assert.Contains("paired_devices_add", screen);
                Assert.Contains("No level controls", screen);
                var databaseFile = Directory.GetFiles(run.DataFolder, "database.db", SearchOption.AllDirectories);
                Assert.Single(databaseFile);
                var deviceId = Mvx.Resolve<ITrackingDataService>().GetDeviceId().Result;
                Assert.True(deviceId.HasValue);

                var writeTime = File.GetLastWriteTimeUtc(databaseFile[0]);
                run.Restart();
                run.WaitFor("Title: My level controls");

                Assert.Equal(writeTime, File.GetLastWriteTimeUtc(databaseFile[0]));
                Assert.Equal(deviceId, Mvx.Resolve<ITrackingDataService>().GetDeviceId().Result);
            }
        }

        [Fact]
        public void AlertOfAViewModelIsShownAndItsButtonAnswersIt()
        {
            using (var run = AppRun.Start(withBackend: true))
            {
                run.WaitFor("Update installed");
                run.Host.Dialog("OK");
                Assert.DoesNotContain("Update installed", run.Screen);

                var answer = Mvx.Resolve<INMAlertService>().ShowConfirmationAlertAsync("Delete?", "Remove it", "Delete", "Cancel");
                run.WaitFor("Delete?");
                run.Host.Dialog("Delete");
                Assert.Equal(QuasaDex.Misc.Core.NMConfirmationAlertResult.Confirmed, answer.Result);
            }
        }
    }
}
