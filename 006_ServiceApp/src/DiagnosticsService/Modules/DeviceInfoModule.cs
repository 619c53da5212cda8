/*
 * Captures a snapshot of machine, user, OS and process facts from Environment as string pairs,
 * which GetResult hands back for the JSON report.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace DiagnosticsService.Modules
{
    public class DeviceInfoModule : IDiagnosticModule
    {
        /// <summary>
        /// Stays null until Execute runs, so GetResult returns null before then; each Execute
        /// replaces it with a fresh snapshot.
        /// </summary>
        private Dictionary<string, string> _info;

        public string Name => "DeviceInfo";

        public void Execute()
        {
            _info = new Dictionary<string, string>
            {
                { "MachineName", Environment.MachineName },
                { "UserName", Environment.UserName },
                { "Domain", Environment.UserDomainName },
                { "OSVersion", Environment.OSVersion.ToString() },
                { "64bit OS", Environment.Is64BitOperatingSystem.ToString() },
                { "64bit Process", Environment.Is64BitProcess.ToString() },
                { "ProcessorCount", Environment.ProcessorCount.ToString() },
                { "SystemDirectory", Environment.SystemDirectory },
                { "CurrentDirectory", Environment.CurrentDirectory }
            };
        }

        public object GetResult() => _info;
    }
}
