/*
 * Declares byte-sized enums for device modes, reset kinds, microcontroller and platform identity,
 * erase, periodic-data and extraction switches, antenna settings, device locking, motor events and
 * motor failure flags. No logic lives here. The values of every enum fit in one byte, and where
 * 0xFF appears it is the highest value.
 */
using System.Xml.Serialization;
using TALVONIA.IAP.IAPResultData;
using Newtonsoft.Json;
using ProgramAgentLib;
using TALVONIA.DeviceMessages;
using System;

namespace TALVONIA.OpcodesResultData
{
    #region SetMode (0xA006)

    /// <summary>
    /// Mode values run from 0 to 3, and a default-initialized field reads as MODE_NORMAL.
    /// </summary>
    public enum EnumModeType
    {
        MODE_NORMAL         = 0x00,
        MODE_PROGRAMMING    = 0x01,
        MODE_BAD_SETTING_FILE  = 0x02,
        MODE_LOWPOWER       = 0x03
    }

    public enum EnumSubModeType
    {
        SUBMODE_NORMAL_INITIALIZE           = 0x00,
        SUBMODE_NORMAL_SUPERVISOR           = 0x01,
        SUBMODE_NORMAL_ERROR                = 0x02,
        SUBMODE_NORMAL_EXT_CONTROL_ENTERING = 0x03,
        SUBMODE_NORMAL_EXT_CONTROL_ENGAGED  = 0x04
    }

    #endregion
    #region SetMemMode Reset

    /// <summary>
    /// COLD is 0, so an unset ResetMode reads as a cold reset.
    /// </summary>
    public enum ResetMode
    {
        COLD = 0x00,
        WARM = 0x01,
        ENTER_IAP = 0x02
    }

    #endregion
    #region RequestDevicePubData (0x01AF,01B1)

    /// <summary>
    /// NotDefined is 0xFF rather than 0, so default(MicroVendorname) is Atmel. To mark an unknown
    /// vendor, NotDefined must be set explicitly.
    /// </summary>
    public enum MicroVendorname
    {
        Atmel           = 0x00,
        Cypress         = 0x01,
        FreeScale       = 0x02,
        NXp             = 0x03,
        Renesas         = 0x04,
        ST              = 0x05,
        NotDefined      = 0xFF

    }

    /// <summary>
    /// Codes run from 0x00 to 0x15 without gaps, grouped by vendor. Here 0 means not defined,
    /// unlike in MicroVendorname.
    /// </summary>
    public enum MicroSpecific
    {
        SPECIFIC_NOT_DEFINED = 0x00,
        // Atmel
        ATMEL_MEGA          = 0x01,
        ATMEL_SAMD20        = 0x02,
        ATMEL_SAMD21        = 0x03,
        // NXP
        NXP_MKE04Z128VLD4   = 0x04,
        NXP_MKE02Zxxx       = 0x05,
        NXP_MKE14Zxxx       = 0x06,
        NXP_MKV31xxx        = 0x07,
        NXP_MKV30xxx        = 0x08,
        // Renesas
        RENESAS_RX210       = 0x09,
        RENESAS_RX130       = 0x0A,
        RENESAS_RX24Txxx    = 0x0B,
        RENESAS_RS5X        = 0x0C,
        // ST
        ST_STM32F0X         = 0x0D,
        ST_STM32F100        = 0x0E,
        ST_STM32F101        = 0x0F,
        ST_STM32F103        = 0x10,
        ST_STM32F303        = 0x11,
        ST_STM32F40X        = 0x12,
        ST_STM32F41X        = 0x13,
        ST_STM32F42X        = 0x14,
        ST_STM32F43X        = 0x15

    }

    /// <summary>
    /// NotAvailable is 0xFF, so the default value is HAwasher.
    /// </summary>
    public enum PlatformType
    {
        // Appliances
        HAwasher        = 0x00,
        VAwasher        = 0x01,
        Refrigeration   = 0x02,
        Cooking         = 0x03,
        Dryer           = 0x04,
        Dishwasher      = 0x05,
        NotAvailable    = 0xFF

    }

    /// <summary>
    /// There are only three sparse values. default(ProductType) is 0, which has no name, so
    /// ToString on it prints "0".
    /// </summary>
    public enum ProductType
    {
        AncillaryModule = 0x05,
        DishWasher  = 0x0B,
        NotDefined  = 0xFF
    }

