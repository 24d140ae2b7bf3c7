using MvvmCross.Platform;

namespace QuasaDex.Resources.Core
{
    /// <summary>
    /// Static access to the app's string resources through the registered INMResourcesService.
    /// </summary>
    public static class NMResources
    {
        public static string GetString(string key)
        {
            return Mvx.Resolve<INMResourcesService>().GetString(key);
        }
    }
}
