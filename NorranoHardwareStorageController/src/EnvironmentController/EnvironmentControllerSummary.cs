/*
 * Holds an environment controller's vendor, firmware version text and slave address. It supports
 * copying and an equality test that ignores case in the version text.
 */
using System;
using System.Globalization;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    public class EnvironmentControllerSummary : IEquatable<EnvironmentControllerSummary>
    {
        /// <summary>
        /// Starts with no vendor, an empty version string and address 0.
        /// </summary>
        public EnvironmentControllerSummary()
        {
            Vendor = EnvironmentControllerVendors.None;
            FirmwareVersion = string.Empty;
            SlaveAddress = 0;
        }

        public EnvironmentControllerVendors Vendor { get; set; }

        public string FirmwareVersion { get; set; }

        public UInt32 SlaveAddress { get; set; }

        /// <summary>
        /// Copies all three values into a new instance; the version string is shared, which is
        /// harmless because strings are immutable.
        /// </summary>
        public object Clone()
        {
            return new EnvironmentControllerSummary()
            {
                Vendor = this.Vendor,
                FirmwareVersion = this.FirmwareVersion,
                SlaveAddress = this.SlaveAddress,
            };
        }

        /// <summary>
        /// Compares vendor, then address, then firmware text case-insensitively with invariant
        /// culture, so "1.0a" equals "1.0A". The other instance must be non-null.
        /// </summary>
        public bool Equals(EnvironmentControllerSummary other)
        {
            bool bRet = false;

            // Vendor
            if (this.Vendor != other.Vendor)
            {
                return bRet;
            }

            // Slave address
            if (this.SlaveAddress != other.SlaveAddress)
            {
                return bRet;
            }

            // Firmware version (String comparison)
            if (string.Compare(this.FirmwareVersion, other.FirmwareVersion, true, CultureInfo.InvariantCulture) != 0)
            {
                return bRet;
            }

            bRet = true;

            return bRet;
        }
    }
}
