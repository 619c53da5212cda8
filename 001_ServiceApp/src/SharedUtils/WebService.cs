using System;
using System.Threading;
using Unosquare.Labs.EmbedIO;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Common;
using System.Linq;
using System.Net;
using System.IO;
using TALVONIA.OpcodesResultData;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace SharedUtils
{
	/// <summary>
	/// Single static HTTP server that serves a local folder to the connected service module; only
	/// one instance is tracked.
	/// </summary>
	public static class WebService
	{

		private static CancellationTokenSource _cts;
		private static WebServer _webServer;

        /// <summary>
        /// Starts the web service.
        /// </summary>
        /// <param name="localFolderPath">Local folder path.</param>
        /// <param name="connectedIPAddress">Device module base IP Address.</param>
		public static string StartWebService(string localFolderPath, string connectedIPAddress)
		{
			// Returns null when the folder is missing so callers treat the server as not started.
			if (!Directory.Exists(localFolderPath))
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("WebService::StartWebService, File not found : " );
				return null;
			}

			// The server binds to the phone address chosen to be nearest the module's address.
			string ipAddress = GetIpAddress(connectedIPAddress);
			if (string.IsNullOrEmpty(ipAddress))
			{
				return null;
			}

			// Port 8000 is fixed; the returned URL is what the module fetches files from. A server
			// still running from an earlier update holds the port, so it is stopped first.
			StopWebService();
			var url = "http://" + ipAddress + ":8000/";
			AppFactory.Resolve<ILoggerService>().LogInfo("WebService::StartWebService, URL : " + url);

			try
			{
				_webServer = WebServer.Create(url)
				   .EnableCors()
				   .WithLocalSession()
				   .WithStaticFolderAt(localFolderPath);

				_cts = new CancellationTokenSource();
				// Not awaited: the server keeps running in the background until the token is
				// cancelled.
				_webServer.RunAsync(_cts.Token);
				return url;
			}
			catch(Exception ex)
			{
                AppFactory.Resolve<ILoggerService>().LogError("WebService::StartWebService, Exception in initiating web service  : ", ex);
                // Releases partial state if creation or start failed.
                _cts?.Cancel();
                _webServer?.Dispose();
            }
            return null;
		}

        /// <summary>
        /// Stops the web service.
        /// </summary>
		public static void StopWebService()
		{
			_cts?.Cancel();
            _webServer?.Dispose();
            AppFactory.Resolve<ILoggerService>().LogInfo("WebService::StopWebService(),  webservice stopped");
		}

        private static string GetIpAddress(string connectedIPAddress)
		{
			return GetServiceModuleIPAddress(connectedIPAddress);
		}

        /// <summary>
        /// Gets the service module IP address.
        /// </summary>
        /// <returns>The service module IP address.</returns>
        /// <param name="address">Address.</param>
		private static string GetServiceModuleIPAddress(string address)
		{
			var host = Dns.GetHostName();
			string ipAddress = "";
			// Only IPv4 addresses are considered; the nearest-address comparison below assumes
			// four dotted parts.
			string[] enumerable = Dns.GetHostAddresses(host).Where(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(x => x.ToString()).ToArray<string>();
			if (enumerable != null && enumerable.Length > 0)
			{
				if (enumerable.Count() > 1)
				{
                    // With several local addresses, the one numerically closest to the module's
                    // address is chosen.
                    ipAddress = GetServiceModuleConnectedIP(address, enumerable);
				}
				else
				{
					ipAddress = enumerable[0];
				}
				AppFactory.Resolve<ILoggerService>().LogInfo("WebService :: device IP address : " + ipAddress);
			}

			return ipAddress;
		}

        /// <summary>
        /// Gets the service module IP address to be used for iOS
        /// </summary>
        /// <returns>The service module IP address for iOS.</returns>
        private static string GetServiceModuleIPAddress_iOS()
        {
            string ipAddress = "";
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in networkInterfaces)
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // Found a network interface.Now find its IP address.
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        // We only want the IPv4 address.
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            AppFactory.Resolve<ILoggerService>().LogInfo("WebService::GetIPAddress_iOS(),  device IP address : " + ip.Address.ToString());
                            ipAddress = ip.Address.ToString();
                            return ipAddress;
                        }
                    }
                }
            }
            return ipAddress;
        }

        /// <summary>
        /// Gets the device service module connected IP address.
        /// </summary>
        /// <returns>The service module connected IP.</returns>
        /// <param name="receivedIP">Received Service Box IP.</param>
        /// <param name="IPList">IP list.</param>
        private static string GetServiceModuleConnectedIP(string receivedIP, string[] IPList)
        {
            // Returns null with no module address to compare against, which stops the server from
            // starting.
            if (string.IsNullOrEmpty(receivedIP) || IPList == null)
            {
                AppFactory.Resolve<ILoggerService>().LogError("Cannot identify the service module connected IP address : IPList or receivedIP is empty!!!", null);
                return null;
            }

            var deviceIPLongValue = IPAddressToLongValue(receivedIP);
            var selectedDiffIP = string.Empty;
            double difference = 0;
            foreach (var item in IPList)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("IPAddress :: " + item);
                var currentIPLongValue = IPAddressToLongValue(item);

                // Absolute distance between the two addresses as 32-bit numbers.
                var gap = deviceIPLongValue >= currentIPLongValue ? (deviceIPLongValue - currentIPLongValue) : (currentIPLongValue - deviceIPLongValue);
                // The first address seeds the current best distance.
                if (string.IsNullOrEmpty(selectedDiffIP))
                {
                    difference = gap;
                    selectedDiffIP = item;
                }

                // With ">=" a later address at an equal distance replaces the earlier one.
                if (difference >= gap)
                {
                    difference = gap;
                    selectedDiffIP = item;
                }
            }
            return selectedDiffIP;
        }

        private static long IPAddressToLongValue(string IPAddress)
        {
            double num = 0;

            if (!string.IsNullOrEmpty(IPAddress))
            {
                var IPArray = IPAddress.Split(new char[] { '.' });
                for (int i = IPArray.Length - 1; i >= 0; i--)
                {
                    // Part i is weighted by 256^(3-i); int.Parse throws on a non-numeric part.
                    num += ((int.Parse(IPArray[i]) % 256) * Math.Pow(256, (3 - i)));
                }
            }
            return (long)num;
        }
    }
}
