/*
 * Platform reported by INMDeviceInfoService.Platform: iOS or Droid.
 */
namespace QuasaDex.Misc.Core
{
    public enum NMPlatform
    {
        iOS,
        Droid,
    }
}
