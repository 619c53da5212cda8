using System;
using System.Threading.Tasks;
using ZalreLin;
using TALVONIA;
using ProgramAgentLib;
using TALVONIA.Reveal;
using TALVONIA.OpcodesResultData;
using ZalreLin.Common;
using ZalreLin.Packets;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System.IO;
using System.Text;
namespace ServiceModuleLibrary
{
    /// <summary>
    /// File contains TALVONIA handler calls for
    /// Nucleus connected to ServiceBox
    /// </summary>
    class NucleusHelper: INucleusHelper, IServiceModHelper, IMessageHandler
    {
        private NucleusHandler _nucleusHandler;
        private MessageHandlerBroker _msgHandlerBroker;

        #region C - tor
        /// <summary>
        /// Builds the broker, registers the Nucleus handler and then this helper so both receive
        /// bus messages, and starts listening on the given device.
        /// </summary>
        public NucleusHelper(IDevice device)
        {
            _msgHandlerBroker = new MessageHandlerBroker();
            _nucleusHandler = new NucleusHandler(device, true);

            _msgHandlerBroker.AddHandler(_nucleusHandler);
            _msgHandlerBroker.AddHandler(this);

            _msgHandlerBroker.Start(device);
            // Blocks the calling thread for five seconds after the broker starts, so constructing
            // this helper on the UI thread freezes it for that long.
            Task.Delay(5000).Wait();
        }

        #endregion

        #region Nucleus Commands Implementation
        /// <summary>
        /// Api - 02, OpCode - 80, Feedback - True
        /// This method will send ProjectData message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="targetVal"> byte variable which needs to be the destination address of the appliance</param>
        /// <param name="borderIndexVal">border index as hex string</param>
        /// <param name="projectIndexVal">project index as hex string</param>
        /// <returns></returns>
        public async Task<TALVONIA.OpcodesResultData.ProjectData> GetProjectData(byte targetVal, string borderIndexVal, string projectIndexVal)
        {
            // A target of 0x00 is treated as "not given" and replaced by the platform ACU target,
            // so 0x00 itself can never be addressed through this method.
            byte nodeInfo = targetVal == 0x00 ? ServiceApp.Core.Common.Constants.NucleusPlatformACUTarget : targetVal;
            // Empty or null index strings fall back to 0; any other value must parse as hex in
            // byte range, e.g. "1A" gives 26, while "100" or "G1" throws from Convert.ToByte.
            byte borderIndex = string.IsNullOrEmpty(borderIndexVal) ? (byte)0x00 : Convert.ToByte(borderIndexVal, 16);
            byte projectIndex = string.IsNullOrEmpty(projectIndexVal) ? (byte)0x00 : Convert.ToByte(projectIndexVal, 16);

            // The response timeout is fixed at 2000 ms here and the caller cannot change it.
            return await _nucleusHandler.GetProjectData(nodeInfo, borderIndex, projectIndex, 2000);
        }

        #region Implementing IDisposable
        /// <summary>
        /// The Nucleus handler is disposed before the broker is stopped, and fields are nulled so a
        /// second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            _nucleusHandler?.Dispose();
            _nucleusHandler = null;

            _msgHandlerBroker?.Stop();
            _msgHandlerBroker?.Dispose();
            _msgHandlerBroker = null;
        }
        #endregion
       
        /// <summary>
        /// Api - 02, OpCode - 22, Feedback - True
        /// This method will send SettingFileDownload message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="settingFileProgressObj"> Setting File Progress Interface(for call back )</param>
        /// <param name="settingFilePath"> setting file path </param>
        /// <param name="target">destination address of the appliance</param>
        /// <param name="timeout">response timeout</param>
        /// <returns></returns>
        public async Task SettingFileDownload(ISettingFileProgress settingFileProgressObj, string settingFilePath,  byte target, int timeout = 2000)
        {
            // The file is opened read-only and stays open until the download task finishes; a
            // missing path throws before anything is sent.
            using (FileStream fileStreamObj = new FileStream(settingFilePath, FileMode.Open, FileAccess.Read))
            {
                // The two boolean flags are passed as false and true for every setting file
                // download through this helper.
                await _nucleusHandler.SettingFileDownload(settingFileProgressObj, fileStreamObj, target, false, true, timeout);
            }
        }

        /// <summary>
        /// Api - 02, OpCode - 81, Feedback - True
        /// This method will send SettingFileDownloadStop message to Nucleus device.
        /// </summary>
        /// <param name="target">destination address of the appliance</param>
        /// <returns></returns>
        public void StopSettingFileDownload(byte target)
        {
            _nucleusHandler.StopSettingFileDownload(target);
        }

        /// <summary>
        /// Api - 02, OpCode - 23, Feedback - True
        /// This method will send FirmwareDownload message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="engineProgressObj"> Engine Progress Interface(esxing for call back )</param>
        /// <param name="flashingFileStream"> firmware file stream </param>
        /// <param name="target">destination address of the appliance</param>
        /// <returns></returns>
        public async Task FirmwareDownload(IPAEngineProgress engineProgressObj, Stream flashingFileStream, byte target)
        {
            // The firmware stream is not disposed here; the caller keeps ownership of it.
            await _nucleusHandler.FirmwareDownload(engineProgressObj, flashingFileStream, target, 1, false);
        }

