namespace QuasaDex.Resources.Core
{
    /// <summary>
    /// Reads the app's string resources; the platform plugin registers it.
    /// </summary>
    public interface INMResourcesService
    {
        string GetString(string key);
    }
}
