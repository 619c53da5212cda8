// ReSharper disable InconsistentNaming

namespace TALVONIA
{

    /// <summary>
    /// The values are the API numbers themselves and are cast to byte when messages are built; for
    /// example, (byte)API220 is 220. API_MAX has no explicit value, so it is one more than API221,
    /// namely 222, which still fits in a byte. The list has gaps such as 6, 8 and 13 to 16, so
    /// API_MAX is not a count of members.
    /// </summary>
    public enum API_NUMBER
    {
        /// <summary>
        /// NOAPI is 0, the default value of the enum, so an unassigned API_NUMBER field reads as
        /// NOAPI.
        /// </summary>
        NOAPI           = 0,
        API001          = 1,
        API002          = 2,
        API003          = 3,
        API004          = 4,
        API005          = 5,
        API007          = 7,
        API009          = 9,
        API010          = 10,
        API011          = 11,
        API012          = 12,
        API017          = 17,
        API018          = 18,
        API019          = 19,
        API020          = 20,
        API141          = 141,
        API201          = 201,
        API220          = 220,
        API221          = 221,
        API_MAX
    }

    /// <summary>
    /// The values are hexadecimal. After READ_MEM_32B (0x09) the next value is 0x10, which is 16,
    /// leaving 0x0A to 0x0F unused. PUBLISH_WAKEUP (0x1E) and PUBLISH_ACK_WAKEUP (0x1F) sit at the
    /// top of the range.
    /// </summary>
    public enum OPCODES_API001
    {
        PUBLISH_ACK                      = 0x01,
        PUBLISH_HEARTBEAT                = 0x02,
        SET_HEARTBEAT                    = 0x03,
        PUBLISH_MEM                      = 0x04,
        READ_MEM_24B                     = 0x05,
        READ_EE                          = 0x06,
        SEND_EVENTS                      = 0x07,
        PUBLISH_EE                       = 0x08,
        READ_MEM_32B                     = 0x09,
        PUBLISH_HEARTBEAT_PERIOD         = 0x10,
        MAX_MESSAGE_SIZE                 = 0x11,
        PUBLISH_WAKEUP                   = 0x1E,
        PUBLISH_ACK_WAKEUP               = 0x1F
    }
    
    /// <summary>
    /// Each odd value is a request and the next even value is its publication; for example,
    /// GET_API_INFO is 0x05 and PUBLISH_API_INFO is 0x06. The API 3 builders use only the even
    /// values.
    /// </summary>
    public enum OPCODES_API003
    {
        FIND_REVEAL_NODES                = 0x01,
        PUBLISH_REVEAL_NODES             = 0x02,
        GET_REVEAL_APIS                  = 0x03,
        PUBLISH_REVEAL_APIS              = 0x04,
        GET_API_INFO                     = 0x05,
        PUBLISH_API_INFO                 = 0x06,
        GET_INSTANCE_INFO                = 0x07,
        PUBLISH_INSTANCE_INFO            = 0x08
    }

    /// <summary>
    /// The builders in API005WaitableMessages use 0x02 to 0x07 and 0x15 to 0x18. 0x19 is absent
    /// between HMI_PUB_LLI_CONFIG and SET_TEST_STORAGE.
    /// </summary>
    public enum OPCODES_API005
    {
        SET_LOAD                         = 0x01,
        GET_PUB_LOAD_DATA                = 0x02,
        GET_PUB_LLI_DATA                 = 0x03,
        GET_PUB_GI_CONVERTED_DATA        = 0x04,
        GET_PUB_ALL_LOAD_CONFIGURATION   = 0x05,
        GET_PUB_ALL_LLI_CONFIGURATION    = 0x06,
        GET_PUB_ALL_GI_CONFIGURATION     = 0x07,
        PUB_EVENT                        = 0x08,
        CALL_DEBUG_FUNCTION              = 0x10,
        DEBUG_LABEL                      = 0x11,
        SET_DEBUG_VARIABLE               = 0x12,
        HMI_SET_OBJECT                   = 0x13,
        HMI_PLAY_SOUND                   = 0x14,
        HMI_PUB_GI                       = 0x15,
        HMI_PUB_LLI                      = 0x16,
        HMI_PUB_GI_CONFIG                = 0x17,
        HMI_PUB_LLI_CONFIG               = 0x18,
        SET_TEST_STORAGE                 = 0x1A,
        ENGAGE_TEST_CYCLE                = 0x1B,
        PHASE_TEST_CYCLE                 = 0x1C,
        EXTRACT_LOADS                    = 0x1D,
        EXTRACT_GIS                      = 0x1E,
        JUMP_STEP                        = 0x1F
    }

