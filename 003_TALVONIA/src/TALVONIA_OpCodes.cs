/*
 * Groups the byte values used in Reveal requests into static classes. Each AppCommands class holds
 * an API number as OPCODESETID, and the OpCodes class with the same number holds the opcodes sent
 * under that API. The later classes hold the APIs and opcodes that are answered when the handler
 * plays a device. Every value is a const cast from API_NUMBER or an OPCODES_APIxxx enum, so each
 * can serve as a switch label or an attribute argument.
 */
namespace TALVONIA
{
    // Byte constants of the requests, taken from the OPCODES_APIxxx enums of TALVONIA_ModelData.cs.

    public static class API005AppCommands
    {
        /// <summary>
        /// This is the API number for the opcodes in API05OpCodes; the API011, API018 and API019
        /// classes pair with their OpCodes classes the same way.
        /// </summary>
        public const byte OPCODESETID = (byte)API_NUMBER.API005;
    }

    public static class API05OpCodes
    {
        public const byte ReqAllLoadConfigurations = (byte)OPCODES_API005.GET_PUB_ALL_LOAD_CONFIGURATION;
        public const byte ReqAllLLIConfigurations = (byte)OPCODES_API005.GET_PUB_ALL_LLI_CONFIGURATION;
        public const byte ReqAllGIConfigurations = (byte)OPCODES_API005.GET_PUB_ALL_GI_CONFIGURATION;
        public const byte ReqHmiAllGIData = (byte)OPCODES_API005.HMI_PUB_GI;
        public const byte ReqAllHmiGIConfigurations = (byte)OPCODES_API005.HMI_PUB_GI_CONFIG;
        public const byte ReqAllHmiLLIConfigurations = (byte)OPCODES_API005.HMI_PUB_LLI_CONFIG;
    }

    public static class API011AppCommands
    {
        public const byte OPCODESETID = (byte)API_NUMBER.API011;
    }

    public static class API11OpCodes
    {
        public const byte ReqStatusData = (byte)OPCODES_API011.REQ_PUB_STATUS;
        public const byte ReqRegulationsData = (byte)OPCODES_API011.REQ_PUB_REGULATIONS;
        public const byte ReqSystemMode = (byte)OPCODES_API011.REQ_PUB_MODE;
        public const byte ReqRegulationById = (byte)OPCODES_API011.REG_POSITION_BY_ID;
        public const byte ReqCycleNumber = (byte)OPCODES_API011.REG_NUM_CYCLES;
        public const byte ReqStatusStructure = (byte)OPCODES_API011.REG_PUB_STATUS_STRUCTURE;
        public const byte ReqAllFunctions = (byte)OPCODES_API011.REG_PUB_FUNCTIONS_ID;
        public const byte ReqCycleDataById = (byte)OPCODES_API011.REG_PUB_CYCLE_NAMES;
    }

    public static class API018AppCommands
    {
        public const byte OPCODESETID = (byte)API_NUMBER.API018;
        /// <summary>
        /// ReqStatistics sits beside the API number, while the other API 18 opcodes are in
        /// API18OpCodes.
        /// </summary>
        public const byte ReqStatistics = (byte)OPCODES_API018.REQ_PUB_STATISTICS;
    }

    public static class API18OpCodes
    {
        public const byte AppReqSavedFaultCode = (byte)OPCODES_API018.REQ_PUB_SAVED_FAULT_CODE;
        public const byte ReqDiagConfig = (byte)OPCODES_API018.REB_PUB_DIAGNOSTIC_CONFIG;
    }

    public static class API019AppCommands
    {
        public const byte OPCODESETID = (byte)API_NUMBER.API019;
    }

    public static class API19OpCodes
    {
        public const byte ReqApplianceData = (byte)OPCODES_API019.REQ_PUB_APPLIANCE_DATA;
        public const byte ReqBoardData = (byte)OPCODES_API019.REQ_PUB_BOARD_DATA;
        public const byte ReqProjectData = (byte)OPCODES_API019.REQ_PUB_PROJECT_DATA;
    }

    // APIs and opcodes that the handler answers when it plays a device.

    public static class API
    {
        /// <summary>
        /// SETTINGS_REGULATIONS has the same value as API011AppCommands.OPCODESETID, because both
        /// come from API_NUMBER.API011.
        /// </summary>
        public const byte DEVICE_TO_DEVICE_COMMUNICATION = (byte)API_NUMBER.API001;
        public const byte REVEAL_UPGRADE_FIRMWARE = (byte)API_NUMBER.API007;
        public const byte SETTINGS_REGULATIONS = (byte)API_NUMBER.API011;
    }

    public static class SettingsDeviceToDeviceOpcodes
    {
        /// <summary>
        /// This opcode is answered under API 1, DEVICE_TO_DEVICE_COMMUNICATION.
        /// </summary>
        public const byte SET_MAX_PACKAGE_SIZE = (byte)OPCODES_API001.MAX_MESSAGE_SIZE;
    }

    public static class ProgramCodesOpcodes
    {
        /// <summary>
        /// The class mixes an API 1 opcode with API 7 opcodes, so an opcode byte here identifies a
        /// message only together with its API byte.
        /// </summary>
        public const byte SF_DATA_ACK = (byte)OPCODES_API001.PUBLISH_ACK;
        public const byte SF_INFO = (byte)OPCODES_API007.REQ_PUB_SETTING_FILE_INFO;
        public const byte SF_SECTION_ID = (byte)OPCODES_API007.REQ_PUB_SETTINGS_FILE_INFO_BY_ID;
        public const byte SF_SECTION_DATA = (byte)OPCODES_API007.REQ_PUB_SETTINGS_FILE_DATA_BY_ID;
    }

    public static class SettingsRegulationsOpcodes
    {
        /// <summary>
        /// L3_STATUS and L3_REG_ACK share their enum members, and so their values, with
        /// API11OpCodes.ReqStatusData and ReqRegulationsData.
        /// </summary>
        public const byte L3_STATUS = (byte)OPCODES_API011.REQ_PUB_STATUS;
        public const byte L3_REG_ACK = (byte)OPCODES_API011.REQ_PUB_REGULATIONS;
        public const byte L3_REG = (byte)OPCODES_API011.SET_REGULATIONS;
    }

    public static class ErrorCodes
    {
        /// <summary>
        /// This is the one error code defined here, with the value zero.
        /// </summary>
        public const byte NO_ERROR = 0x00;
    }
}
