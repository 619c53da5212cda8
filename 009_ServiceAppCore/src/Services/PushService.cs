/*
 * Registers and unregisters this device's push token with the backend. Callers start or stop
 * platform registration through the platform push service. The platform later reports a token in a
 * DeviceTokenReceivedMessage, and the subscription handler forwards it to the matching backend
 * endpoint. This happens only while a refresh token is stored in the key vault.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Enums;
using System;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class PushService : IPushService
    {
        private readonly ILogger<PushService> logger;
        private readonly IApiClient apiClient;
        private readonly IKeyVaultService keyVaultService;
        private readonly IPlatformPushService platformPushService;
        /// <summary>
        /// Kept for the object's lifetime because MvvmCross messenger subscriptions are weak by
        /// default and end once the token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken deviceTokenReceivedToken;

        public PushService(
            ILogger<PushService> logger,
            IMvxMessenger messenger,
            IApiClient apiClient,
            IKeyVaultService keyVaultService,
            IPlatformPushService platformPushService)
        {
            this.logger = logger;
            this.apiClient = apiClient;
            this.keyVaultService = keyVaultService;
            this.platformPushService = platformPushService;

            deviceTokenReceivedToken = messenger.Subscribe<DeviceTokenReceivedMessage>((message) =>
            {
                // The handler does not wait for the backend call, so the messenger continues at
                // once.
                DeviceTokenReceived(message).ConfigureAwait(false);
            });
        }

        public Task RegisterForPushNotifications()
        {
            return platformPushService.RegisterForPushNotifications();
        }

        public Task UnregisterForPushNotifications()
        {
            return platformPushService.UnregisterForPushNotifications();
        }

        private async Task Register(string pushToken, PushMessageServiceType pushMessageServiceType)
        {
            var request = new RegisterDeviceRequest
            {
                DeviceToken = pushToken,
                ServiceType = pushMessageServiceType
            };

            try
            {
                // Failures are logged and swallowed, so a rejected registration never reaches the
                // messenger handler.
                await apiClient.PostRequestAuthenticated<object, RegisterDeviceRequest>("/servicecall/registerforpushnotification", request);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Registering device for push notifications failed.");
            }
        }

        private async Task Unregister(string token, PushMessageServiceType type)
        {
            // Unregistering reuses the register request shape with the same token and service
            // type.
            var request = new RegisterDeviceRequest
            {
                DeviceToken = token,
                ServiceType = type,
            };

            try
            {
                await apiClient.PostRequestAuthenticated<object, RegisterDeviceRequest>("/servicecall/unregisterforpushnotification", request);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Unregistering device for push notifications failed.");
            }
        }

        private async Task DeviceTokenReceived(DeviceTokenReceivedMessage message)
        {
            // A token received while no refresh token is stored is dropped, and nothing here
            // retries it later.
            if (!await keyVaultService.HasValue("OAuthRefreshToken"))
            {
                return;
            }

            // The message's Unregister flag decides which endpoint is called.
            if (message.Unregister)
            {
                await Unregister(message.DeviceToken, message.ServiceType);
            }
            else
            {
                await Register(message.DeviceToken, message.ServiceType);
            }
        }
    }
}
