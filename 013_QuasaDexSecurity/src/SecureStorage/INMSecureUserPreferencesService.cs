namespace QuasaDex.Security.Core.SecureStorage
{
    /// <summary>
    /// String preferences kept in the platform's protected storage.
    /// </summary>
    public interface INMSecureUserPreferencesService
    {
        /// <summary>
        /// The stored value, or null when the key is absent.
        /// </summary>
        string GetString(string key);

        void PutString(string key, string value);

        void Remove(string key);
    }
}