        /// <summary>
        /// Api - 02, OpCode - 24, Feedback - True
        /// This method will send FirmwareDownloadViaHTTP message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="engineProgressObj"> Engine Progress Interface(esxing for call back )</param>
        /// <param name="url"> firmware file URL </param>
        /// <param name="CRC"> firmware file checmsum </param>
        /// <param name="target">destination address of the appliance</param>
        /// <param name="errorType">erase type</param>
        /// <param name="startAddress">firmware file start address</param>
        /// <param name="payloadSize">payload size</param>
        /// <returns></returns>
        public async Task FirmwareDownloadViaHTTP(IHttpFirmwareDownloadProgress engineProgressObj, string url, uint CRC, byte target, EraseTypes errorType, uint startAddress, int payloadSize = 256)
        {
            // HTTP firmware download uses a 60 second response timeout, much longer than the 2000
            // ms used by the other commands.
            await _nucleusHandler.FirmwareDownloadViaHTTP(engineProgressObj, url, CRC, target, errorType, startAddress, payloadSize, 60000);
        }

        /// <summary>
        /// Api - 02, OpCode - 25, Feedback - True
        /// This method will send ResumeApplianceFirmwareUpdate message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="engineProgressObj"> Engine Progress Interface(esxing for call back )</param>
        /// <returns></returns>
        public async Task ResumeApplianceFirmwareUpdate(IHttpFirmwareDownloadProgress engineProgressObj)
        {
            // Resume uses the same 60 second timeout as the initial HTTP download.
            await _nucleusHandler.ResumeFirmwareDownloadViaHTTP(engineProgressObj, 60000);
        }

        /// <param name="target"> targer address of the appliance</param>
        public async Task CancelFirmwareDownloadViaHTTP(byte target)
        {
            await _nucleusHandler.CancelFirmwareDownloadViaHTTP(target);
        }

        /// <summary>
        /// Api - 02, OpCode - 04, Feedback - False
        /// This method will send GetApplianceData message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="target">destination address of the appliance</param>
        /// <returns></returns>
        public async Task<ApplianceData> GetApplianceData(byte target, int timeout= 2000)
        {
            // The timeout parameter is accepted but the call always passes 2000 ms.
            return await _nucleusHandler.GetApplianceData(target, 2000);
        }

