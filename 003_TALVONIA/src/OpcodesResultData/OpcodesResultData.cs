using System;

namespace TALVONIA.OpcodesResultData
{
    /// <summary>
    /// Backed by sbyte so each code fits one signed reply byte; the hex in each comment is that
    /// byte, e.g. -7 is 0xF9. Zero is the only success value.
    /// </summary>
    public enum StartMotorFVTErrorCodes : sbyte
    {
        MCI_CMD_INDEX_OUT_RANGE = -7,   //!< 0xF9 The specified command is out of range
        MCI_CMD_STOP_REQUESTED = -6,    //!< 0xFA Executed command was interrupted because another command was submitted
        MCI_CMD_PARAM_NOT_LOADED = -5,  //!< 0xFB Executed command had invalid parameters
        MCI_CMD_TIMEOUT = -4,           //!< 0xFC Executed command reached timeout
        MCI_CMD_RAMP_OUT_OF_RANGE = -3, //!< 0xFD Provided ramp value is out of range
        MCI_CMD_SPEED_OUT_OF_RANGE = -2,//!< 0xFE Provided target speed is out of range
        MCI_CMD_DENIED = -1,            //!< 0xFF Command is denied
        MCI_CMD_ACCEPTED = 0,           //!< 0x00 Command was accepted
    }

    /// <summary>
    /// Values start at 1, so a zero-filled field matches no command.
    /// </summary>
    public enum StartRegulation
    {
        KEEP_CURRENT_STATE = 1,
        SUBMIT_START = 2,
        RESET_CYCLE = 3,
        PAUSE = 4,
        RESET_FAULT = 5,
        RESTART_CONDITION = 6,
    }

    /// <summary>
    /// Zero means an error was found, so a default Status reads as a fault, not as stopped.
    /// </summary>
    public enum Status
    {
        ANY_ERROR_FOUND = 0,
        IS_MOTOR_STOPPED = 1,
        REACHED_TARGET = 2,
        IS_IDLE = 3,
        MOTOR_RUNNING = 4
    }

    /// <summary>
    /// End-of-line tests take 0 to 2 and service tests continue at 3, so both share one numbering.
    /// </summary>
    public enum TestCycles
    {
        EOL_TEST_0 = 0,
        EOL_TEST_1 = 1,
        EOL_TEST_2 = 2,
        SERVICE_TEST_0 = 3,
        SERVICE_TEST_1 = 4
    }

    /// <summary>
    /// Numbering starts at 1, leaving zero as no type.
    /// </summary>
    public enum VariableDataTypes
    {
        Byte = 1,
        UInt16 = 2,
        UInt32 = 3,
        UInt64 = 4,
        SByte = 5,
        Int16 = 6,
        Int32 = 7,
        Int64 = 8,
        Single = 9,
        Double = 10,
        Array = 11,
        Regulation = 12,
        Q15 = 13,
        TTE_Visualizer = 14
    }
}
