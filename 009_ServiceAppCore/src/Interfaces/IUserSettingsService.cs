namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Settings kept per user.
    /// </summary>
    public interface IUserSettingsService
    {
        bool ContainsKey(string key);
        T Get<T>(string key);
        void Store<T>(string key, T value);
        void Delete(string key);
    }
}
