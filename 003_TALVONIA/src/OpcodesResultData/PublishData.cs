/*
 * Opcode bytes for the API 5 data notifications, each a const taken from the matching
 * OPCODES_API005 member, so a packet's opcode byte can be compared with it directly or used as a
 * switch label.
 */
namespace TALVONIA.OpcodesResultData
{
    /// <summary>
    /// Opcodes of the data notifications (API 5) that the module acknowledges.
    /// </summary>
    public static class PublishData
    {
        /// <summary>
        /// Each cast is a constant expression, so an enum member whose value does not fit in a byte
        /// would fail to compile rather than be cut down.
        /// </summary>
        public static class DataNotificationOpcodes
        {
            public const byte LoadData = (byte)OPCODES_API005.SET_LOAD;
            public const byte DebugfunctionTALVONIAAndControlHub = (byte)OPCODES_API005.CALL_DEBUG_FUNCTION;
            public const byte DebugLabelTALVONIAAndControlHub = (byte)OPCODES_API005.DEBUG_LABEL;
            public const byte DebugVarieableTALVONIAAndControlHub = (byte)OPCODES_API005.SET_DEBUG_VARIABLE;
            public const byte HmiTouchObjectTALVONIAAndControlHub = (byte)OPCODES_API005.HMI_SET_OBJECT;
            public const byte HmiSoundTALVONIAAndControlHub = (byte)OPCODES_API005.HMI_PLAY_SOUND;
            public const byte TestStorageTALVONIAAndControlHub = (byte)OPCODES_API005.SET_TEST_STORAGE;
            public const byte EngageTestCycleTALVONIAAndControlHub = (byte)OPCODES_API005.ENGAGE_TEST_CYCLE;
            public const byte PhaseTestCycleTALVONIAAndControlHub = (byte)OPCODES_API005.PHASE_TEST_CYCLE;
            public const byte ExtractLoadTALVONIAAndControlHub = (byte)OPCODES_API005.EXTRACT_LOADS;
            public const byte ExtractGisTALVONIAAndControlHub = (byte)OPCODES_API005.EXTRACT_GIS;
            public const byte JumpToStepTALVONIAAndControlHub = (byte)OPCODES_API005.JUMP_STEP;
        }
    }
}