    /// <summary>
    /// The values are sparse, with 0x02, 0x04, 0x05 and others skipped. 0x1E and 0x1F are DEBUG and
    /// ERROR.
    /// </summary>
    public enum OPCODES_API007
    {
        MEM_WRITE_RAM_24BIT              = 0x01,
        MEM_WRITE_RAM_32BIT              = 0x03,
        REQ_SEGMENT_INFO                 = 0x06,
        REQ_SEGMENT_ALL_DATA             = 0x08,
        REQ_PUB_SETTING_FILE_INFO        = 0x0B,
        REQ_PUB_HMI_SETTING_FILE_DATA    = 0x0C,
        REQ_PUB_SETTING_FILE_TABLE_SIZE  = 0x0D,
        REQ_PUB_SETTING_FILE_TABLE       = 0x0E,
        ERASE_FLASH                      = 0x0F,
        WRITE_FLASH                      = 0x10,
        FLASH_PROCESS_DONE               = 0x11,
        REQ_PUB_FLASH_ALIGNMENT          = 0x12,
        REQ_PUB_SETTINGS_FILE_INFO_BY_ID = 0x13,
        REQ_PUB_SETTINGS_FILE_DATA_BY_ID = 0x14,
        REQ_PUB_SETTINGS_FILE_DISPLACEMENT_INFO = 0x15,
        REQ_PUB_SETTINGS_FILE_DISPLACEMENT_DATA = 0x16,
        DEBUG                            = 0x1E,
        ERROR                            = 0x1F
    }

    /// <summary>
    /// 0x02 is not defined. FORCE_RESET is the opcode that GetPublishResetMessage uses.
    /// </summary>
    public enum OPCODES_API009
    {
        FORCE_RESET                      = 0x01,
        REQUEST_LOW_POWER_MODE           = 0x03,
        REQUEST_WHO_WAKE_SYSTEM          = 0x04
    }

    /// <summary>
    /// Values jump from 0x0E to 0x12, leaving 0x0F to 0x11 undefined.
    /// </summary>
    public enum OPCODES_API010
    {
        REQUEST_SPECIFIC_VARIABLE                    = 0x01,
        PUBLISH_SPECIFIC_VARIABLE                    = 0x02,
        ENABLE_PERIODIC_DATA                         = 0x03,
        PUBLISH_STREAM_DATA                          = 0x04,
        DESELECT_ALL_VARIABLES                       = 0x05,
        SELECT_ALL_VARIABLES                         = 0x06,
        DESELECT_SPECIFIC_VARIABLES                  = 0x07,
        SELECT_SPECIFIC_VARIABLES                    = 0x08,
        SETUP_PERIODIC_PUBLICATION                   = 0x09,
        DEFINE_MEMORY_MAPPED_VARIABLE                = 0x0A,
        UNDEFINE_MEMORY_MAPPED_VARIABLE              = 0x0B,
        CONFIGURE_ONCHANGE_BEHAVIOR                  = 0x0C,
        REQUEST_FIXED_VARIABLE_METADATA              = 0x0D,
        PUBLISH_FIXED_VARIABLE_METADATA              = 0x0E,
        REQUEST_ACQUISITION_CONFIGURATION            = 0x12,
        PUBLISH_ACQUISITION_CONFIGURATION            = 0x13,
        REQUEST_NUMBER_OF_VARIABLES                  = 0x14,
        PUBLISH_NUMBER_OF_VARIABLES                  = 0x15,
        WRITE_FIXED_VARIABLE                         = 0x16
    }

