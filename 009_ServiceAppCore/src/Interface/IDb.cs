/*
 * Declares the asynchronous data-access contract for the app's local store. It covers diagnosis
 * runs and their detail rows, login details, imported models and their region mapping, full-load
 * region data, setting, flash, test-script and firmware file records, preferences and report data.
 * Inserts, updates and deletes return Task<int>. Reads return lists rather than single objects, so
 * a lookup by id or name that matches nothing comes back as a list, and callers must check for an
 * empty list. The int's meaning and any call order, including when CreateTablesAsync runs, are set
 * by the implementation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Model;
namespace ServiceApp.Core.Interface
{
    public interface IDb
    {
        Task<int> InsertModelDiagAsync(ModelDiag data);
        Task<int> InsertLoginUserDetail(AppLogin data);
        /// <summary>
        /// Takes no key, so callers cannot pick which login detail is removed; the rows it removes
        /// are set by the implementation.
        /// </summary>
        Task<int> DeleteLoginUserDetail();
        Task<int> InsertModelImportDataAsync(ModelImport data);
        Task<int> InsertModelDiagDetailAsync(ModelDiagDetail data);
        /// <summary>
        /// Takes the same ModelDiag type that InsertModelDiagAsync stores, so one diagnosis object
        /// can be inserted at the start of a run and updated with its end date later.
        /// </summary>
        Task<int> UpdateModelDiagEndDateAsync(ModelDiag data);
        Task<int> InsertFullLoadDataAsync(FullLoad data);
        /// <summary>
        /// Combines a model update with inserting its region map rows in one call, so callers need
        /// not call InsertRegionModelMapAsync separately for that case.
        /// </summary>
        Task<int> UpdateModelAndInsertModelRegionMapData(ModelImport model);
        Task<int> InsertSettingWalletAsync(SettingWallet data);
        Task<int> InsertFlashWalletAsync(FlashWallet data);
        /// <summary>
        /// Filters flash records by both an id and a status flag, unlike GetFlashByModel, which
        /// takes only the model id.
        /// </summary>
        Task<List<FlashWallet>> GetFlashAsync(int id, bool status);
        Task<List<FlashWallet>> GetFlashByModel(int modelID);
        Task<List<SettingWallet>> GetSettingAsync(int id, bool status);
        Task<List<SettingWallet>> GetSettingByModel(int modelID);
        Task<int> UpdateFlashDownloadFileData(FlashWallet flash);
        Task<int> UpdateSettingDownloadFileData(SettingWallet setting);
        Task<List<FlashWallet>> GetFlashByName(string name);
        Task<List<SettingWallet>> GetSettingByName(string name);

        Task<List<FullLoad>> GetAllFullLoadData();
        Task<List<FullLoad>> GetFullRegionData(string shortName);
        Task<int> UpdateRegion(FullLoad region);
        Task<int> InsertRegionModelMapAsync(RegionModelMap data);
        Task<List<RegionModelMap>> GetRegionMapDataAsync(int RegionID);
        Task<List<ModelImport>> GetModelsWithRegionAsync(int regionId);
        Task<List<Preference>> GetPreferenceValue(string key);
        Task InsertPreference(string key, string value);
        Task CreateTablesAsync();
        Task<List<AppLogin>> GetLoginUserDetailsAsync();
        Task<List<ModelImport>> GetParticularModelDataAsync(string model_num, int regionId);
        Task<List<ServiceFirmupdateWallet>> GetServiceModuleFrimwareVersion();
        Task<List<ReadErrorDetail>> GetErrorCodeDetailAsync(int readErrorDetailId);
        Task<List<ModelDiagDetail>> GetModelDiagDetailAsync(int modelDiagId);
        Task<List<ReportData>> GetReportData();
        Task<int> DeleteModelImportDataAsync(string modelNumber, int regionId);
        /// <summary>
        /// Overload of the region-scoped lookup above that takes only the model string, with no
        /// region filter argument.
        /// </summary>
        Task<List<ModelImport>> GetParticularModelDataAsync(string _CurrentModel);
        Task<int> InsertFrimwareUpdateDetailsAsync(ServiceFirmupdateWallet dbModel);
        Task<int> UpdateFirmwareFileData(ServiceFirmupdateWallet dbModel);
        Task<List<ServiceFirmupdateWallet>> GetFirmwareFileDetails();
        Task<int> UpdateModelImportDescriptionDataAsync(ModelImport data);
        Task<List<ModelImport>> GetParticularModelusingModelNoAsync(string model_num, int regionId);
        /// <summary>
        /// This method and the similar ones for model import, flashing and test script data take
        /// only a file name and hash, with no record id, so the matching record is found from the
        /// file name.
        /// </summary>
        Task UpdateSettingDataWithFileNameAndHash(string FileName, string fileHash);
        Task UpdateModelImportDataWithFileNameAndHash(string FileName, string fileHash);
        Task<List<SettingWallet>> GetSettingByModelImportId(int id);
        Task<List<FlashWallet>> GetFlashByFileNameAndModelId(int id, string fileName);

        Task<List<TestScriptWallet>> GetTestScriptFileModel(int modelID);
        Task<List<TestScriptWallet>> GetTestScriptByName(string name);
        Task UpdateFlashingDataWithFileNameAndHash(string FileName, string fileHash);
        Task UpdateTestScriptDataWithFileNameAndHash(string fileName, string fileHash);
        Task<int> InsertTestScriptWalletAsync(TestScriptWallet data);
        Task<int> UpdateTestScriptDownloadFileData(TestScriptWallet setting);
        Task<List<TestScriptWallet>> GetTestScriptByModelImportId(int id);

        /// <summary>
        /// modelImportId defaults to -1, so callers that omit it pass -1; how the implementation
        /// treats that value is not visible here. This method and the four after it share
        /// TestScriptWallet as the row type and tell file kinds apart by the fileType string.
        /// </summary>
        Task<List<TestScriptWallet>> GetFileRecordAsync(string name, string fileType, int modelImportId = -1);
        Task<int> InsertFileRecordAsync(TestScriptWallet data);
        Task<int> UpdateFileRecordAsync(TestScriptWallet data);
        Task UpdateFileRecordWithFileNameAndHash(string fileName, string fileHash, string fileType);
        Task DeleteModelFilesAsync(int modelImportId, string fileType);
    }
}
