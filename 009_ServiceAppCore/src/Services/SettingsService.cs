/*
 * Thin adapter over Acr.Settings ISettings that passes keys straight through. Get supplies
 * default(T) as the fallback, so a missing key yields, for example, false for bool or null for
 * string.
 */
using System;
using System.Collections.Generic;
using Acr.Settings;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly ISettings settings;

        public SettingsService(ISettings settings)
        {
            this.settings = settings;
        }

        public bool ContainsKey(string key)
        {
            return settings.Contains(key);
        }

        public void Store<T>(string key, T value)
        {
            settings.Set<T>(key, value);
        }
        public T Get<T>(string key)
        {
            return settings.Get<T>(key, default(T));
        }

        public void Delete(string key)
        {
            settings.Remove(key);
        }
    }
}