    public enum OPCODES_API011
    {
        REQ_PUB_IDENT_TABLE              = 0x01,
        REQ_PUB_IDENT_TABLE16B           = 0x02,
        REQ_PUB_STATUS                   = 0x03,
        REQ_PUB_REGULATIONS              = 0x04,
        SET_REGULATIONS                  = 0x05,
        REQ_PUB_MODE                     = 0x06,
        SET_MODE                         = 0x07,
        MODE_HEARTBEAT                   = 0x08,
        REG_POSITION_BY_ID               = 0x09,
        REG_NUM_CYCLES                   = 0x0A,
        REG_PUB_STATUS_STRUCTURE         = 0x0B,
        REG_PUB_FUNCTIONS_ID             = 0x0C,
        REG_PUB_CYCLE_NAMES              = 0x0D
    }

    /// <summary>
    /// STOP_SOUND (0x0A) is listed last but falls numerically between REQ_PUB_GIS (0x05) and
    /// SET_VIEW_ELEMENTS (0x10). Declaration order does not affect the values.
    /// </summary>
    public enum OPCODES_API012
    {
        REQ_PUB_LOAD_INFO                = 0x01,
        REQ_PUB_GI_INFO                  = 0x02,
        REQ_PUB_LOADS                    = 0x03,
        SET_LOADS                        = 0x04,
        REQ_PUB_GIS                      = 0x05,
        SET_VIEW_ELEMENTS                = 0x10,
        PUBLISH_KEY_STATUS               = 0x11,
        PLAY_SOUND                       = 0x12,
        SET_VOLUME                       = 0x13,
        STOP_SOUND                       = 0x0A
    }

    public enum OPCODES_API017
    {
        REQUEST_TOUCH_DATA               = 0x01,
        PUB_TOUCH_DATA                   = 0x03
    }

    public enum OPCODES_API018
    {
        GENERATE_FAULT                   = 0x02,
        CLEAR_SAVED_FAULT                = 0x03,
        REQ_PUB_SAVED_FAULT_CODE         = 0x05,
        REQ_PUB_STATISTICS               = 0x06,
        REB_PUB_DIAGNOSTIC_CONFIG        = 0x1E
    }

    /// <summary>
    /// STORE_STATIC_DATA (0x1F), SET_CALIBRATION_DATA (0x0E) and REQ_CALIBRATION_DATA (0x0F) are
    /// declared out of numeric order. The values run from 0x01 to 0x10, plus 0x1F.
    /// </summary>
    public enum OPCODES_API019
    {
        REQ_PUB_APPLIANCE_DATA           = 0x01,
        SET_APPLIANCE_DATA               = 0x02,
        REQ_PUB_BOARD_DATA               = 0x03,
        SET_BOARD_DATA                   = 0x04,
        REQ_PUB_PROJECT_DATA             = 0x05,
        REQ_PUB_SERVICE_DATA             = 0x06,
        SET_SERVICE_DATA                 = 0x07,
        REQ_PUB_FVT_DATA                 = 0x08,
        SET_FVT_DATA                     = 0x09,
        SET_FVT_DATA_BYTES_RESULT        = 0x0A,
        REQ_PUB_EOL_DATA                 = 0x0B,
        SET_EOL_DATA                     = 0x0C,
        SET_EOL_DATA_BYTES_RESULT        = 0x0D,
        STORE_STATIC_DATA                = 0x1F,
        REQ_CALIBRATION_DATA             = 0x0F,
        SET_CALIBRATION_DATA             = 0x0E,
        REQ_CLASSB_SIGNATURE_DATA        = 0x10

    }

