/*
 * Provides lazily created, shared instances of the model, region and service-module firmware
 * downloaders. Each getter builds its downloader on the first call and returns that same instance
 * on every later call. The three instances live in static fields for the lifetime of the process.
 */
using ServiceApp.Core.Interface;

namespace ServiceApp.Core.Controller.Downloads
{
    public static class DownloadFactory
    {
        /// <summary>
        /// Cached instances. Each one stays null until its getter is first called.
        /// </summary>
        private static IModelDownloader _modelDownloader;
        private static IRegionDownloader _regionDownloader;
        private static ISMFirmwareDownloader _smFirmwareDownloader;

        /// <summary>
        /// Returns Instance of Model Downloader
        /// </summary>
        /// <returns></returns>
        public static IModelDownloader GetModelInstance()
        {
            if (_modelDownloader == null)
            {
                _modelDownloader = new ModelDownloader();
            }
            return _modelDownloader;
        }

        /// <summary>
        /// Returns Instance of Region Downloader
        /// </summary>
        /// <returns></returns>
        public static IRegionDownloader GetRegionInstance()
        {
            if (_regionDownloader == null)
            {
                _regionDownloader = new RegionDownloader();
            }
            return _regionDownloader;
        }

        public static ISMFirmwareDownloader GetSMFirmwareDownloader()
        {
            if (_smFirmwareDownloader == null)
            {
                _smFirmwareDownloader = new SMFirmwareDownloader();
            }
            return _smFirmwareDownloader;
        }
    }
}
