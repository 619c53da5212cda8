/*
 * Stands in for the nucleus board helper so the app can run without hardware: every operation
 * waits a fixed delay and then returns a canned success result instead of talking to a board. The
 * class keeps no state between calls, so its methods can be called in any order and any number of
 * times. Arguments only shape log lines; they never change what is returned. Logging goes through
 * the ILoggerService resolved from AppFactory on each call.
 */
using TALVONIA;
using TALVONIA.OpcodesResultData;
using ProgramAgentLib;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;

namespace ServiceModuleLibrary
{
    /// <summary>
    /// Has no fields besides the log tag, so every instance behaves the same and none needs setup
    /// before use.
    /// </summary>
    internal class MockNucleusHelper : INucleusHelper, IServiceModHelper
    {
        #region Constructor

        public MockNucleusHelper()
        {
        }

        /// <summary>
        /// Prefix that SimulatorLog puts in front of messages; the other mock helpers use the same
        /// value.
        /// </summary>
        const string _tag = "MockServiceLib";

		#endregion

		#region NucleusHelper implementations

		/// <summary>
		/// Ignores all three arguments and answers after 5 seconds, the longest delay in this
		/// class. Name and release number come from localization resources. The revision is a fresh
		/// RandomBytes array, so two calls almost never return the same revision.
		/// </summary>
		public async Task<ProjectData> GetProjectData(byte targetVal, string borderIndexVal, string projectIndexVal)
		{
			await Task.Delay(5000);
			ProjectData projectData = new ProjectData
			{
				ProjectName = LocalizationResource.DemoMode,
				ProjectReleaseNumber = LocalizationResource.DemoLabelText,
                ProjectReleaseRevision = RandomBytes()
			};
			return projectData;
		}

		/// <summary>
		/// Writes one info line as "MockServiceLib : message".
		/// </summary>
		private void SimulatorLog(string message)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo(_tag + " : " + message);
        }

        /// <summary>
        /// Holds no resources, so disposing only logs and can safely be repeated.
        /// </summary>
        public void Dispose()
        {
            SimulatorLog("MockNucleusHelper:Dispose function");
        }

        /// <summary>
        /// Returns a new 10-byte array filled by System.Random; MockRevealHelper's version returns
        /// 15 bytes.
        /// </summary>
        public byte[] RandomBytes()
        {
            var rnd = new Random();
            byte[] data = new byte[10];
            rnd.NextBytes(data);
            return data;
        }

        /// <summary>
        /// Completes after 500 ms without opening settingFilePath or calling the progress object,
        /// so callers see an instant download.
        /// </summary>
        public async Task SettingFileDownload(ISettingFileProgress settingFileProgressObj, string settingFilePath, byte target, int timeout = 2000)
        {
            await Task.Delay(500);
            return;
        }

