/*
 * Builds per-call paths under the data and cache roots of FileSystem. The pending media folder
 * lies inside a call's documents folder, so both are keyed by the same call id.
 */
using System.IO;
using System.Linq;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Infrastructure
{
    /// <summary>
    /// Per call: data/ServiceCalls/{callId} holds the draft (draft.json) and, under PendingMedia/{slot},
    /// the media not yet sent; cache/ServiceCalls/{callId} holds downloaded attachments.
    /// </summary>
    public class ServiceCallFileSystem : FileSystem, IServiceCallFileSystem
    {
        private const string ServiceCallsFolder = "ServiceCalls";
        private const string PendingMediaFolder = "PendingMedia";

        public string GetServiceCallCachePath(string serviceCallId) => Path.Combine(GetCachePath(), ServiceCallsFolder, serviceCallId);

        public string GetServiceCallDocumentsPath(string serviceCallId) => Path.Combine(GetDataPath(), ServiceCallsFolder, serviceCallId);

        public string GetServiceCallPendingMediaPath(string serviceCallId) => Path.Combine(GetServiceCallDocumentsPath(serviceCallId), PendingMediaFolder);

        public string[] GetStoredServiceCalls() => GetDirectories(Path.Combine(GetDataPath(), ServiceCallsFolder));

        /// <summary>
        /// Lists each slot folder under PendingMedia and flattens their files into one array; for
        /// example, slot 0 holding a.jpg and slot 1 holding b.mp4 give two paths.
        /// </summary>
        public string[] GetPendingMedia(string serviceCallId) => GetDirectories(GetServiceCallPendingMediaPath(serviceCallId)).SelectMany(GetFiles).ToArray();
    }
}
