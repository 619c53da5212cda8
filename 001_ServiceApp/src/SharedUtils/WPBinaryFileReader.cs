/*
 * Reads a firmware record file, fills address gaps with 0xFF and collects CRC32, start address and
 * size for an update. The file is parsed into a DatasetReadWrite.RecordFile, gaps are filled
 * before the figures are taken so they include the filler, and the record is then saved as a
 * GeneralRecord beside the input under a changed extension. A missing input file gives null.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using System.IO;

namespace SharedUtils
{
    public static class WPBinaryFileReader
    {
        #region Public methods

        /// <summary>
        /// Method to get firmware file details.
        /// </summary>
        /// <param name="filePath">Binary file storage path</param>
        /// <param name="changeFormat">Format Extension</param>
        /// <returns>Firmware Record Updated</returns>
        public static FirmwareUpdateRecord GetFirmwareFileDetails(string filePath, string changeFormat)
        {
            FirmwareUpdateRecord fileRecord = new FirmwareUpdateRecord();
            if (File.Exists(filePath) == false)
            {
                AppFactory.Resolve<ILoggerService>().LogError("Firmware Update File not available!!!", null);
                return null;
            }

            DatasetReadWrite.RecordFile record;
            // The input stream is closed once parsing ends; the rest of the work uses the
            // in-memory record.
            using (FileStream file_in = new FileStream(filePath, FileMode.Open))
            {
                record = new DatasetReadWrite.RecordFile(file_in);
            }

            // Must run before PopulateFirmwareRecord so the CRC and size cover the 0xFF filler as
            // well as the data.
            record.MemoryRecord.FillAddressGapsOnData(byte.MaxValue);
            PopulateFirmwareRecord(fileRecord, record);

            //Output a binary file at same location as the general record.
            record.FileRecordType = DatasetReadWrite.RecordFile.RecordType.GeneralRecord;
            string filePathBin = string.Empty;
            // With an empty changeFormat no output is written and BinaryFilePath stays empty.
            // Otherwise "update.dat" with "bin" becomes "update.bin", replacing any earlier file.
            if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(changeFormat))
            {
                filePathBin = Path.ChangeExtension(filePath, changeFormat);
                File.Delete(filePathBin);
                using (FileStream file_out = new FileStream(filePathBin, FileMode.Create))
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("Created Bin file stored in local.");
                    record.SaveRecord(file_out);
                }
            }
            fileRecord.BinaryFilePath = filePathBin;
            return fileRecord;
        }

        /// <summary>
        /// Method to populate firmware record
        /// </summary>
        /// <param name="input">Updated File Record</param>
        /// <param name="firmwareFile">Firmware File</param>
        /// <returns>Updated File Record</returns>
        private static FirmwareUpdateRecord PopulateFirmwareRecord(FirmwareUpdateRecord input, DatasetReadWrite.RecordFile firmwareFile)
        {
            // Passes UInt32.MaxValue as the argument to the library's CRC32 calculation.
            input.CRC32 = firmwareFile.MemoryRecord.CalculateDataCrc32(UInt32.MaxValue);
            input.StartAddress = firmwareFile.MemoryRecord.GetStartAddress();
            input.TotalBinFileSize = firmwareFile.MemoryRecord.Data.Count;
            return input;
        }
        #endregion
    }
}