        /// <summary>
        /// Api - 02, OpCode - 03, Feedback - True
        /// This method will send SetApplianceData message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="target">destination address of the appliance</param>
        /// <param name="modelNumber">appliance model number</param>
        /// <param name="serialNumber">appliance serial number</param>
        /// <param name="numberOfBoards">number of boards</param>
        /// <param name="timeout">response timeout</param>
        /// <param name="autoStore">auto store flag</param>
        /// <returns></returns>
        public async Task<bool> SetApplianceData(byte target, string modelNumber, string serialNumber, byte numberOfBoards, int timeout= 2000, bool autoStore = true)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo($"SetApplianceData Parameters - target = {target} modelNumber = {modelNumber} serialNumber =  numberOfBoards = {numberOfBoards} timeout = {timeout} autoStore = {autoStore.ToString()}");
            // A null reply is reported as failure rather than thrown, so callers only see true or
            // false.
            RevealAck responseData = await _nucleusHandler.SetApplianceData(target, modelNumber, serialNumber, numberOfBoards, timeout, autoStore);
            if (responseData == null)
            {
                AppFactory.Resolve<ILoggerService>().LogError("SetApplianceData Returns Null value", null);
                return false;
            }
            AppFactory.Resolve<ILoggerService>().LogInfo($"SetApplianceData Request Result : {responseData.RequestResult}");
            if (responseData.RequestResult == RequestDataResult.READY)
                return true;
            else
                return false;
        }
        #endregion Nucleus Commands Implementation

        /// <summary>
        /// Called by the broker for every message it passes to this handler; it only logs the
        /// message.
        /// </summary>
        public void ParseMessage(IMessage message)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("NTLLOG : Message " + message.ToString());
        }

        #region Enable / Disable PC Control in AV
        /// <summary>
        /// Api - 02, OpCode - 12, Feedback - True
        /// This method will send EnablePCControl message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="target">Target ID (>1) to the appliance to whom this message to be sent</param>
        /// <returns></returns>
        public async Task<bool> EnablePCControl(byte target)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo($"EnablingPCControl - Target : {target}");
            // The two numbers are passed to the handler as 1000 and 2000; the reply is
            // dereferenced without a null check.
            var responseData = await _nucleusHandler.EnablePCControl(target, 1000, 2000);
            AppFactory.Resolve<ILoggerService>().LogInfo($"EnablePCControl Response - RequestStatus : {responseData.RequestResult}");
            if (responseData.RequestResult == RequestDataResult.READY)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Api - 02, OpCode - 15, Feedback - True
        /// This method will send DisablePCControl message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="target">Target ID (>1) to the appliance to whom this message to be sent</param>
        /// <returns></returns>
        public async Task<bool> DisablePCControl(byte target)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo($"DisablePCControl - Target : {target}");
            // As with enabling, the reply is read without a null check.
            var responseData = await _nucleusHandler.DisablePCControl(target, 2000);
            AppFactory.Resolve<ILoggerService>().LogInfo($"DisablePCControl Response - RequestStatus : {responseData.RequestResult}");
            if (responseData.RequestResult == RequestDataResult.READY)
                return true;
            else
                return false;
        }
        #endregion

        #region API:02, Opcode:19 - Set Load
        /// <summary>
        /// Api - 02, OpCode - 19, Feedback - True
        /// This method will send SetLoad message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="target">Target ID (>1) to the appliance to whom this message to be sent</param>
        /// <param name="loadId">100 - USB Load Id, 200 - Firmware File Load ID</param>
        /// <param name="loadData">The load data is the first part of USB dataset (7 bytes)
        ///  or the whole USB dataset (106 bytes). If LoadData only contains the first part
        ///  of the USB dataset, Nucleus will request the rest when it needs it. LoadId is
        ///  ignored and can be 00 if the load data is the USB dataset.</param>
        /// <returns></returns>
        public async Task<ServiceLibResponseData> SetLoad(byte target, byte loadId, byte[] loadData, int timeout = 2000)
        {
            // The load data is logged as UTF-8 text; a null array throws here, outside the try
            // block, so that case reaches the caller.
            AppFactory.Resolve<ILoggerService>().LogInfo($"Calling SetLoad - Target : {target} LoadId : {loadId} LoadData : {Encoding.UTF8.GetString(loadData, 0, loadData.Length)} Timeout : {timeout}");
            // Starts as a failed result, so any non-success reply or exception returns
            // IsResponseSuccess false with no Api or OpCode set.
            ServiceLibResponseData result = new ServiceLibResponseData();
            try
            {
                var responseData = await _nucleusHandler.SetLoad(target, loadId, loadData, timeout);
                AppFactory.Resolve<ILoggerService>().LogInfo($"SetLoad Response - RequestStatus : {responseData.RequestResult}");
                if (responseData.RequestResult == RequestDataResult.READY)
                {
                    result.Api = responseData.API;
                    result.OpCode = responseData.Opcode;
                    result.IsResponseSuccess = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("RevealHelper::SendDataAsync(), Exception", ex);
            }
            return result;
        }
        #endregion

        #region API:02, Opcode:74 - Request Specific Variable
        /// <summary>
        /// Api - 02, OpCode - 74, Feedback - True
        /// This method will send SpecificVariable message to Nucleus device
        /// and awaits response.
        /// </summary>
        /// <param name="target">Target ID (>1) to the appliance to whom this message to be sent</param>
        /// <param name="variableId">This column contains the code for the variable you require.
        /// If any variable has to have SigFig values, then001001 has to be specifically requested if a Byte/16Bit/32Bit not in list.
        /// For Signed SigFig, (example: -7.78 (3,2)) 001002 has to be specifically requested if a Signed Byte/16Bit/32Bit not in list.</param>
        /// <param name="dataType">Message Type</param>
        /// <param name="offSet">Specific variable offSet</param>
        /// <param name="isLittleEndian">Flag to check the endianess of the response</param>
        /// <returns></returns>
        public async Task<NucleusSpecificVariableResponse> RequestSpecificVariable(byte target, byte variableId, VariableDataTypes dataType, int offSet, bool isLittleEndian = true, int timeout = 2000)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo($"Calling RequestSpecificVariable - Target : {target} VariableId : {variableId} Datatype : {dataType} Offset : {offSet} IsLittleEndian : {isLittleEndian.ToString()} Timeout : {timeout}");
            var specificVariableresponse = await _nucleusHandler.RequestSpecificVariable(target, variableId, dataType, offSet, isLittleEndian, timeout);
            AppFactory.Resolve<ILoggerService>().LogInfo($"SpecificVariable Response - RequestStatus : {specificVariableresponse.RequestResult}");
            NucleusSpecificVariableResponse nucSpecVarResp = new NucleusSpecificVariableResponse();
            // Fields are copied only on success; otherwise an empty response with
            // IsResponseSuccess false is returned.
            if (specificVariableresponse.RequestResult == RequestDataResult.READY)
            {
                nucSpecVarResp.Bytes = specificVariableresponse.Bytes;
                nucSpecVarResp.DataSize = specificVariableresponse.DataSize;
                nucSpecVarResp.Index = specificVariableresponse.Index;
                nucSpecVarResp.IsLittleEndian = specificVariableresponse.IsLittleEndian;
                nucSpecVarResp.IsResponseSuccess = true;
                nucSpecVarResp.MessageId = specificVariableresponse.MessageId;
                nucSpecVarResp.Offset = specificVariableresponse.Offset;
                nucSpecVarResp.Value = specificVariableresponse.Value;
            }
            return nucSpecVarResp;
        }
        #endregion

    }
}
