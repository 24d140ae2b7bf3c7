/*
 * Starts the app with no backend: the first launch ends at a failed update yet shows the empty
 * paired-devices screen, copies database.db once and creates a device id. A second launch on the
 * same folder must keep both.
 */
using System.IO;
using MvvmCross.Platform;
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

                // An unchanged write time shows that the second start did not copy the database
                // again.
                Assert.Equal(writeTime, File.GetLastWriteTimeUtc(databaseFile[0]));
                Assert.Equal(deviceId, Mvx.Resolve<ITrackingDataService>().GetDeviceId().Result);
            }
        }
    }
}
