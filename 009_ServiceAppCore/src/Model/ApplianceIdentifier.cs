using TALVONIA.OpcodesResultData;
using System;

namespace ServiceApp.Core.Model
{
    #pragma warning disable IDE1006 // Naming Styles
    /// <summary>
    /// Carries one appliance's setting file and firmware file update data, plus the serial and
    /// model numbers and appliance data gathered once the update runs. Fields are public fields,
    /// not properties.
    /// </summary>
    public class ApplianceIdentifier
    {
        #region Setting File Update Fields
        // used for "presentment" to user for confirmation of update, so a user-readable value is needed (not the formal model number)
        public string ModelName;

        // valid values:
        // C:\Users\Public\Documents\Solvarex\CoilonModules_2_3\34648002\argonaut.json
        public string JsonFilePath;

        // argonaut.json
        public string JsonFileName;
        /// <summary>
        /// Path of the firmware binary, the counterpart of SettingFilePath in the firmware region.
        /// </summary>
        public string FirmwareFilePath;

        // C:\Users\Public\Documents\Solvarex\CoilonModules_2_3\34648002\files\settings.bin
        public string SettingFilePath;

        // "part_number": "34655441A",
        public string SettingFileNewPartNumber;
        /// <summary>
        /// Part number now on the appliance; compared with SettingFileNewPartNumber when offering
        /// an update.
        /// </summary>
        public string SettingFileCurrentPartNumber;

        // "release_date": "2018/06/04",
        public DateTime SettingFileReleaseDate;

        // 1000010 is the node address for settings.bin
        public string SettingFileNodeAddress;
        #endregion
        #region Firmware File Update Fields
        // "file_path": "files/CoilonBLE.bin",

        // "part_number": "33661203",
        public string FirmwareFileNewPartNumber;
        /// <summary>
        /// Part number now on the appliance; compared with FirmwareFileNewPartNumber when offering
        /// an update.
        /// </summary>
        public string FirmwareFileCurrentPartNumber;

        // "release_date": "2018/07/20",
        public DateTime FirmwareFileReleaseDate;

        // 2000010 is the node address for the firmware file (hmi.bin in both 33661204 and 34648002)
        public string FirmwareFileNodeAddress;
        #endregion
        #region Update Process Results Collection Fields
        /// <summary>
        /// Filled in from the update process results, not from the settings or firmware JSON.
        /// </summary>
        public string UpdateSerialNumber;
        public string UpdateModelNumber;
        public ApplianceData ApplianceData;
        #endregion
    }
    #pragma warning restore IDE1006 // Naming Styles
}