        /// <summary>
        /// Logs directly rather than through SimulatorLog, so this line carries no tag prefix.
        /// </summary>
        public void StopSettingFileDownload(byte target)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("MockNucleusHelper:StopSettingFileDownload function");
        }

        /// <summary>
        /// Waits 500 ms and returns; the stream is not read, so its position stays where the caller
        /// left it.
        /// </summary>
        public async Task FirmwareDownload(IPAEngineProgress engineProgressObj, Stream flashingFileStream, byte target)
        {
            await Task.Delay(500);
            return;
        }

        /// <summary>
        /// Waits one second whatever the URL, CRC or payload size.
        /// </summary>
        public async Task FirmwareDownloadViaHTTP(IHttpFirmwareDownloadProgress engineProgressObj, string url, uint CRC, byte target, EraseTypes errorType, uint startAddress, int payloadSize = 0x100)
        {
            await Task.Delay(1000);
            return;
        }

        public async Task CancelFirmwareDownloadViaHTTP(byte target)
        {
            await Task.Delay(1000);
        }

        public async Task ResumeApplianceFirmwareUpdate(IHttpFirmwareDownloadProgress engineProgressObj)
        {
            await Task.Delay(1000);
        }

        /// <summary>
        /// Returns the same fixed model and serial number, message id "1", zero boards and READY
        /// after one second, whatever target is passed.
        /// </summary>
        public async Task<ApplianceData> GetApplianceData(byte target, int timeout = 2000)
        {
            await Task.Delay(1000);
            ApplianceData applianceData = new ApplianceData
            {
                ApplianceModelNumber = "769991542923",
                ApplianceSerialNumber = "5487956D3M0",
                MessageId = "1",
                NumberOfBoards = 0,
                RequestResult = TALVONIA.Reveal.RequestDataResult.READY
            };
            return applianceData;
        }

        /// <summary>
        /// Always reports success after 2 seconds; nothing is stored, so a later GetApplianceData
        /// still returns the fixed values.
        /// </summary>
        public async Task<bool> SetApplianceData(byte target, string modelNumber, string serialNumber, byte numberOfBoards, int timeout = 2000, bool autoStore = true)
        {
            await Task.Delay(2000);
            return true;
        }

        /// <summary>
        /// This method is used to enable PC control.
        /// </summary>
        /// <param name="target">Target Id</param>
        /// <returns>True if success</returns>
        public async Task<bool> EnablePCControl(byte target)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("EnablingPCControl - Target : " + target);
            await Task.Delay(2000);
            // The ack is built here with READY, so the check below always takes the true branch.
            var response = new RevealAck
            {
                RequestResult = TALVONIA.Reveal.RequestDataResult.READY
            };
            AppFactory.Resolve<ILoggerService>().LogInfo("EnablePCControl Response - RequestStatus : " + response.RequestResult);
            if (response.RequestResult == TALVONIA.Reveal.RequestDataResult.READY)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> DisablePCControl(byte target)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("DisablePCControl - Target : " + target);
            await Task.Delay(2000);
            // Same pattern as EnablePCControl: the locally built READY ack means the result is
            // always true.
            var response = new RevealAck
            {
                RequestResult = TALVONIA.Reveal.RequestDataResult.READY
            };
            AppFactory.Resolve<ILoggerService>().LogInfo("DisablePCControl Response - RequestStatus : " + response.RequestResult);
            if (response.RequestResult == TALVONIA.Reveal.RequestDataResult.READY)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method is used to set load.
        /// </summary>
        /// <param name="target">Target Id</param>
        /// <param name="loadId">Load Id</param>
        /// <param name="loadData">Load Data</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Service lib Response</returns>
        public async Task<ServiceLibResponseData> SetLoad(byte target, byte loadId, byte[] loadData, int timeout = 2000)
        {
            // Decodes loadData as UTF-8 only for this log line; a null loadData throws here when
            // its Length is read, before any response is built.
            AppFactory.Resolve<ILoggerService>().LogInfo("Calling SetLoad - Target : " + target + " LoadId : " + loadId + " LoadData : " + System.Text.Encoding.UTF8.GetString(loadData, 0, loadData.Length) + " Timeout : " + timeout);
            // Api and OpCode are set to 0x01 whatever loadId was sent; the payload is one zero
            // byte and IsFeedback is false.
            ServiceLibResponseData ServiceLibResponse = new ServiceLibResponseData();
            ServiceLibResponse.Api = 0x01;
            ServiceLibResponse.OpCode = 0x01;
            ServiceLibResponse.IsFeedback = false;
            ServiceLibResponse.IsResponseSuccess = true;
            ServiceLibResponse.PayLoads = new byte[1];
            await Task.Delay(1000);
            AppFactory.Resolve<ILoggerService>().LogInfo("SetLoad Response - RequestStatus : " + ServiceLibResponse.IsResponseSuccess.ToString());
            return ServiceLibResponse;
        }

        /// <summary>
        /// This method is used to request specific variable value from the connected board.
        /// </summary>
        /// <param name="target">target Id</param>
        /// <param name="variableId">variableId</param>
        /// <param name="dataType">VariableDataTypes</param>
        /// <param name="offSet">offSet Value</param>
        /// <param name="isLittleEndian">isLittleEndian value</param>
        /// <param name="timeout">timeout value</param>
        /// <returns>Specific variable response</returns>
        public async Task<NucleusSpecificVariableResponse> RequestSpecificVariable(byte target, byte variableId, VariableDataTypes dataType, int offSet, bool isLittleEndian = true, int timeout = 2000)
        {
            // All parameters are logged, but the response below never depends on them.
            AppFactory.Resolve<ILoggerService>().LogInfo("Calling RequestSpecificVariable - Target : " + target + " VariableId : " + variableId +
                " Datatype : " + dataType + " Offset : " + offSet + " IsLittleEndian : " + isLittleEndian + " Timeout : " + timeout);

            NucleusSpecificVariableResponse specificVariable = new NucleusSpecificVariableResponse();
            specificVariable.Bytes = new byte[1];
            specificVariable.DataSize = 1;
            specificVariable.Index = 1;
            // Reports little-endian even when the caller passed isLittleEndian false.
            specificVariable.IsLittleEndian = true;
            specificVariable.MessageId = "Demo Value";
            specificVariable.Offset = 1;
            specificVariable.Value = "Demo";
            await Task.Delay(1000);
            return specificVariable;
        }
        #endregion
    }
}
