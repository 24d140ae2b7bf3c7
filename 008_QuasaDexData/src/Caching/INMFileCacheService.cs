namespace QuasaDex.Data.Core.Caching
{
    /// <summary>
    /// Maps cache keys to file paths, kept across starts of the app.
    /// </summary>
    public interface INMFileCacheService
    {
        bool TryGetObject(string key, out string value);
        void PutObject(string key, string value);
        bool TryRemoveObject(string key);
    }
}