    /// <summary>
    /// Members are not in numeric order, and their values range from 0x05 to 0x15.
    /// </summary>
    public enum OPCODES_API141
    {
        SET_DIAGNOSTIC_MODE              = 0x06,
        GET_LINK_STATUS                  = 0x05,
        GET_UNIQUE_ID                    = 0x0F,
        SET_FACTORY_DEFAULT              = 0x0A,
        GET_ANTENNA_RSSI                 = 0x0B,
        OPERATION_COMMAND                = 0x14,
        RADIO_COMMAND                    = 0x15,
        MAC_ADDRESS                      = 0x0D
    }
    /// <summary>
    /// Request and publish share each value from 0x03 to 0x05, so a value such as 0x04 maps to two
    /// names. Enum.GetName or ToString may return either name, and comparisons by value treat the
    /// pair as equal.
    /// </summary>
    public enum OPCODES_API201
    {
        UNLOCK_DEVICE = 0x01,
        LOCK_DEVICE = 0x02,
        REQUEST_DEVICE_KEY = 0x03,
        PUBLISH_DEVICE_KEY = 0x03,
        REQUEST_DEVICE_ATTRIBUTE = 0x04,
        PUBLISH_DEVICE_ATTRIBUTE = 0x04,
        REQUEST_DEVICE_LOCK_STATUS = 0x05,
        PUBLISH_DEVICE_LOCK_STATUS = 0x05
    }

    /// <summary>
    /// API220WaitableMessages builds messages with both values: MCI_ERROR_COMMAND (0x08) and
    /// FVT_COMMAND (0x12).
    /// </summary>
    public enum OPCODES_API220
    {
        MCI_ERROR_COMMAND                = 0x08,
        FVT_COMMAND                      = 0x12,
    }

    /// <summary>
    /// KEEP_RUNNING and PUBLISH_EVENT are both 0x03, and DATA_PUBLICATION_PERIOD and PERIODIC_DATA
    /// are both 0x09, so each pair cannot be told apart once stored. CLEAR_FAILURE_FLAGS, STOP and
    /// RUN are listed last but fill 0x02, 0x04 and 0x05.
    /// </summary>
    public enum OPCODES_API221
    {
        FAILURE_FLAGS                    = 0x01,
        KEEP_RUNNING                     = 0x03,
        PUBLISH_EVENT                    = 0x03,
        MOTION_BEHAVIOR                  = 0x06,
        MOTOR_STATUS                     = 0x07,
        ANALOG_DATA                      = 0x08,
        DATA_PUBLICATION_PERIOD          = 0x09,
        PERIODIC_DATA                    = 0x09,
        ADD_ANALOG_CHANNELS_BITMAP       = 0x0A,
        REMOVE_ANALOG_CHANNELS_BITMAP    = 0x0B,
        PERIODIC_DATA_STATUS             = 0x0C,
        WASH                             = 0x0D,
        ROTATE_X_DEGREES                 = 0x0E,
        PULSE_IMMEDIATE                  = 0x0F,
        PULSE_MODIFY                     = 0x10,
        PULSE_QUEUE                      = 0x11,
        CLEAR_FAILURE_FLAGS              = 0x02,
        STOP                             = 0x04,
        RUN                              = 0x05,

    }

    /// <summary>
    /// Values run from 0 to 15 with no gaps. IDLE is 0 and is therefore the value of an unset
    /// field, while INITIALIZE takes the highest value, 15.
    /// </summary>
    public enum SFDownloadState
    {
        IDLE                             = 0,
        STARTING                         = 1,
        LOAD_FILE                        = 2,
        REQUEST_REVEAL_MSG_SIZE          = 3,
        REQUEST_SF_INFOR                 = 4,
        SET_MODE                         = 5,
        REQUEST_FLASH_ALIGNMENT          = 6,
        ERASE_FLASH                      = 7,
        WRITE_DATA                       = 8,
        WRITE_DATA_COMPLETE              = 9,
        DOWNLOAD_COMPLETE                = 10,
        DOWNLOAD_CANCELED                = 11,
        DOWNLOAD_ERROR                   = 12,
        END_PROCESS                      = 13,
        WAIT_FOR_HMI_RESET               = 14,
        INITIALIZE                       = 15
    }

}

namespace TALVONIA.DeviceMessages
{
    /// <summary>
    /// ACK is 0, so a default-initialized result reads as ACK rather than TIMEOUT or CANCELLED.
    /// </summary>
    public enum DeviceMessageRequestResult
    {
        ACK                              = 0,
        TIMEOUT                          = 1,
        CANCELLED                        = 2
    }
}
