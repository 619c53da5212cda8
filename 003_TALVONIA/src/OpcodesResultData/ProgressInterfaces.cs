namespace TALVONIA.OpcodesResultData
{
    /// <summary>
    /// Receives the progress of a setting-file download.
    /// </summary>
    public interface ISettingFileProgress
    {
        void Report(SettingFileProgressArgs value);
    }

    /// <summary>
    /// Receives the progress of a firmware download over HTTP.
    /// </summary>
    public interface IHttpFirmwareDownloadProgress
    {
        void Report(HttpFirmwareDownloadProgressArgs value);
    }
}
