using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Services
{
    /// <summary>
    /// Prefixes every key with a user name so each user on the device keeps separate settings.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IUserService userService;
        private readonly ISettingsService settingsService;

        public UserSettingsService(IUserService userService, ISettingsService settingsService)
        {
            this.userService = userService;
            this.settingsService = settingsService;
        }

        public bool ContainsKey(string key)
        {
            // Get the user dependent key i.e. key_username
            var userDependentKey = GetUserDependentKey(key);
            return settingsService.ContainsKey(userDependentKey);
        }

        public T Get<T>(string key)
        {
            // Get the user dependent key i.e. key_username
            var userDependentKey = GetUserDependentKey(key);
            return settingsService.Get<T>(userDependentKey);
        }

        public void Store<T>(string key, T value)
        {
            // Get the user dependent key i.e. key_username
            var userDependentKey = GetUserDependentKey(key);
            settingsService.Store(userDependentKey, value);
        }

        public void Delete(string key)
        {
            // Get the user dependent key i.e. key_username
            var userDependentKey = GetUserDependentKey(key);
            settingsService.Delete(userDependentKey);
        }

        /// <summary>
        /// Return the user dependent key, e.g. key_username. Username of current user will be used if logged in. 
        /// If not logged in the username of the last logged in user.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetUserDependentKey(string key)
        {
            // Prefers the signed-in user, then the last stored name, then "Unknown". For key
            // "Theme" and user "jdoe" this gives "Theme_jdoe". Values stored while signed out land
            // under the last user's key, or under "Unknown" if none was ever stored.
            var userName = userService.GetUserName() ?? userService.GetLastLoggedInUserName();
            return $"{key}_{userName}";
        }
    }
}
