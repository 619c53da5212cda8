namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Persistent key and value settings, keyed by Constants.Settings.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Determine if a value with a certain key exists
        /// </summary>
        bool ContainsKey(string key);

        /// <summary>
        /// Stores a value under the given key
        /// </summary>
        void Store<T>(string key, T value);

        /// <summary>
        /// Reads the value stored under key as type T.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// Removes a key and its value from the configuration
        /// </summary>
        void Delete(string key);
    }
}
