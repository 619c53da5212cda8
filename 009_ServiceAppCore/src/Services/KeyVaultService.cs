/*
 * Wraps Xamarin.Essentials SecureStorage behind IKeyVaultService and turns each storage exception
 * into a debug log entry instead of letting it reach the caller. Saving blocks until the async
 * write completes, while the read methods are awaited and report no value when the lookup fails.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.Interfaces;
using Xamarin.Essentials;

namespace ServiceApp.Core.Services
{
    public class KeyVaultService : IKeyVaultService
    {
        private readonly ILogger<KeyVaultService> logger;

        public KeyVaultService(ILogger<KeyVaultService> logger)
        {
            this.logger = logger;
        }

        public void SaveValue(string key, string value)
        {
            try
            {
                // Blocks until the write finishes, so a later read sees the value; a failed save
                // is only logged and is invisible to the caller.
                SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, $"Failed to save with key: {key}");
            }
        }

        public async Task<bool> HasValue(string key)
        {
            var hasValue = false;
            try
            {
                // A lookup that throws leaves hasValue false, so it is treated like a missing key.
                hasValue = await SecureStorage.GetAsync(key) != null;
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, $"Failed to check if value exists for key: {key}");
            }
            return hasValue;
        }

        public async Task<string> GetValue(string key)
        {
            try
            {
                return await SecureStorage.GetAsync(key);
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, $"Failed to get value for key: {key}");
            }
            // Reached only when GetAsync threw, so a null result can mean either a missing key or
            // a failed read.
            return null;
        }

        public void RemoveValue(string key)
        {
            try
            {
                // Any result Remove returns is not used, so removing a missing key looks the same
                // as removing a stored one.
                SecureStorage.Remove(key);
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, $"Failed to remove value for key: {key}");
            }
        }
    }
}
