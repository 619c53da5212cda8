namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Per call folders for cache, documents and media not yet sent.
    /// </summary>
    public interface IServiceCallFileSystem : IFileSystem
    {
        string GetServiceCallCachePath(string serviceCallId);
        string GetServiceCallDocumentsPath(string serviceCallId);

        /// <summary>
        /// Returns the media path for unsent images,
        /// is being cleaned up in the SplashViewModel
        /// </summary>
        string GetServiceCallPendingMediaPath(string serviceCallId);

        /// <summary>
        /// Returns all CallIds for which there is a cache present.
        /// This can possibly contain orphans because they are not getting deleted but rather just their call state changes.
        /// </summary>
        string[] GetStoredServiceCalls();

        /// <summary>
        /// Files waiting for upload for one call.
        /// </summary>
        string[] GetPendingMedia(string serviceCallId);
    }
}
