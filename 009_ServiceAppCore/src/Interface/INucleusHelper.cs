/*
 * Extends IServiceModHelper with board operations, each addressed by a target byte. They read
 * project and appliance data, download a setting file with progress reporting, and download
 * firmware either from a stream or over HTTP with a CRC, erase type and start address. They also
 * enable and disable PC control, set loads and read single variables. Several calls take a timeout
 * that defaults to 2000 when omitted.
 */
using TALVONIA;
using TALVONIA.OpcodesResultData;
using ProgramAgentLib;
using ServiceApp.Core.Model;
using System.IO;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface INucleusHelper : IServiceModHelper
    {
        Task<ProjectData> GetProjectData(byte targetVal, string borderIndexVal, string projectIndexVal);

        Task SettingFileDownload(ISettingFileProgress settingFileProgressObj, string settingFilePath, byte target, int timeout = 2000);

        void StopSettingFileDownload(byte target);

        Task FirmwareDownload(IPAEngineProgress engineProgressObj, Stream flashingFileStream, byte target);

        /// <summary>
        /// payloadSize defaults to 256. CancelFirmwareDownloadViaHTTP and
        /// ResumeApplianceFirmwareUpdate act on this HTTP download path.
        /// </summary>
        Task FirmwareDownloadViaHTTP(IHttpFirmwareDownloadProgress engineProgressObj, string url, uint CRC, byte target, EraseTypes errorType, uint startAddress, int payloadSize = 256);

        Task CancelFirmwareDownloadViaHTTP(byte target);

        Task ResumeApplianceFirmwareUpdate(IHttpFirmwareDownloadProgress engineProgressObj);

        Task<ApplianceData> GetApplianceData(byte target, int timeout = 2000);

        /// <summary>
        /// autoStore defaults to true, so callers that omit it request storing.
        /// </summary>
        Task<bool> SetApplianceData(byte target, string modelNumber, string serialNumber, byte numberOfBoards, int timeout = 2000, bool autoStore = true);

        Task<bool> EnablePCControl(byte target);

        Task<bool> DisablePCControl(byte target);

        Task<ServiceApp.Core.Model.ServiceLibResponseData> SetLoad(byte target, byte loadId, byte[] loadData, int timeout = 2000);

        /// <summary>
        /// The data type, offset and byte order, little-endian unless isLittleEndian is false, are
        /// passed together so the implementation can decode the variable's value.
        /// </summary>
        Task<ServiceApp.Core.Model.NucleusSpecificVariableResponse> RequestSpecificVariable(byte target, byte variableId, VariableDataTypes dataType, int offSet, bool isLittleEndian = true, int timeout = 2000);
    }
}
