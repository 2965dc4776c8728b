using System;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE
{
    /// <summary>
    /// Embedded controller command id for specified action.
    /// </summary>
    internal enum ITECommandIDs : int
    {
        /// <summary>
        /// Each value is the command byte put on the bus. Changing one sends a different command to
        /// the firmware.
        /// </summary>
        FirmwareVersion = 13,  //Get Version
        Mode = 14, // Get Feature
        ChipID = 15,  //Get ChipID
        HardwareMonitor = 17,  //Get Temp/Fan
        FanStatus = 19,  //Get Fan Status
        FanEnableMultiCurve = 21,
        FanSetMultiCurve = 37,
        FanSetTemperatureInIndex = 41,
        FanDebugDutyCycle = 43,
        FanReadMode = 45,  //Get Fan Profile
        FanWriteMode = 47,  //Set Fan Profile
    }
}
