// Stand-in for the maker's PCI, mass-storage, NVMe and BIOS slot-table libraries: they answer from
// the simulated machine's slots and drives.
using System;
using System.Collections.Generic;
using System.Linq;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C;
using Norrano.Simulation;

namespace Norrano.ComputerSystemHardware.PCI
{
    public class PCIAddress
    {
        public uint Bus { get; set; }
    }

    public class PCIDeviceProperty
    {
        public string DeviceID { get; set; }

        internal string ParentDeviceID { get; set; }
    }

    public static class PCIeSlotLocation
    {
        /// <summary>
        /// The addresses of the downstream ports below the slot whose root port is on this bus.
        /// </summary>
        public static void To(uint busAddress, ref List<PCIAddress> addresses)
        {
            foreach (SimulatedSlot slot in SimulatedMachine.Current.Slots.Where(s => s.Bus == busAddress))
            {
                addresses.AddRange(slot.Ports.Select(p => new PCIAddress() { Bus = p }));
            }
        }
    }
}

namespace Norrano.ComputerSystemHardware.PCI.MassStorage
{
    public class PCIClassDiskDriveManagement
    {
        public static PCIClassDiskDriveManagement DiskDriveInstance { get; } = new PCIClassDiskDriveManagement();

        /// <summary>
        /// One drive number a port, in the order of the addresses; -1 for a port with no drive.
        /// </summary>
        public void GetDevice(List<PCIAddress> addresses, ref List<int> driveNumbers)
        {
            foreach (PCIAddress address in addresses)
            {
                SimulatedDrive drive = SimulatedMachine.Current.Drives.FirstOrDefault(d => d.Port == address.Bus);
                driveNumbers.Add(drive?.Number ?? -1);
            }
        }

        public bool GetDevice(string enumerator, string pnpDeviceId, out PCIDeviceProperty property)
        {
            SimulatedDrive drive = SimulatedMachine.Current.Drives.FirstOrDefault(d =>
                string.Equals(d.PnPDeviceID, pnpDeviceId, StringComparison.OrdinalIgnoreCase) &&
                d.PnPDeviceID.StartsWith(enumerator + "\\", StringComparison.OrdinalIgnoreCase));

            property = (drive == null) ? null : new PCIDeviceProperty() { DeviceID = drive.PnPDeviceID, ParentDeviceID = drive.ParentDeviceID };
            return property != null;
        }

        public bool GetParentDeviceProperty(PCIDeviceProperty property, out PCIDeviceProperty parent)
        {
            parent = string.IsNullOrEmpty(property.ParentDeviceID) ? null : new PCIDeviceProperty() { DeviceID = property.ParentDeviceID };
            return parent != null;
        }
    }
}

namespace Norrano.ComputerSystemHardware.MassStorage
{
    public class DiskDriveProperty
    {
        public string Model { get; set; }

        public ulong Size { get; set; }

        public string PNPDeviceID { get; set; }

        public bool IsSystemDisk { get; set; }
    }

    public static class DiskDriveQuery
    {
        /// <summary>
        /// The drive with this physical drive number; false when there is none.
        /// </summary>
        public static bool Read(int driveNumber, out DiskDriveProperty property)
        {
            SimulatedDrive drive = SimulatedMachine.Current.FindDrive(driveNumber);

            property = (drive == null) ? null : new DiskDriveProperty()
            {
                Model = drive.Model,
                Size = drive.Size,
                PNPDeviceID = drive.PnPDeviceID,
                IsSystemDisk = drive.IsSystemDisk
            };
            return property != null;
        }
    }
}

namespace Norrano.Interfaces.NVMe
{
    public class NVMeQuery
    {
        public static NVMeQuery Instance { get; } = new NVMeQuery();

        /// <summary>
        /// Adds the drive's composite temperature in degrees Celsius; nothing for a missing drive.
        /// </summary>
        public void ReadTemperature(int driveNumber, ref List<double> temperatures)
        {
            SimulatedDrive drive = SimulatedMachine.Current.FindDrive(driveNumber);
            if (drive != null)
            {
                temperatures.Add(drive.Temperature);
            }
        }
    }
}

namespace Norrano.WmiAcpi.RAID
{
    public enum PCIeSlotIDs
    {
        None = 0,
        SLOT1,
        SLOT2,
        SLOT3,
        SLOT4,
        SLOT5,
    }

    public class PCIeDeviceDetectingInfo
    {
        public bool Exist { get; set; }

        public uint PcieBusAddress { get; set; }

        /// <summary>
        /// The environment controller's 7-bit address.
        /// </summary>
        public uint EcAddress { get; set; }

        public string Title { get; set; }

        public PCIeSlotIDs SlotID { get; set; }

        public bool bIsSwitchFlag { get; set; }

        public I2CControllerLocation I2CLocation { get; set; }
    }

    /// <summary>
    /// The BIOS table of the PCIe slots, and the BIOS method that turns the I2C slot switch.
    /// </summary>
    public class PCIeBusDetection
    {
        public static PCIeBusDetection Instance { get; } = new PCIeBusDetection();

        public bool Read(ref List<PCIeDeviceDetectingInfo> infos)
        {
            foreach (SimulatedSlot slot in SimulatedMachine.Current.Slots)
            {
                Enum.TryParse(slot.Id, out PCIeSlotIDs slotId);
                Enum.TryParse(slot.I2CLocation, out I2CControllerLocation location);
                infos.Add(new PCIeDeviceDetectingInfo()
                {
                    Exist = slot.Ports.Count > 0,
                    PcieBusAddress = slot.Bus,
                    EcAddress = slot.EcAddress,
                    Title = slot.Title,
                    SlotID = slotId,
                    bIsSwitchFlag = slot.BehindSwitch,
                    I2CLocation = location
                });
            }

            return SimulatedMachine.Current.Slots.Count > 0;
        }

        /// <summary>
        /// Connects the I2C switch to a slot ("SLOT1" to "SLOT5"); any other name disconnects it.
        /// </summary>
        public void EnableI2cSwitchbySlotItem(uint switchControllerId, string slotName)
        {
            SimulatedMachine.Current.SelectedSlot = slotName;
        }

        /// <summary>
        /// Copies the slots that hold a device, leaving out a slot that shares its root port with
        /// one copied before it.
        /// </summary>
        public static void RemoveShareSlot(List<PCIeDeviceDetectingInfo> all, ref List<PCIeDeviceDetectingInfo> rest)
        {
            foreach (PCIeDeviceDetectingInfo info in all)
            {
                if (info.Exist && !rest.Any(r => r.PcieBusAddress == info.PcieBusAddress))
                {
                    rest.Add(info);
                }
            }
        }
    }
}
