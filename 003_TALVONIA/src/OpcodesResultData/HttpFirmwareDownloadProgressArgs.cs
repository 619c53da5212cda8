/*
 * Carries a snapshot of a firmware download and install: timing values, bytes written and a result
 * code. The class only stores values; the constructor copies its five arguments into settable
 * properties without checks. FirmwareUpdateResults gives each outcome a fixed integer, so codes
 * keep their meaning when converted to or from numbers.
 */
namespace TALVONIA.OpcodesResultData
{
  
    public class HttpFirmwareDownloadProgressArgs
    {
        /// <summary>
        /// Arguments map one to one onto the properties of the same name, in the same order.
        /// </summary>
        public HttpFirmwareDownloadProgressArgs(int epochTimeCmdReceived, int downloadCompleteOffest, int installationCompleteOffset, int bytesWritten, FirmwareUpdateResults result )
        {
            EpochTimeCmdReceived = epochTimeCmdReceived;
            DownloadCompleteOffest = downloadCompleteOffest;
            InstallationCompleteOffset = installationCompleteOffset;
            BytesWritten = bytesWritten;
            Result = result;
        }
        /// <summary>
        /// Timing values are plain int, and this class enforces no unit or range on them.
        /// </summary>
        public int EpochTimeCmdReceived { get; set; }
        public int DownloadCompleteOffest { get; set; }
        public int InstallationCompleteOffset { get; set; }
        public int BytesWritten { get; set; }
        public FirmwareUpdateResults Result { get; set; }
        /// <summary>
        /// Explicit values run -1 for in progress, 0 and 1 for success, 2 through 33 contiguously,
        /// then 100. Values 34 to 99 are unassigned, so casting one of them yields an unnamed enum
        /// value rather than an error.
        /// </summary>
        public enum FirmwareUpdateResults
        {
            /// <summary>
            /// The only negative code, so a sign test separates an unfinished update from every
            /// outcome.
            /// </summary>
            PA_UPDATE_IN_PROGRESS                                                     =  -1,
            PA_UPDATE_SUCCESS                                                         =  0,
            /// <summary>
            /// Both 0 and 1 are success codes; 1 adds that a reboot is required.
            /// </summary>
            PA_UPDATE_SUCCESS_REBOOT_NEEDED                                           =  1,
            PA_ERROR_MEMORY_ALLOCATION                                                =  2,
            PA_ERROR_INVALID_INPUT                                                    =  3,
            PA_ERROR_FAILED_RETRIEVING_FILE_FROM_SERVER                               =  4,
            PA_ERROR_CRC_MISMATCH                                                     =  5,
            PA_ERROR_FAILED_BDF_PARSING                                               =  6,
            PA_ERROR_WAIT_FOR_RESPONSE_TIMED_OUT                                      =  7,
            PA_ERROR_FAILED_SENDING_MESSAGE                                           =  8,
            PA_ERROR_MODEL_DOES_NOT_MATCH                                             =  9,
            PA_ERROR_INVALID_NODE                                                     = 10,
            PA_ERROR_NODE_IS_NOT_UPDATEABLE                                           = 11,
            PA_ERROR_ECM_UPDATE_FAILED                                                = 12,
            PA_ERROR_PART_NUMBER_MISMATCH                                             = 13,
            PA_ERROR_MC200_UPDATE_FAILED_BUT_CONTINUE_UPDATE                          = 14,
            PA_ERROR_NOT_ENOUGH_MEMORY_TO_DOWNLOAD_ALL_RESOURCES                      = 15,
            PA_ERROR_LENGTH_ERROR_IN_DESCRIPTOR_FILE                                  = 16,
            PA_ERROR_POST_UPDATE_VERIFICATION_FAILED                                  = 17,
            PA_ERROR_FILETYPE_IS_NOT_SUPPORTED                                        = 18,
            PA_ERROR_FILETYPE_REQUIRES_PROG_ADDR_IN_UBD                               = 19,
            PA_ERROR_PROG_ADDR_NOT_IN_FIT_TABLE                                       = 20,
            PA_ERROR_PROG_END_ADDR_EXCEED_FIT_TABLE                                   = 21,
            /// <summary>
            /// The only code above 1 whose name lacks the ERROR prefix.
            /// </summary>
            PA_NEED_APPLICATION_PERMISSION_BEFORE_UPDATE                              = 22,
	        PA_ERROR_FILE_EXTENSION_NOT_SUPPORTED                                     = 23,
            PA_ERROR_FILE_EXTENSION_NOT_DSA                                           = 24,
            PA_ERROR_DSA_VERIFICATION_FAILED                                          = 25,
		    PA_ERROR_APPLIANCE_PART_NUMBER_MISMATCH                                   = 26,
            PA_ERROR_UBD_GOT_CORRUPTED                                                = 27,
		    PA_ERROR_IAP_FAILURE                                                      = 28,
		    PA_ERROR_RESTART_DURING_DOWNLOAD                                          = 29,
            PA_ERROR_RESTART_WAITING_FOR_APPL_PERMISSION                              = 30,
		    PA_ERROR_RESTART_DURING_IAP                                               = 31,
		    PA_ERROR_FAILED_UPDATING_WIFI_SW                                          = 32,
 		    PA_ERROR_FAILED_UPDATING_RADIO_SW                                         = 33,
            /// <summary>
            /// Sits apart from the contiguous 2–33 range.
            /// </summary>
            PA_ERROR_UNKNOWN                                                          = 100,
        }
    }
}