    /// <summary>
    /// The default value is ACU, and NotAvailable is 0xFF.
    /// </summary>
    public enum DeviceType
    {
        ACU             = 0x00,
        HMI             = 0x01,
        MCU             = 0x02,
        ExpansionACu    = 0x03,
        ExpansionHMI    = 0x04,
        ExpansionMCU    = 0x05,
        SettingFile     = 0x06,
        NotAvailable    = 0xFF
    }

    #endregion

    public enum EraseTypes
    {
        BlockErase      = 0x00,
        ChipErase       = 0x01
    }

    public enum EnablePeriodicData
    {
        STOP            = 0x00,
        START           = 0x01
    }

    public enum SetOnChange
    {
        OFF             = 0x00,
        ON              = 0x01
    }

    public enum SetExtractionEngineState
    {
        OFF             = 0x00,
        ON              = 0x01
    }

    public enum SetExtractionMethod
    {
        REVEAL          = 0x00,
        SPI             = 0x01
    }

    public enum AntennaConfig
    {
        ONBOARD_ONBOARD     = 0x00,
        ONBOARD_OFFBOARD    = 0x01,
        OFFBOARD_ONBOARD    = 0x02,
        OFFBOARD_OFFBOARD   = 0x03
    }

    public enum AntennaPowerConfig
    {
        UNSET           = 0x00,
        ONBOARD         = 0x01,
        PIFA            = 0x02,
        F               = 0x03,
        SLOT            = 0x04,
        DIPOLE          = 0x05
    }

    public enum AntennaRSSI
    {
        ANTENNA_A       = 0x00,
        ANTENNA_B       = 0x01,
        ANTENNA_C       = 0x02
    }

    /// <summary>
    /// Values start at 0x01, so default(SecureDeviceAttributeTypes) is 0 and matches no member.
    /// </summary>
    public enum SecureDeviceAttributeTypes
    {
        SAID            = 0x01,
        Board_ID        = 0x02,
        SoC_ID          = 0x03
    }

    public enum SecureDeviceReasonCode
    {
        No_Reason_Provided = 0x00
    }

    /// <summary>
    /// Even values are lock results and odd values are unlock results. Values with bit 1 set, 0x02
    /// and 0x03, are the failures.
    /// </summary>
    public enum SecureDeviceStatusEnum
    {
        Device_Lock_Successful      = 0x00,
        Device_Unlock_Successful    = 0x01,
        Device_Lock_Failed          = 0x02,
        Device_Unlock_Failed        = 0x03
    }

    /// <summary>
    /// Values start at 0x01, so 0 is not a member and the default value has no name.
    /// </summary>
    public enum Event
    {
        API221_EVENT_ERROR              = 0x01,
        API221_EVENT_STOPPED            = 0x02,
        API221_EVENT_RAMP_STARTED       = 0x03,
        API221_EVENT_TARGET_REACHED     = 0x04,
        PLATFORM_SPECIFIC_EVENTS        = 0x05
    }

    /// <summary>
    /// Values from 0 to 17 are sequential rather than powers of two, and the enum has no [Flags]
    /// attribute, so members cannot be combined with |. Reserved1 to Reserved4 keep the numbering
    /// continuous.
    /// </summary>
    public enum Flags
    {
        ANY_ERROR_FOUND         = 0,
        DCBUS_OVER_CURRENT      = 1,
        DCBUS_OVER_VOLTAGE      = 2,
        DCBUS_UNDER_VOLTAGE     = 3,
        ELECTRONIC_FAILED       = 4,
        Reserved1               = 5,
        Reserved2               = 6,
        INVERTER_OVER_TEMP      = 7,
        Reserved3               = 8,
        STATOR_OVER_TEMP        = 9,
        LOCKED_ROTOR            = 10,
        PHASE_LOST              = 11,
        Reserved4               = 12,
        MOTOR_OVERHEATING       = 13,
        MOTOR_OVERLOADED        = 14,
        MOTOR_OVER_CURRENT      = 15,
        MOTOR_UNDER_CURRENT     = 16,
        SPEED_CHECK_FAILED      = 17
    }
}
