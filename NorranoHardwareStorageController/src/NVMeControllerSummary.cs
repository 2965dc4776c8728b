/*
 * Holds the two values that identify an NVMe-related controller, an integer ID and a device ID
 * string, starting at -1 and empty. Clone copies both into a new instance, and Equals compares
 * them field by field, ID first.
 */
using System;
using System.Management;

using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.WmiAcpi.RAID;
using Norrano.ComputerSystemHardware.PCI.MassStorage;

using System.Globalization;
using Norrano.ComputerSystemHardware.PCI;
using Norrano.ComputerSystemHardware.MassStorage;
using Norrano.ComputerSystemHardware.Logic;
using Norrano.Hardware.Storage.Controller.RAID.IO;

namespace Norrano.Hardware.Storage.Controller.RAID
{
	/// <summary>
	/// 由GC-XM2G4 + GC-XM2x31組成
	/// </summary>
	public class NVMeControllerSummary : IEquatable<NVMeControllerSummary>
    {
        public NVMeControllerSummary()
        {
            // -1 lies outside the 3~6 range given for ID, so a new instance reads as not yet
            // assigned.
            this.ID = -1;
            this.DeviceID = string.Empty;
        }

        /// <summary>
        /// 3~6
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Last 12 in PDO Device Instance ID
		/// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// Returns a new instance carrying the same ID and DeviceID; the result is typed object, so
        /// callers must cast it back.
        /// </summary>
        public object Clone()
        {
            NVMeControllerSummary target = new NVMeControllerSummary();

            target.ID = this.ID;
            target.DeviceID = this.DeviceID;

            return target;
        }

        /// <summary>
        /// Is equal to another.
        /// </summary>
        /// <param name="other">Another NVMe-related controller summary information.</param>
        /// <returns></returns>
        public bool Equals(NVMeControllerSummary other)
        {
            bool result = false;

            // The other instance must not be null, because its ID is read directly; an ID mismatch
            // returns false before any string is compared.
            if (this.ID != other.ID)
            {
                return result;
            }

            // Case-sensitive comparison under the invariant culture, so "abc" and "ABC" make the
            // two summaries unequal.
            if (string.Compare(this.DeviceID, other.DeviceID, false, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                return result;
            }

            result = true;
            return result;
        }

    }

}
