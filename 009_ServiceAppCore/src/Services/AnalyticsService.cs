/*
 * Turns the app's analytics calls into events and user properties for an analytics backend.
 * Subclasses supply that backend through the abstract Configure, Log and Set...Property hooks.
 * Screen views, call events and menu opens all go through LogEvent, which passes them to Log and
 * then writes a debug line. Screen views are dropped until StartLoggingScreens has run. That
 * method configures the backend from the environment's analytics flag and only then turns screen
 * logging on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public abstract class AnalyticsService : IAnalyticsService
    {
        private readonly IAppEnvironment appEnvironment;
        private readonly ILogger<AnalyticsService> logger;
        /// <summary>
        /// Stays false until StartLoggingScreens runs, so LogScreen calls made before then are
        /// thrown away, not queued.
        /// </summary>
        private bool screenLogging;

        protected AnalyticsService(ILoggerFactory loggerFactory, IAppEnvironment appEnvironment)
        {
            this.appEnvironment = appEnvironment;
            this.logger = loggerFactory.CreateLogger<AnalyticsService>();
        }

        protected abstract void Configure(bool enabled);

        protected abstract void Log(string eventName, IDictionary<string, string> parameters);

        protected abstract void SetUserIdProperty(string userId);

        protected abstract void SetMachineCountUserProperty(int count);

        protected abstract void SetMachineFilterEnabledUserProperty(bool enabled);

        public void LogScreen(IMvxViewModel viewModel)
        {
            if (!screenLogging)
            {
                return;
            }

            var viewModelClass = viewModel.GetType().ToString();
            var viewModelName = NameOfViewModel(viewModelClass);
            var parameters = new Dictionary<string, string>
            {
                {AnalyticsConstants.Parameters.Screen.Name, viewModelName},
                {AnalyticsConstants.Parameters.Screen.Class, viewModelClass}
            };

            LogEvent(AnalyticsConstants.Events.ScreenView, parameters);
        }

        public void SetUser(User user)
        {
            // The backend gets the hash code of the username, not the name itself, and gets null
            // when no user is given.
            SetUserIdProperty(user?.Username.GetHashCode().ToString());
        }

        public void SetMachineCount(int numberOfMachines)
        {
            SetMachineCountUserProperty(numberOfMachines);
        }

        public void SetMachineFilter(bool enabled)
        {
            SetMachineFilterEnabledUserProperty(enabled);
        }

        public void LogEvent(string eventName, IDictionary<string, string> parameters = null)
        {
            Log(eventName, parameters);
            logger.LogDebug($"Did log event {eventName}");
        }

        public void LogCall(string eventName, ServiceCall call)
        {
            LogEvent(eventName, new Dictionary<string, string>
            {
                {AnalyticsConstants.Parameters.Call.Id, call.CallId}
            });
        }

        public Task StartLoggingScreens()
        {
            // Configure runs before screenLogging is set, so the backend is set up before the
            // first screen view reaches Log.
            Configure(appEnvironment.IsAnalyticsEnabled);
            screenLogging = true;
            return Task.CompletedTask;
        }

        public void LogOpenMenu(string menuItem)
        {
            LogEvent(AnalyticsConstants.Events.Menu.Open, new Dictionary<string, string>
            {
                {AnalyticsConstants.Parameters.Menu.Name, menuItem}
            });
        }

        private static string NameOfViewModel(string className)
        {
            // Keeps the text after the last dot and removes "ViewModel", so
            // "ServiceApp.Core.ViewModels.HomeViewModel" becomes "Home".
            return className.Split('.').Last().Replace("ViewModel", String.Empty);
        }
    }
}
