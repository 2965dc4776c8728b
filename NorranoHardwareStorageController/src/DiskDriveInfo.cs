using Norrano.ComputerSystemHardware.MassStorage;

namespace Norrano.Hardware.Storage.Controller.RAID
{
    /// <summary>
    /// A physical drive of the system, by its drive number.
    /// </summary>
    public static class DiskDriveInfo
    {
        /// <summary>
        /// Empty model and zero capacity when there is no such drive.
        /// </summary>
        public static void Read(int physicalDriveNumber, out string pModel, out ulong pCapacity)
        {
            DiskDriveQuery.Read(physicalDriveNumber, out DiskDriveProperty drive);
            pModel = drive?.Model ?? string.Empty;
            pCapacity = drive?.Size ?? 0;
        }

        public static void ReadPNPDeviceID(int physicalDriveNumber, out string pPNPDeviceID)
        {
            DiskDriveQuery.Read(physicalDriveNumber, out DiskDriveProperty drive);
            pPNPDeviceID = drive?.PNPDeviceID ?? string.Empty;
        }

        /// <summary>
        /// True when the drive holds the running operating system.
        /// </summary>
        public static bool IsOperatingSystemDisk(int physicalDriveNumber)
        {
            return DiskDriveQuery.Read(physicalDriveNumber, out DiskDriveProperty drive) && drive.IsSystemDisk;
        }
    }
}
