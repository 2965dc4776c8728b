/*
 * Holds a list of ulong identifiers together with a physical location, a slot index and an index
 * on the card, and copies or compares that record by value. Clone builds a new record with its own
 * list holding the same identifiers. Equals checks the three scalar fields first, then the lists
 * element by element in order.
 */
using Norrano.Hardware.Storage.Controller.RAID.IO.Marvell;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Norrano.Hardware.Storage.Controller.RAID.Metadata.Hardware
{
    public class PciBridgeInfo
        : IEquatable<PciBridgeInfo>
    {
        /// <summary>
        /// Starts with an empty, non-null list and all three positions at zero, so Clone and Equals
        /// can read Count on a freshly built record without a null check.
        /// </summary>
        public PciBridgeInfo()
        {
            this.DeviceVendorID = new List<ulong>();
            this.PhysicalLocation = 0;
            this.SlotIndex = 0;
            this.DiskIndexOnCard = 0;
        }

        public List<ulong> DeviceVendorID { get; set; }

        public ulong PhysicalLocation { get; set; }

        public uint SlotIndex { get; set; }

        public uint DiskIndexOnCard { get; set; }

        public object Clone()
        {
            PciBridgeInfo target = new PciBridgeInfo
            {
                PhysicalLocation = this.PhysicalLocation,
                SlotIndex = this.SlotIndex,
                DiskIndexOnCard = this.DiskIndexOnCard
            };

            // Copies element by element into the new object's own list, so adding to or removing
            // from the copy's list leaves this record's list unchanged.
            for (int i = 0; i < this.DeviceVendorID.Count; i++)
            {
                target.DeviceVendorID.Add(this.DeviceVendorID[i]);
            }

            return target;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(PciBridgeInfo other)
        {
            bool result = false;

            if (this.PhysicalLocation != other.PhysicalLocation)
            {
                return result;
            }

            if (this.SlotIndex != other.SlotIndex)
            {
                return result;
            }

            if (this.DiskIndexOnCard != other.DiskIndexOnCard)
            {
                return result;
            }

            // The count check comes before the loop, so indexing other's list by i stays within
            // its bounds.
            if (this.DeviceVendorID.Count != other.DeviceVendorID.Count)
            {
                return result;
            }

            // Order matters: lists [1, 2] and [2, 1] have equal counts but differ at index 0, so
            // the records are not equal.
            for (int i = 0; i < this.DeviceVendorID.Count; i++)
            {
                if (this.DeviceVendorID[i] != other.DeviceVendorID[i])
                {
                    return result;
                }
            }

            result = true;

            return result;
        }
    }
}
