using System;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController {
    #region enum

    /// <summary>
    /// Brand name of environment controller.
    /// </summary>
    public enum EnvironmentControllerVendors {
        None = 0,
        ITE,
    }

    /// <summary>
    /// Supported fan profile for RAID card.
    /// </summary>
    public enum RAIDFanProfileTypes {
        /// <summary>
        /// The numbers are the bytes sent to and read from the controller as the fan profile, so
        /// they must match the firmware.
        /// </summary>
        None = 0,
        Silent,
        Balanced,
        Performance
    }

    /// <summary>
    /// Enum type for RAID sensor data.
    /// </summary>
    public enum RAIDSensorTypes {
        /// <summary>
        /// None marks raw bytes that the converter drops.
        /// </summary>
        None = 0,
        Fan,
        Temperature
    }
    /// <summary>
    /// Enum type for bus type for environment controller.
    /// </summary>
    public enum SerialBusTypes {
        /// <summary>
        /// No set or can not get bus type.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// I2C bus.
        /// </summary>
        I2C,
        /// <summary>
        /// SMBus.
        /// </summary>
        SMBus
    }
    #endregion
}
