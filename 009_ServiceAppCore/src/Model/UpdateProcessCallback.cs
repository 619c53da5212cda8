/*
 * Receives progress reports from setting-file and firmware transfers and writes a percentage
 * string into the UpdateProgressViewModel passed to the constructor. It also keeps the latest
 * setting-file state and the latest firmware result in public fields for the caller to read. The
 * firmware percentage depends on the view model's FirmwareFileSize.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.ViewModel.DiagSequence;
using TALVONIA;
using TALVONIA.OpcodesResultData;

namespace ServiceApp.Core.Model
{
    public class UpdateProcessCallback : ISettingFileProgress, IHttpFirmwareDownloadProgress
    {
        /// <summary>
        /// Serializes setting-file reports only; the firmware Report does not take this lock.
        /// </summary>
        readonly object theLock = new object();

        private UpdateProgressViewModel _progressUpdateVM;

        public SFDownloadState SFDownloadState;

        public int FirmFileDownloadResult;

        public UpdateProcessCallback(UpdateProgressViewModel viewModel)
        {
           _progressUpdateVM = viewModel;

        }

        public void Report(SettingFileProgressArgs value)
        {
            lock (theLock)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("Complete Percent -" + (value.Completion) + " : EllapsedTime -" + value.EllapsedTime + " : State -" + value.State + " : Status -" + value.Status);
             
                // Completion is shown as text with " %" appended, so 42 becomes "42 %".
                _progressUpdateVM.ProgressPercentage = value.Completion.ToString() + " %";
                // Only the latest state is kept; each report overwrites the previous one.
                SFDownloadState = value.State;
            }
        }


        public void Report(HttpFirmwareDownloadProgressArgs value)
        {
            
            int percentageofload = (int)((value.BytesWritten / _progressUpdateVM.FirmwareFileSize) * 100);
            AppFactory.Resolve<ILoggerService>().LogInfo("BytesWritten = " + value.BytesWritten + "DownloadCompleteOffest = " + value.DownloadCompleteOffest + " : EpochTimeCmdReceived = " + value.EpochTimeCmdReceived + " : InstallationCompleteOffset = " + value.InstallationCompleteOffset + " : Result = " + value.Result + " : CompletePercent = "+ percentageofload );

            _progressUpdateVM.ProgressPercentage = percentageofload.ToString() + " %";
            // Result is stored as its integer value, so readers compare against the numeric values
            // of its type.
            FirmFileDownloadResult =(int)value.Result;

        }

    }
}
