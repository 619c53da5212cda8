/*
 * Stores and reads the app's local SQLite data through one shared SQLiteAsyncConnection: imported
 * models and their region links, diagnosis runs with their read errors, downloaded file records,
 * and key/value preferences. CreateTablesAsync has to run before any other method uses a table; it
 * creates each missing table in a fixed order and leaves existing ones alone. Removing a model
 * works child-first through the flash, setting and diagnosis tables and ends with the ModelImport
 * row itself. The three file tables are read and written through a shared TestScriptWallet shape:
 * the codes "TS", "SF" and "FW" pick the table, and converters copy the fields across, ids
 * included.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Common;
using SQLite;
using System.Collections.Generic;
using ServiceApp.Core.Model;
using System.IO;

namespace ServiceApp.Core.DataBase
{
    /// <summary>
    /// Implements IDb on top of the single connection in database. Many methods return the
    /// library's task directly, so the caller awaits the query and receives any exception it
    /// raises.
    /// </summary>
    public class PeltarenDB : IDb
    {
        #region database Variable

        /// <summary>
        /// Assigned once in the constructor and used by every query and command below. All work in
        /// this class goes through this one connection.
        /// </summary>
        private readonly SQLiteAsyncConnection database;

        #endregion

        #region SQL Helper Method

        public PeltarenDB(string dbPath)
        {
            // storeDateTimeAsTicks writes DateTime values as tick counts. Date columns such as
            // DiagStartDate and MapLoadDate are therefore integers in SQL, and comparisons like
            // the one in GetReportData compare those numbers.
            database = new SQLiteAsyncConnection(dbPath,storeDateTimeAsTicks: true);
        }

        /// <summary>
        /// Each creator is awaited before the next one starts, so tables appear in the listed
        /// order. Every creator checks sqlite_master first, so calling this again skips any table
        /// that already exists.
        /// </summary>
        public async Task CreateTablesAsync()
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::CreateTablesAsync(), Create table started");
            // The value passed is the model type's name, which sqlite-net uses as the table name
            // when no other name is given. The existence check and the table that CreateTableAsync
            // makes are meant to share that name.
            await CreateUserTableAsync(nameof(AppLogin));
            await CreateModelTableAsync(nameof(ModelImport));
            await CreateModelDiagnosisTableAsync(nameof(ModelDiag));
            await CreateModelDiagnosisDetailTableAsync(nameof(ModelDiagDetail));
            await CreateReadErrorTableAsync(nameof(ReadError));
            await CreateReadErrorDetailTableAsync(nameof(ReadErrorDetail));
            await CreateFullLoadTableAsync(nameof(FullLoad));
            await CreateTestScriptWalletTableAsync(nameof(TestScriptWallet));
            await CreateFlashWalletTableAsync(nameof(FlashWallet));
            await CreateSettingWalletTableAsync(nameof(SettingWallet));
            await CreateFlashUpdateTableAsync(nameof(FlashUpdateDetails));
            await CreateSettingUpdateTableAsync(nameof(SettingUpdateDetails));
            await CreateServiceModuleTableAsync(nameof(ServiceFirmupdateWallet));
            await CreateServiceModuleUpdateTableAsync(nameof(ServiceFirmUpdateDetails));
            await CreatePreferenceTableAsync(nameof(Preference));
            await CreateRegionModelMapTableAsync(nameof(RegionModelMap));
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::CreateTablesAsync(), Create table end");
        }

        private async Task CreatePreferenceTableAsync(string tableName)
        {
            // GetCount returns 1 when a table with this name exists and 0 when it does not. Table
            // names are unique in sqlite_master, so no other count can come back.
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating preference table");
            // The continuation writes the log line once the create task has finished. Because the
            // continuation is the task that is awaited, this method returns only after that log
            // line.
            await database.CreateTableAsync<Preference>()
                .ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Preference table created"));
        }

        private async Task CreateUserTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating user table");
            // The same check-then-create pattern as the preference table, applied to AppLogin.
            await database.CreateTableAsync<AppLogin>()
                .ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("User table created"));
        }

        private async Task CreateModelTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating model table");
            await database.CreateTableAsync<ModelImport>()
                .ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Model table created"));
        }

        private async Task CreateModelDiagnosisTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating model diagnosis table");
            await database.CreateTableAsync<ModelDiag>()
                .ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Model diagnosis table created"));
        }

        private async Task CreateModelDiagnosisDetailTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating model diagnosis detail table");
            await database.CreateTableAsync<ModelDiagDetail>()
                .ContinueWith((t) => AppFactory.Resolve<ILoggerService>().LogInfo("Model diagnosis detail table created"));
        }

        private async Task CreateReadErrorTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating readError table");
            // Creates the ReadError table only when the sqlite_master lookup found none.
            await database.CreateTableAsync<ReadError>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("ReadError table created"));
        }

        private async Task CreateReadErrorDetailTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating readError detail table");
            await database.CreateTableAsync<ReadErrorDetail>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("ReadError detail table created"));
        }

        private async Task CreateFullLoadTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0)
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating full download data (region data) table");
            // FullLoad rows are read back later by GetAllFullLoadData and GetFullRegionData.
            await database.CreateTableAsync<FullLoad>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Full download data (region data) table created"));
        }

        private async Task CreateFlashWalletTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating model based flash file data table");
            await database.CreateTableAsync<FlashWallet>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Model based flash file data table created"));
        }

        private async Task CreateServiceModuleUpdateTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating service module update details table");
            // Creates the detail table that pairs with ServiceFirmupdateWallet.
            await database.CreateTableAsync<ServiceFirmUpdateDetails>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Service module update details table created"));
        }

        private async Task CreateServiceModuleTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating service module data table");
            await database.CreateTableAsync<ServiceFirmupdateWallet>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Service module data table created"));
        }

        private async Task CreateSettingUpdateTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) 
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating setting update detail table");
            await database.CreateTableAsync<SettingUpdateDetails>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Setting update detail table created"));
        }

        private async Task CreateFlashUpdateTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) 
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating flash update detail table");
            await database.CreateTableAsync<FlashUpdateDetails>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Flash update detail table created"));
        }

        private async Task CreateSettingWalletTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating model base setting data table");
            await database.CreateTableAsync<SettingWallet>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Model base setting data table created"));
        }

        private async Task CreateTestScriptWalletTableAsync(string tableName)
        {
            var count = await GetCount(tableName);

            if (count > 0) return;

            AppFactory.Resolve<ILoggerService>().LogInfo("Creating model base TestScript data table");
            await database.CreateTableAsync<TestScriptWallet>().ContinueWith(t => AppFactory.Resolve<ILoggerService>().LogInfo("Model base TestScript data table created"));
        }

        private async Task CreateRegionModelMapTableAsync(string tableName)
        {
           // Even when this table is missing, no continuation logs after creation here, unlike the
           // other creators.
           var count = await GetCount(tableName);

            if (count > 0) return;

            // With UNIQUE(RegionID, ModelImportId) ON CONFLICT REPLACE, inserting region 3 with
            // model 7 a second time deletes the earlier row and stores the new one. Each pair then
            // appears at most once, the later MapLoadDate is kept, and the row gets a new
            // RegionModelMapID.
            AppFactory.Resolve<ILoggerService>().LogInfo("Creating region model map table");
            //Execute normal syntax because SQLite-NET doesn't suppport create table with unique columns
             await database.ExecuteAsync("CREATE TABLE [RegionModelMap] (RegionModelMapID INTEGER PRIMARY KEY AUTOINCREMENT, RegionID INTEGER, ModelImportId INTEGER, MapLoadDate DateTime, UNIQUE(RegionID, ModelImportId) ON CONFLICT REPLACE)");
        }

        private Task<int> GetCount(string tableName)
        {
            // The query counts entries of type 'table' whose name matches the bound parameter.
            // Indexes and views with the same name are not counted.
            var sql = "SELECT COUNT(*) as recordCount FROM sqlite_master WHERE type='table' AND name=?";

            return database.ExecuteScalarAsync<int>(sql, tableName);
        }

        #endregion

        #region Login

        /// <summary>
        /// Returns the number of rows InsertAsync added.
        /// </summary>
        public Task<int> InsertLoginUserDetail(AppLogin data)
        {
            return database.InsertAsync(data);
        }

        public Task<int> DeleteLoginUserDetail()
        {
           // Removes every AppLogin row and returns how many were deleted; an empty table gives 0.
           return database.ExecuteAsync("Delete From [AppLogin]");
        }

        /// <summary>
        /// Get data from '[AppLogin]'
        /// </summary>
        /// <returns>Task.</returns>
        public Task<List<AppLogin>> GetLoginUserDetailsAsync()
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting login data");
            // Returns all login rows in the order SQLite yields them; no ORDER BY is given.
            return database.QueryAsync<AppLogin>("SELECT * FROM [AppLogin]");
        }

        #endregion

        #region Model

        /// <summary>
        /// Insert Model Data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<int> InsertModelImportDataAsync(ModelImport data)
        {
            // If this cleanup fails, the error is logged and swallowed so the insert below still
            // runs.
            try
            {
                // delete existing record where hash equal to 0
                await database.ExecuteAsync($"Delete From [{nameof(ModelImport)}] Where ModelNo = ? and Hash = 0", data.ModelNo);

            }
            catch (System.Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB::InsertModelImportDataAsync(), Delete data For Model : " + data.ModelNo, e);
            }
           
            // The result is InsertAsync's row count, not the new ModelImportId.
            return await database.InsertAsync(data);
        }

        /// <summary>
        /// Update Model Data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<int> UpdateModelImportDescriptionDataAsync(ModelImport data)
        {
            // UpdateAsync finds the row by the object's primary key and writes every mapped column
            // from data. It returns the number of rows changed, which is 0 when no row has that
            // key.
            return await database.UpdateAsync(data);
        }

        /// <summary>
        /// Delete Model Data
        /// </summary>
        /// <param name="modelNumber"></param>
        /// <returns></returns>
        public async Task<int> DeleteModelImportDataAsync(string modelNumber, int regionId)
        {
            // The model is looked up within the given region. Only the first row the join returns
            // is deleted, even when several match.
            var data = await GetParticularModelDataAsync(modelNumber, regionId);

            if (data.Count > 0)
                return await DeleteModelImportDataById(data[0].ModelImportId);

            // When nothing matched, the method still returns 1, the same value a one-row delete
            // gives.
            return 1;
        }

        /// <summary>
        /// Child rows go before their parents: flash update details, then flash wallets, then
        /// setting update details and setting wallets, then for each diagnosis its read error
        /// details, read errors and diagnosis details, and the ModelImport row last. Each statement
        /// is awaited on its own with no surrounding transaction, so if one fails, the rows already
        /// deleted stay deleted.
        /// </summary>
        public async Task<int> DeleteModelImportDataById(int modelImportId)
        {
            //delete flash, setting, testscript file details from database wallet

            var flashWallets = await GetFlashByModel(modelImportId);

            foreach(var flashWallet in flashWallets)
            {
                // The wallet list was read before the wallets themselves are deleted, so its
                // FlashWalletId values can still find their detail rows.
                await database.ExecuteAsync($"Delete From [{nameof(FlashUpdateDetails)}] Where FlashWalletId = ?", flashWallet.FlashWalletId);
            }

            await database.ExecuteAsync($"Delete From [{nameof(FlashWallet)}] Where ModelImportId = ?", modelImportId);

            var settingWallets = await GetSettingByModel(modelImportId);

            foreach(var settingWallet in settingWallets)
            {
                // Setting update details are keyed by SettingWalletId, taken from the list read
                // just above.
                await database.ExecuteAsync($"Delete From [{nameof(SettingUpdateDetails)}] Where SettingWalletId = ?", settingWallet.SettingWalletId);
            }

            await database.ExecuteAsync($"Delete From [{nameof(SettingWallet)}] Where ModelImportId = ?", modelImportId);


            var modelDiag = await GetParticularModelDiagAsync(modelImportId);

            foreach (var diag in modelDiag)
            {
                //Get read error list, remove then each read error detail record first
                var readErrorList = await GetReadErrorAsync(diag.ModelDiagId);

                foreach (var readError in readErrorList)
                {
                    await database.ExecuteAsync("Delete From [ReadErrorDetail] Where ReadErrorId = ?", readError.ReadErrorId);
                }

                await database.ExecuteAsync($"Delete From [{nameof(ReadError)}] Where ModelDiagId = ?", diag.ModelDiagId);

                await database.ExecuteAsync($"Delete From [{nameof(ModelDiagDetail)}] Where ModelDiagId = ?", diag.ModelDiagId);
            }

            // Returns the number of ModelImport rows removed with that id, 0 when none existed.
            return await database.ExecuteAsync($"Delete From [{nameof(ModelImport)}] Where ModelImportId = ?", modelImportId);
        }

        /// <summary>
        /// Get all particular model data based on model numer
        /// </summary>
        /// <param name="model_num"></param>
        /// <returns></returns>
        public Task<List<ModelImport>> GetParticularModelDataAsync(string model_num, int regionId)
        {
            // Joins through RegionModelMap, so a model with no map row for this region is not
            // returned. COLLATE NOCASE makes "ab12" match a stored "AB12" under SQLite's ASCII
            // case folding. Columns not selected, such as Description, keep their default values
            // on the returned objects.
            return database.QueryAsync<ModelImport>(
            @"SELECT A.ModelImportId,A.AppLoginId, A.ModelNo,A.TokenId,A.ImportDate,A.Version, A.ImportStatus, A.StatusMessage, A.Hash FROM [ModelImport] A, [RegionModelMap] B Where A.ModelImportId = B.ModelImportId and B.RegionID =" + regionId + " and A.ModelNo =? COLLATE NOCASE", model_num);
        }

        public Task<List<ModelImport>> GetParticularModelDataAsync(string model_num)
        {
            // Returns only rows whose Hash is 0, the rows InsertModelImportDataAsync deletes
            // before it inserts a new row for the same model number.
            return database.QueryAsync<ModelImport>("SELECT * FROM [ModelImport] Where ModelNo = ? and Hash = 0", model_num);
        }

        public Task<List<ModelImport>> GetModelsWithRegionAsync(int regionId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetModelsWithRegionAsync(), Getting data");

            // Discard the record where hash = 0 which is failed data.
            return database.QueryAsync<ModelImport>
                (@"SELECT A.ModelImportId, A.ModelNo, A.ImportStatus,A.Description,A.Hash FROM [ModelImport] A, [RegionModelMap] B Where A.ModelImportId = B.ModelImportId and B.RegionID =" + regionId + " and A.Hash != 0");
        }

        #endregion Model

        #region ModelDiag
        /// <summary>
        /// Insert model diagnosis data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<int> InsertModelDiagAsync(ModelDiag data)
        {
            // The insert's row count is discarded.
            await database.InsertAsync(data);

            // Returns whatever ModelDiagId holds on data after the insert, so the caller relies on
            // the insert having written the new key back to the object.
            return data.ModelDiagId;
        }

        public Task<List<ModelDiag>> GetParticularModelDiagAsync(int modelIportId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetParticularModelDiagAsync(), Getting data For Model : " + modelIportId);

            // Matches on the ModelImportId foreign key; DeleteModelImportDataById walks this list
            // to find each diagnosis's children.
            return database.QueryAsync<ModelDiag>("SELECT * FROM [ModelDiag] Where ModelImportId = ?", modelIportId);
        }

        public Task<List<ModelDiag>> GetAllModelDiagAsync()
        {
            return database.QueryAsync<ModelDiag>("SELECT * FROM [ModelDiag]");
        }

        /// <summary>
        /// UpdateAsync writes every mapped column of data, not only the end date. Any stale field
        /// on the object passed in overwrites the stored value.
        /// </summary>
        public async Task<int> UpdateModelDiagEndDateAsync(ModelDiag data)
        {
            return await database.UpdateAsync(data);
        }
        #endregion ModelDiag

        #region ModelDiagDetail

        public Task<int> InsertModelDiagDetailAsync(ModelDiagDetail data)
        {
           // Returns the inserted row count.
           return database.InsertAsync(data);
        }

        #endregion ModelDiagDetail

        #region ReadError

        public Task<int> InsertReadErrorAsync(ReadError data)
        {
            return database.InsertAsync(data);
        }

        #endregion

        #region ReadError

        public Task<int> InsertReadErrorDetailAsync(ReadErrorDetail data)
        {
            // The ReadError row this detail refers to should already exist. The delete and clear
            // methods find details only through ReadError.
            return database.InsertAsync(data);
        }

        #endregion

        #region FullLoad

        public Task<int> InsertFullLoadDataAsync(FullLoad data)
        {
            // Returns the inserted row count; FullLoad rows can later be changed through
            // UpdateRegion.
            return database.InsertAsync(data);
        }

        public Task<int> InsertFlashWalletAsync(FlashWallet data)
        {

            // Inserts directly. InsertFileRecordAsync also reaches this method for the "FW" code
            // after converting a TestScriptWallet.
            return database.InsertAsync(data);
        }

        public Task<int> InsertFlashUpdateDetailsAsync(FlashUpdateDetails data)
        {
            return database.InsertAsync(data);
        }

        public Task<int> InsertSettingWalletAsync(SettingWallet data)
        {
            return database.InsertAsync(data);
        }

        public Task<int> InsertSettingUpdateDetailsAsync(SettingUpdateDetails data)
        {
            return database.InsertAsync(data);
        }

        public Task<int> InsertServiceFirmupdateWalletAsync(ServiceFirmupdateWallet data)
        {
            // Appends a row without clearing the table first, unlike
            // InsertFrimwareUpdateDetailsAsync, which empties ServiceFirmupdateWallet before it
            // inserts.
            return database.InsertAsync(data);
        }

        public Task<int> InsertServiceFirmUpdateDetailsAsync(ServiceFirmUpdateDetails data)
        {
            return database.InsertAsync(data);
        }

        public Task<List<ServiceFirmupdateWallet>> GetServiceModuleFrimwareVersion()
        {
            //use QueryAsync<ServiceFirmupdateWallet> instead of Table<ServiceFirmupdateWallet>().ToListAsync
            return database.QueryAsync<ServiceFirmupdateWallet>(
           @"SELECT * FROM [ServiceFirmupdateWallet]");
        }

        public Task<int> InsertRegionModelMapAsync(RegionModelMap data)
        {
            // Goes through the table's UNIQUE ... ON CONFLICT REPLACE rule, so inserting an
            // existing region/model pair replaces that row instead of failing.
            return database.InsertAsync(data);
        }

        public Task<List<RegionModelMap>> GetRegionMapDataAsync(int RegionID)
        {
         // Returns every map row for one region; each ModelImportId appears at most once because
         // of the unique pair rule.
         return    database.QueryAsync<RegionModelMap>("SELECT * FROM [RegionModelMap] Where RegionID = ?", RegionID);
        }

        #endregion

        #region ModelDiagDetail

        public Task<List<ModelDiagDetail>> GetParticularModelDiagDetailAsync(int modelDiagid)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetParticularModelDiagDetailAsync(), Getting data For Model : " + modelDiagid);

            // Returns the diagnosis steps in the order SQLite yields them. GetModelDiagDetailAsync
            // is the variant that sorts by StepId.
            return database.QueryAsync<ModelDiagDetail>("SELECT * FROM [ModelDiagDetail] Where ModelDiagId = ?", modelDiagid);
        }

        public async Task<int> UpdateModelDiagDetailAsync(ModelDiagDetail data)
        {
            // Updates the whole row by primary key, as UpdateAsync does for the other types.
            return await database.UpdateAsync(data);
        }

        #endregion ModelDiagDetail

        #region ReadError

        public Task<List<ReadError>> GetReadErrorAsync(int modelDiagid)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetReadErrorAsync(), Getting data For Model : " + modelDiagid);

            // Lists the ReadError rows of one diagnosis; DeleteModelImportDataById uses this to
            // reach their detail rows.
            return database.QueryAsync<ReadError>("SELECT * FROM [ReadError] Where ModelDiagId = ?", modelDiagid);
        }

        public Task<List<ReadError>> GetAllReadErrorAsync()
        {
            return database.QueryAsync<ReadError>("SELECT * FROM [ReadError]");
        }

        public Task<List<ModelDiag>> GetDiagId(int ModelImportId)
        {

            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetDiagId(), Getting data For Model : " + ModelImportId);
            // Only ModelDiagId is selected, so every other property of the returned ModelDiag
            // objects keeps its default value.
            return database.QueryAsync<ModelDiag>("SELECT ModelDiagId FROM [ModelDiag] Where ModelImportId = ?", ModelImportId);
        }

        public Task<List<ReadError>> GetReadErrorId(int ModelDiagId)
        {

            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetReadErrorId(), Getting data For Model : " + ModelDiagId);
            // Only ReadErrorId is selected; the other ReadError properties stay at their defaults.
            return database.QueryAsync<ReadError>("SELECT ReadErrorId FROM [ReadError] Where ModelDiagId = ?", ModelDiagId);
        }

        /// <summary>
        /// Must run before ClearError. It finds detail rows through ReadError joined to ModelDiag,
        /// so once ClearError has removed the ReadError rows, this subquery matches nothing and the
        /// details remain.
        /// </summary>
        public Task<int> ClearErrorDetails(int modelImportId)
        {
            return database.ExecuteAsync("DELETE FROM [ReadErrorDetail] WHERE ReadErrorId IN (SELECT ReadErrorId FROM [ReadError] error inner join [ModelDiag] diag where error.ModelDiagId = diag.ModelDiagId and diag.ModelImportId ="+modelImportId+")");
        }

        public Task<int> ClearError(int modelImportId)
        {
            // Removes the ReadError rows of every diagnosis belonging to the model. ModelDiag rows
            // themselves are kept.
            return database.ExecuteAsync("DELETE FROM [ReadError] WHERE ModelDiagId IN (SELECT ModelDiagId FROM [ModelDiag] where ModelImportId =" + modelImportId + ")");
        }

        #endregion ReadError

        #region Dashboard

        public async Task<List<ReportData>> GetReportData()
        {
            // Joins each diagnosis to its model to get ModelNo. Only runs whose start and end tick
            // values differ are kept, so a run whose two dates are equal is left out.
            return await database.QueryAsync<ReportData>("SELECT A.ModelDiagId, A.ModelImportId, A.DiagStartDate, A.DiagEndDate , B.ModelNo FROM [ModelDiag] A, [ModelImport] B Where A.ModelImportId = B.ModelImportId and A.DiagStartDate <> A.DiagEndDate");
        }

        public Task<List<ReadErrorDetail>> GetReadErrorDetailAsync(int readErrorId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetReadErrorDetailAsync(), Getting data For Model : " + readErrorId);

            // Returns the detail rows of one ReadError.
            return database.QueryAsync<ReadErrorDetail>("SELECT * FROM [ReadErrorDetail] Where ReadErrorId = ?", readErrorId);
        }

        public Task<List<ReadErrorDetail>> GetAllReadErrorDetailAsync()
        {
            return database.QueryAsync<ReadErrorDetail>("SELECT * FROM [ReadErrorDetail]");
        }

        public Task<List<ReadErrorDetail>> GetErrorCodeListAsync(int modelDiagId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetErrorCodeListAsync(), Getting data");

            // Joins details to their ReadError and filters by diagnosis, so all error codes of one
            // run come back together. Only ErrorCode, ReadErrorDetailId and ErrorDesc are filled.
            return database.QueryAsync<ReadErrorDetail>
                (@"SELECT B.ErrorCode , B.ReadErrorDetailId, B.ErrorDesc FROM [ReadError] A, [ReadErrorDetail] B Where A.ReadErrorId = B.ReadErrorId And A.ModelDiagId = ?", modelDiagId);
        }

        public Task<List<ReadErrorDetail>> GetErrorCodeDetailAsync(int readErrorDetailId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetErrorCodeDetailAsync(), Getting data");

            // The join keeps only a detail whose ReadError row still exists. Only ErrorCode and
            // ErrorDesc are filled on the result.
            return database.QueryAsync<ReadErrorDetail>
                (@"SELECT B.ErrorCode , B.ErrorDesc FROM [ReadError] A, [ReadErrorDetail] B Where A.ReadErrorId = B.ReadErrorId And B.ReadErrorDetailId = ?", readErrorDetailId);
        }

        public Task<List<ModelDiagDetail>> GetModelDiagDetailAsync(int modelDiagId)
        {
            try
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetModelDiagDetailAsync(), Getting ModelDiagDetail data");
                // ORDER BY StepId ASC returns the steps in step order, for example StepId 1, 2, 3,
                // whatever order they were inserted in.
                return database.QueryAsync<ModelDiagDetail>("SELECT * FROM [ModelDiagDetail] WHERE ModelDiagId = ? ORDER BY StepId ASC", modelDiagId);
            }
            catch(Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo(e.Message);
                return null;
            }
        }

        //Get error code and error description
        public Task<List<ReadErrorDetail>> GetErrorDetailAsync(int ReadErrorDetailId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetErrorDetailAsync(), Getting data");

            return database.QueryAsync<ReadErrorDetail>
                (@"SELECT B.ErrorCode , B.ErrorDesc FROM [ReadError] A, [ReadErrorDetail] B Where A.ReadErrorId = B.ReadErrorId And A.ReadErrorDetailId = ?", ReadErrorDetailId);

        }

        #endregion Dashboard

        /// <summary>
        /// The region map row is inserted first, then the model row is updated. The returned task
        /// completes after both and carries the model update's row count.
        /// </summary>
        public async Task<int> UpdateModelAndInsertModelRegionMapData(ModelImport model)
        {
           // The map row uses AppState.RegionId as it stands at call time. That row is written
           // first, then the model row is updated.
           await InsertRegionMapTable(model.ModelImportId);

            return await database.UpdateAsync(model);
        }

        /// <summary>
        /// Builds a map row stamped with the local DateTime.Now, stored as ticks. It returns the
        /// insert's row count, or the replacement when the pair already exists.
        /// </summary>
        private Task<int> InsertRegionMapTable(int modelImportId)
        {
            // save the model and region relation data in map region table
            RegionModelMap regionModelMap = new RegionModelMap
            {
                RegionID = AppState.RegionId,
                ModelImportId = modelImportId,
                MapLoadDate = System.DateTime.Now
            };

           return InsertRegionModelMapAsync(regionModelMap);
        }

        public Task<int> UpdateFlashDownloadFileData(FlashWallet flash)
        {
            // Updates the FlashWallet row by its primary key with all fields of flash.
            return database.UpdateAsync(flash);
        }

        public Task<int> UpdateFirmwareFileData(ServiceFirmupdateWallet flash)
        {
            return database.UpdateAsync(flash);
        }

        /// <summary>
        /// Updates the SettingWallet row by its primary key; UpdateFileRecordAsync reaches this for
        /// "SF".
        /// </summary>
        public  Task<int> UpdateSettingDownloadFileData(SettingWallet setting)
        {
           return database.UpdateAsync(setting);
        }

        /// <summary>
        /// Get Details from flshWallet
        /// </summary>
        /// <param name="id">modelimport id</param>
        /// <param name="status">Download  status</param>
        /// <returns>flash wallet list</returns>
        public Task<List<FlashWallet>> GetFlashAsync(int id , bool status)
        {
            // The id is placed into the SQL text, while status is passed as a bound parameter and
            // compared against the stored Status value.
            return database.QueryAsync<FlashWallet>($"SELECT * FROM [{nameof(FlashWallet)}] where ModelImportId = {id}" + " and Status = ?",status);
        }

        public  Task<List<FlashWallet>> GetFlashByModel(int modelID)
        {
            // Sorted by FlashWalletId descending, so the highest id comes first.
            // DeleteModelImportDataById and the "FW" branch of GetFileRecordAsync both use this
            // list.
            return database.QueryAsync<FlashWallet>($"SELECT * FROM [{nameof(FlashWallet)}] where ModelImportId = ? order by FlashWalletId DESC", modelID);
        }

        public Task<List<FlashWallet>> GetFlashByName(string name)
        {
            // A plain = comparison uses SQLite's default binary collation, so the file name must
            // match exactly, including case.
            return database.QueryAsync<FlashWallet>($"SELECT * FROM [{nameof(FlashWallet)}] where FileName = ?", name);
        }

        public Task<List<SettingWallet>> GetSettingAsync(int id, bool status)
        {
            // Same shape as GetFlashAsync: the id is written into the text and status is bound.
            return database.QueryAsync<SettingWallet>($"SELECT * FROM [{nameof(SettingWallet)}] where ModelImportId = {id}" + " and Status = ?", status);
        }

        public Task<List<SettingWallet>> GetSettingByName(string name)
        {
            return database.QueryAsync<SettingWallet>($"SELECT * FROM [{nameof(SettingWallet)}] where FileName = ?", name);
        }

        public Task<List<SettingWallet>> GetSettingByModel(int modelID)
        {
            // The highest SettingWalletId comes first; DeleteModelImportDataById uses this list to
            // find setting update details.
            return database.QueryAsync<SettingWallet>($"SELECT * FROM [{nameof(SettingWallet)}] where ModelImportId = ? order by SettingWalletId DESC", modelID);
        }

        public Task<List<FullLoad>> GetAllFullLoadData()
        {
            return database.QueryAsync<FullLoad>($"SELECT * FROM [{nameof(FullLoad)}]");
        }

        public Task<List<FullLoad>> GetFullRegionData(string shortName)
        {
            // Matches FullLoad rows whose Region column equals shortName exactly.
            return database.QueryAsync<FullLoad>($"SELECT * FROM [{nameof(FullLoad)}] where Region = ?", shortName);
        }

        public Task<int> UpdateRegion(FullLoad region)
        {
            // Writes the whole FullLoad row back by its primary key.
            return database.UpdateAsync(region);
        }

        //TestScriptWallet table
        #region TestScriptWallet

        public Task<List<TestScriptWallet>> GetTestScriptFileModel(int modelID)
        {
            // Sorted by TestScriptWalletId descending, highest first.
            return database.QueryAsync<TestScriptWallet>($"SELECT * FROM [{nameof(TestScriptWallet)}] where ModelImportId = ? order by TestScriptWalletId DESC", modelID);
        }

        /// <summary>
        /// Works as an upsert by key. An existing row has its Value replaced; otherwise a new
        /// Preference row is inserted. When several rows share the key, only the first one returned
        /// is changed, and a null list from GetPreferenceValue leads to an insert.
        /// </summary>
        public async Task InsertPreference(string key, string value)
        {
            var list = await GetPreferenceValue(key);
            if (list != null && list.Count > 0)
            {
                list[0].Value = value;
                await database.UpdateAsync(list[0]);
            }
            else
            {
                var pref = new Preference { Key = key, Value = value };
                await database.InsertAsync(pref);
            }
        }

        public Task<List<Preference>> GetPreferenceValue(string key)
        {
            try
            {
                // Returns every row with this key, so an empty list means the key has never been
                // stored.
                return database.QueryAsync<Preference>($"SELECT * FROM [{nameof(Preference)}] where Key = ?", key);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB:GetPreferenceValue", e);
                return null;
            }

        }

        /// <summary>
        /// Deletes every ServiceFirmupdateWallet row and then inserts dbModel. When both steps
        /// succeed, the table holds exactly one row, and the method returns the insert's row count.
        /// </summary>
        public async Task<int> InsertFrimwareUpdateDetailsAsync(ServiceFirmupdateWallet dbModel)
        {
            //delete all records before insert
            await database.ExecuteAsync($"Delete From [{nameof(ServiceFirmupdateWallet)}]");

            return await database.InsertAsync(dbModel);
        }

        public Task<List<ServiceFirmupdateWallet>> GetFirmwareFileDetails()
        {
            // Returns all rows; after InsertFrimwareUpdateDetailsAsync there is at most one.
            return database.QueryAsync<ServiceFirmupdateWallet>($"SELECT * FROM [{nameof(ServiceFirmupdateWallet)}]");
        }

        public Task<List<ModelImport>> GetParticularModelusingModelNoAsync(string model_num, int regionId)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("PeltarenDB::GetParticularModelusingModelNoAsync(), Getting data");

            // Discard the record where hash = 0 which is failed data.
            return database.QueryAsync<ModelImport>
                (@"SELECT A.ModelImportId, A.ModelNo, A.ImportStatus,A.Description,A.Hash FROM [ModelImport] A, [RegionModelMap] B Where A.ModelImportId = B.ModelImportId and B.RegionID =" + regionId + " And ModelNo = ? And A.Hash != 0", model_num);
        }

        public async Task UpdateFlashingDataWithFileNameAndHash(string fileName, string fileHash)
        {
            try
            {
                // Sets the hash on every FlashWallet row with this file name, whichever model it
                // belongs to.
                await database.ExecuteAsync("UPDATE FlashWallet SET Hash = ? WHERE FileName =?", fileHash, fileName);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB:UpdateFlasingDataWithFileNameAndHash", e);
            }
        }

        public async Task UpdateSettingDataWithFileNameAndHash(string fileName, string fileHash)
        {
            try
            {
                // Like the flash variant, this updates every SettingWallet row that has the file
                // name.
                await database.ExecuteAsync("UPDATE SettingWallet SET Hash = ? WHERE FileName =?", fileHash, fileName);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB:UpdateSettingDataWithFileNameAndHash", e);
            }

        }

        public async Task UpdateModelImportDataWithFileNameAndHash(string fileName, string fileHash)
        {
            try
            {
                // On ModelImport the hash goes into FileHash, not the Hash column that marks
                // failed imports.
                await database.ExecuteAsync("UPDATE ModelImport SET FileHash = ? WHERE FileName =?", fileHash, fileName);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB:UpdateModelImportDataWithFileNameAndHash", e);
            }

        }

        public Task<List<SettingWallet>> GetSettingByModelImportId(int id)
        {
            // No ORDER BY here, unlike GetSettingByModel. The "SF" branch of GetFileRecordAsync
            // uses this one, so its order is whatever SQLite yields.
            return database.QueryAsync<SettingWallet>($"SELECT * FROM [{nameof(SettingWallet)}] where ModelImportId = {id}");
        }

        public  Task<List<FlashWallet>> GetFlashByFileNameAndModelId(int id, string fileName)
        {
            // Narrows to one model and one exact file name.
            return database.QueryAsync<FlashWallet>($"SELECT * FROM [{nameof(FlashWallet)}] where ModelImportId = {id}" + " and FileName =?", fileName);
        }

        public  Task<int> InsertTestScriptWalletAsync(TestScriptWallet data)
        {
            return database.InsertAsync(data);
        }

        public Task<int> UpdateTestScriptDownloadFileData(TestScriptWallet setting)
        {
            return database.UpdateAsync(setting);
        }

        public Task<List<TestScriptWallet>> GetTestScriptByModelImportId(int id)
        {
            // Returns all test script rows of one model, unsorted.
            return database.QueryAsync<TestScriptWallet>($"SELECT * FROM [{nameof(TestScriptWallet)}] where ModelImportId = {id}");
        }

        public async Task UpdateTestScriptDataWithFileNameAndHash(string fileName, string fileHash)
        {
            try
            {
                // Touches every TestScriptWallet row with this file name.
                await database.ExecuteAsync("UPDATE TestScriptWallet SET Hash = ? WHERE FileName =?", fileHash, fileName);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB:UpdateTestScriptDataWithFileNameAndHash", e);
            }

        }

        public Task<List<TestScriptWallet>> GetTestScriptByName(string name)
        {
            return database.QueryAsync<TestScriptWallet>($"SELECT * FROM [{nameof(TestScriptWallet)}] where FileName = ?", name);
        }

        /// <summary>
        /// Returns a uniform list whichever table the code selects. A modelImportId of -1 means
        /// "look up by name". Any other value looks up by model and ignores name entirely.
        /// </summary>
        public async Task<List<TestScriptWallet>> GetFileRecordAsync(string name, string fileType, int modelImportId = -1)
        {
            var listTSWallet = new List<TestScriptWallet>();

            switch (fileType)
            {
                case "TS":
                    // For "TS", the rows are already TestScriptWallet objects and go into the
                    // result unchanged.
                    var listTS = (modelImportId == -1) ? await GetTestScriptByName(name) : await GetTestScriptByModelImportId(modelImportId);
                    listTSWallet = listTS;
                    break;

                case "SF":
                    var listSetting = (modelImportId == -1) ? await GetSettingByName(name) : await GetSettingByModelImportId(modelImportId);

                    foreach(var item in listSetting)
                    {
                        // Each setting row is copied into a TestScriptWallet; the converter keeps
                        // its SettingWalletId as TestScriptWalletId.
                        listTSWallet.Add(ConvertSetting2TSObject(item));      
                    }

                    break;

                case "FW":
                    // By model, flash rows come from GetFlashByModel, so the highest FlashWalletId
                    // is first. By name, they come unsorted from GetFlashByName.
                    var listFlash = (modelImportId == -1) ? await GetFlashByName(name) : await GetFlashByModel(modelImportId);

                    foreach (var item in listFlash)
                    {
                        listTSWallet.Add(ConvertFirmware2TSObject(item));
                    }

                    break;

                default:
                    // An unknown code is logged and an empty list is returned, not null.
                    AppFactory.Resolve<ILoggerService>().LogError("Not handled type. File Type : "+ fileType, null);
                    break;
            }
            return listTSWallet;
        }

        /// <summary>
        /// Inserts into the table chosen by data.FileType. The return is InsertAsync's row count
        /// for a known code and -1 for an unknown one.
        /// </summary>
        public async Task<int> InsertFileRecordAsync(TestScriptWallet data)
        {
            switch (data.FileType)
            {
                case "TS":
                 return   await InsertTestScriptWalletAsync(data);

                case "SF":
                    // Converting copies TestScriptWalletId into SettingWalletId, so the id on data
                    // goes with the insert.
                    var setting = ConvertTS2Setting(data);
                  return  await InsertSettingWalletAsync(setting);

                case "FW":
                    var flash = ConvertTS2Flash(data);
                  return  await InsertFlashWalletAsync(flash);

                default:
                    AppFactory.Resolve<ILoggerService>().LogError("Not handled type. File Type : " + data.FileType, null);
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Routes an update the same way as the insert. Because the converters copy the id across,
        /// a record read through GetFileRecordAsync returns to the row it came from.
        /// </summary>
        public async Task<int> UpdateFileRecordAsync(TestScriptWallet data)
        {

            switch (data.FileType)
            {
                case "TS":
                   return  await UpdateTestScriptDownloadFileData(data);

                case "SF":
                    var setting = ConvertTS2Setting(data);
                    return await UpdateSettingDownloadFileData(setting);

                case "FW":
                    var flash = ConvertTS2Flash(data);
                    return await UpdateFlashDownloadFileData(flash);

                default:
                    AppFactory.Resolve<ILoggerService>().LogError("File Type Not Handled - File Type : " + data.FileType, null);
                    break;
            }

            // Returns -1 when the code matched no table, after logging it.
            return -1;
        }

        /// <summary>
        /// Chooses which wallet table receives the new hash. The called methods already log and
        /// swallow their own database errors.
        /// </summary>
        public async Task UpdateFileRecordWithFileNameAndHash(string fileName, string fileHash, string fileType)
        {
            try
            {
                switch (fileType)
                {
                    case "TS":
                        await UpdateTestScriptDataWithFileNameAndHash(fileName, fileHash);
                        break;

                    case "SF":
                        await UpdateSettingDataWithFileNameAndHash(fileName, fileHash);
                        break;

                    case "FW":
                        await UpdateFlashingDataWithFileNameAndHash(fileName, fileHash);
                        break;

                    default:
                        AppFactory.Resolve<ILoggerService>().LogError("File Type Not Handled - File Type : " + fileType, null);
                        break;
                }
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PeltarenDB:UpdateFileRecordWithFileNameAndHash", e);
            }

        }

        /// <summary>
        /// Deletes only the wallet rows of one file type for the model. FlashUpdateDetails and
        /// SettingUpdateDetails rows are not touched here.
        /// </summary>
        public async Task DeleteModelFilesAsync(int modelImportId, string fileType)
        {
            switch (fileType)
            {
                case "TS":
                    // The model id is placed into the SQL text, because DeleteFileRecordAsync
                    // passes no parameters.
                    await DeleteFileRecordAsync($"Delete From [{nameof(TestScriptWallet)}] Where ModelImportId = {modelImportId}");
                    break;
                case "SF":
                    await DeleteFileRecordAsync($"Delete From [{nameof(SettingWallet)}] Where ModelImportId = {modelImportId}");
                    break;
                case "FW":
                   await DeleteFileRecordAsync($"Delete From [{nameof(FlashWallet)}] Where ModelImportId = {modelImportId}");
                    break;
                default:
                    AppFactory.Resolve<ILoggerService>().LogError("File Type Not Handled - File Type : " + fileType, null);
                    break;
            }
        }

        private async Task DeleteFileRecordAsync(string query)
        {
            // Runs one command with no bound parameters and discards the affected row count.
            await database.ExecuteAsync(query);
        }

        /// <summary>
        /// Maps field for field. SettingDownloadDate goes into TestScripDownloadDate, and
        /// SettingWalletId becomes TestScriptWalletId, so ConvertTS2Setting can reverse the
        /// mapping.
        /// </summary>
        private TestScriptWallet ConvertSetting2TSObject(SettingWallet settingWallet)
        {
            return new  TestScriptWallet
            {
                DocumentDescription = settingWallet.DocumentDescription,
                FileName = settingWallet.FileName,
                FileType = settingWallet.FileType,
                Hash = settingWallet.Hash,
                LocalPath = settingWallet.LocalPath,
                ModelImportId = settingWallet.ModelImportId,
                NodeAddress = settingWallet.NodeAddress,
                PartDescription = settingWallet.PartDescription,
                PartNumber = settingWallet.PartNumber,
                ReleaseDate = settingWallet.ReleaseDate,
                Status = settingWallet.Status,
                StatusMessage = settingWallet.StatusMessage,
                TestScripDownloadDate = settingWallet.SettingDownloadDate,
                TestScriptWalletId = settingWallet.SettingWalletId
            };
        }

        /// <summary>
        /// Mirrors ConvertSetting2TSObject for flash rows: FlashDownloadDate and FlashWalletId go
        /// into the shared date and id fields.
        /// </summary>
        private TestScriptWallet ConvertFirmware2TSObject(FlashWallet flashWallet)
        {
            return new TestScriptWallet
            {
                DocumentDescription = flashWallet.DocumentDescription,
                FileName = flashWallet.FileName,
                FileType = flashWallet.FileType,
                Hash = flashWallet.Hash,
                LocalPath = flashWallet.LocalPath,
                ModelImportId = flashWallet.ModelImportId,
                NodeAddress = flashWallet.NodeAddress,
                PartDescription = flashWallet.PartDescription,
                PartNumber = flashWallet.PartNumber,
                ReleaseDate = flashWallet.ReleaseDate,
                Status = flashWallet.Status,
                StatusMessage = flashWallet.StatusMessage,
                TestScripDownloadDate = flashWallet.FlashDownloadDate,
                TestScriptWalletId = flashWallet.FlashWalletId
            };
        }

        /// <summary>
        /// The reverse of ConvertSetting2TSObject. TestScriptWalletId returns as SettingWalletId;
        /// for example, id 12 read as "SF" is written back to SettingWalletId 12.
        /// </summary>
        private SettingWallet ConvertTS2Setting(TestScriptWallet tsWallet)
        {
            return new SettingWallet
            {
                DocumentDescription = tsWallet.DocumentDescription,
                FileName = tsWallet.FileName,
                FileType = tsWallet.FileType,
                Hash = tsWallet.Hash,
                LocalPath = tsWallet.LocalPath,
                ModelImportId = tsWallet.ModelImportId,
                NodeAddress = tsWallet.NodeAddress,
                PartDescription = tsWallet.PartDescription,
                PartNumber = tsWallet.PartNumber,
                ReleaseDate = tsWallet.ReleaseDate,
                Status = tsWallet.Status,
                StatusMessage = tsWallet.StatusMessage,
                SettingDownloadDate = tsWallet.TestScripDownloadDate,
                SettingWalletId = tsWallet.TestScriptWalletId
            };
        }

        /// <summary>
        /// The reverse of ConvertFirmware2TSObject, used by the "FW" insert and update routes. The
        /// shared id becomes FlashWalletId again.
        /// </summary>
        private FlashWallet ConvertTS2Flash(TestScriptWallet tsWallet)
        {
            return new FlashWallet
            {
                DocumentDescription = tsWallet.DocumentDescription,
                FileName = tsWallet.FileName,
                FileType = tsWallet.FileType,
                Hash = tsWallet.Hash,
                LocalPath = tsWallet.LocalPath,
                ModelImportId = tsWallet.ModelImportId,
                NodeAddress = tsWallet.NodeAddress,
                PartDescription = tsWallet.PartDescription,
                PartNumber = tsWallet.PartNumber,
                ReleaseDate = tsWallet.ReleaseDate,
                Status = tsWallet.Status,
                StatusMessage = tsWallet.StatusMessage,
                FlashDownloadDate = tsWallet.TestScripDownloadDate,
                FlashWalletId = tsWallet.TestScriptWalletId
            };
        }

        #endregion TestScriptWallet
    }

}
