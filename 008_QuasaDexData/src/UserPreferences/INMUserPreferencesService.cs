namespace QuasaDex.Data.Core.UserPreferences
{
    /// <summary>
    /// Plain key-value preferences of the app.
    /// </summary>
    public interface INMUserPreferencesService
    {
        /// <summary>
        /// The stored value, or false when the key is absent.
        /// </summary>
        bool GetBool(string key);

        /// <summary>
        /// The stored value, or defaultValue when the key is absent.
        /// </summary>
        bool GetBool(string key, bool defaultValue);

        void PutBool(string key, bool value);
    }
}
