/*
 * Describes one physical disk inside an array: its index, whether it exists, its model text and
 * its capacity. It starts at -1, false, empty and 0. Clone copies all four into a new instance.
 * Equals first compares the numeric and boolean fields and compares the model text last, without
 * regard to case.
 */
using System;
using System.Linq;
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
	/// 由GC-XM2G4(含M.2介面的SSD) 組成的 RAID0
	/// </summary>
	public class RAIDInternalPhysicalDiskSummary : IEquatable<RAIDInternalPhysicalDiskSummary>
    {
        public RAIDInternalPhysicalDiskSummary()
        {
            // -1 lies outside the 1~4 range given for Index, so a new instance reads as not yet
            // placed.
            this.Index = -1;
            this.Exists = false;
            this.Model = string.Empty;
            this.Capacity = 0;
        }

        /// <summary>
        /// 1~4
        /// </summary>
        public int Index { get; set; }

        public bool Exists { get; set; }

        public string Model { get; set; }


        public ulong Capacity { get; set; }
        
        /// <summary>
        /// Returns a new instance with all four values copied; the result is typed object and needs
        /// a cast.
        /// </summary>
        public object Clone()
        {
            RAIDInternalPhysicalDiskSummary target = new RAIDInternalPhysicalDiskSummary();

            target.Index = this.Index;
            target.Exists = this.Exists;
            target.Model = this.Model;
            target.Capacity = this.Capacity;

            return target;
        }

        /// <summary>
        /// Is equal to another.
        /// </summary>
        /// <param name="other">Another RAID arrya contributed physical disk summary.</param>
        /// <returns></returns>
        public bool Equals(RAIDInternalPhysicalDiskSummary other)
        {
            bool result = false;

            // The other instance must not be null; index, presence and capacity each end the check
            // early on a mismatch.
            if (this.Index != other.Index)
            {
                return result;
            }

            if (this.Exists != other.Exists)
            {
                return result;
            }

            if (this.Capacity != other.Capacity)
            {
                return result;
            }

            // Model text is compared without regard to case, so "Disk X" equals "DISK X", unlike
            // the case-sensitive DeviceID check in NVMeControllerSummary.
            if (string.Compare(this.Model, other.Model, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                return result;
            }

            result = true;
            return result;
        }

    }

}
