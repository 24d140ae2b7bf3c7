/*
 * Form factor reported by INMDeviceInfoService.FormFactor: Phone or Tablet.
 */
namespace QuasaDex.Misc.Core
{
    public enum NMFormFactor
    {
        Phone,
        Tablet,
    }
}
