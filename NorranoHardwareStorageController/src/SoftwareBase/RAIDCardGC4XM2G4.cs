/*
 * Drives a software-only RAID card through two helpers. A command-line manager, created only when
 * the toolkit vendor is Microsoft, creates and deletes arrays. An environment controller, reached
 * over SMBus at a given slave address, handles sensors and fan profiles. The constructor fills in
 * card metadata, builds the controller and copies its vendor, firmware text and address into
 * EnvironmentControllerInfo when the controller is supported. Each operation that uses a helper
 * returns false unless that helper exists and reports IsSupported; otherwise it forwards the call
 * to it.
 */
using System.Collections.Generic;

namespace Norrano.Hardware.Storage.Controller.RAID.SoftwareBase
{
    public class RAIDCardGC4XM2G4 : RAIDCardBase
    {
        #region Constructors

        /// <summary>
        /// An ecSlaveAddress of zero leaves the environment controller null, so the sensor and
        /// fan-profile calls later return false.
        /// </summary>
        public RAIDCardGC4XM2G4(
            uint ecSlaveAddress,
            IO.RAIDToolkitVendors raidToolkitVendor = IO.RAIDToolkitVendors.Microsoft)
        {
            this.RAIDToolkitVendor = raidToolkitVendor;
            this.RAIDType = RAIDTypes.SoftwareOnly;
            this.PhysicalDriveNumbers = new List<int>();
            this.EnvironmentControllerInfo = new EnvironmentController.EnvironmentControllerSummary();
            this.PCIeInfo = new RAIDPCIeSummary();
            this.iSlotIndex = 0;

            this.Features = RAIDCardFeatureTypes.Configuration
                            | RAIDCardFeatureTypes.Health;

            this.m_environmentController = null;

            // Any other vendor leaves m_cliManager null, so Create and Delete return false with a
            // null exit info.
            if (raidToolkitVendor == IO.RAIDToolkitVendors.Microsoft)
            {
                this.m_cliManager = new IO.MS.RAIDDiskPartCli();
            }

            // The out argument assigns m_environmentController directly: it is null for a zero
            // address, and otherwise set even when it reports IsSupported false.
            this.InitEnvironmentControllerObject(
                ecSlaveAddress,
                out this.m_environmentController,
                out EnvironmentController.EnvironmentControllerSummary hardwareInformation);

            // Null means no summary was built (zero address or unsupported controller), so
            // EnvironmentControllerInfo keeps the empty summary created above; otherwise fields
            // are copied into that object rather than replacing it.
            if (hardwareInformation != null)
            {
                this.EnvironmentControllerInfo.Vendor = hardwareInformation.Vendor;
                this.EnvironmentControllerInfo.FirmwareVersion = hardwareInformation.FirmwareVersion;
                this.EnvironmentControllerInfo.SlaveAddress = hardwareInformation.SlaveAddress;
            }
        }

        #endregion

        /// <summary>
        /// Shared by ReadHardwareMonitor, ReadFanProfile and WriteFanProfile; null when the slave
        /// address is zero.
        /// </summary>
        private EnvironmentController.ITE.ITEEnvironmentController m_environmentController;
        /// <summary>
        /// Used only by Create and Delete; null unless the toolkit vendor is Microsoft.
        /// </summary>
        private IO.RAIDCliBase m_cliManager;

        public override bool Create(
            RAIDLevels newLevel,
            List<int> physicalDiskIndex,
            out IO.RAIDProcessExitInfo pProcessExitInfo)
        {
            bool checkSuccess = false;

            // Assigned before any early return so the out value is defined; it stays null when no
            // command runs.
            pProcessExitInfo = null;

            if (this.m_cliManager == null)
            {
                return checkSuccess;
            }

            if (this.m_cliManager.IsSupported == false)
            {
                return checkSuccess;
            }

            checkSuccess = this.m_cliManager.Create(
                newLevel,
                physicalDiskIndex,
                out pProcessExitInfo,
                true);

            return checkSuccess;
        }

        public override bool Delete(int physicalDiskIndex, out IO.RAIDProcessExitInfo pProcessExitInfo)
        {
            bool checkSuccess = false;

            pProcessExitInfo = null;

            if (this.m_cliManager == null)
            {
                return checkSuccess;
            }

            if (this.m_cliManager.IsSupported == false)
            {
                return checkSuccess;
            }

            checkSuccess = this.m_cliManager.Delete(
                physicalDiskIndex,
                out pProcessExitInfo);

            return checkSuccess;
        }

        public override bool ReadHardwareMonitor(
            ref List<EnvironmentController.RAIDSensorData> pCurrentRAIDSensorDatas)
        {
            bool checkSuccess = false;

            // Without a supported controller the method returns before the drive loop, so NVMe
            // temperatures are not read either.
            if (this.m_environmentController == null)
            {
                return checkSuccess;
            }

            if (this.m_environmentController.IsSupported == false)
            {
                return checkSuccess;
            }

            // The return value reflects only this controller read; the drive temperatures appended
            // below do not change it.
            checkSuccess = this.m_environmentController.ReadHardwareMonitor(
                ref pCurrentRAIDSensorDatas);

            // Adds one entry per drive position, including empty ones. With PhysicalDriveNumbers
            // [3, -1], this adds S1 holding drive 3's temperature and S2 with no value assigned.
            for (int i = 0; i < this.PhysicalDriveNumbers.Count; i++)
            {
                ReadNVMeDriveTemperature(
                    i,
                    this.PhysicalDriveNumbers[i],
                    out EnvironmentController.RAIDSensorData curTemp);

                pCurrentRAIDSensorDatas.Add(curTemp);
            }

            return checkSuccess;
        }

        public override bool ReadFanProfile(
            out EnvironmentController.RAIDFanProfileTypes pCurrentRAIDFanProfileType)
        {
            bool checkSuccess = false;

            // Defaults to None so the out value is defined on every early return.
            pCurrentRAIDFanProfileType = EnvironmentController.RAIDFanProfileTypes.None;
            if (this.m_environmentController == null)
            {
                return checkSuccess;
            }

            if (this.m_environmentController.IsSupported == false)
            {
                return checkSuccess;
            }

            checkSuccess = this.m_environmentController.ReadFanProfile(
                out pCurrentRAIDFanProfileType);

            return checkSuccess;
        }

        public override bool WriteFanProfile(
            EnvironmentController.RAIDFanProfileTypes newRAIDFanProfileType)
        {
            bool checkSuccess = false;

            if (this.m_environmentController == null)
            {
                return checkSuccess;
            }

            if (this.m_environmentController.IsSupported == false)
            {
                return checkSuccess;
            }

            checkSuccess = this.m_environmentController.WriteFanProfile(
                newRAIDFanProfileType);

            return checkSuccess;
        }

        public override void ReadPhysicalDiskInfo(
            ref List<RAIDInternalPhysicalDiskSummary> pPhysicalDiskInfos)
        {
            int pdAmount = 0;
            bool isExisted = false;
            string diskModelName = string.Empty;
            ulong diskCapacity = 0;

            // The caller's list is cleared and refilled, so it ends with exactly one entry per
            // element of PhysicalDriveNumbers, in the same order.
            if (pPhysicalDiskInfos.Count > 0)
            {
                pPhysicalDiskInfos.Clear();
            }

            pdAmount = this.PhysicalDriveNumbers.Count;
            for (int i = 0; i < pdAmount; i++)
            {
                RAIDInternalPhysicalDiskSummary physicalDiskInfo = new RAIDInternalPhysicalDiskSummary();

                // A negative drive number marks an empty position: the entry keeps its index, but
                // Exists is false and Model and Capacity are left unset.
                isExisted = this.PhysicalDriveNumbers[i] >= 0;
                physicalDiskInfo.Index = i;
                physicalDiskInfo.Exists = isExisted;

                if (isExisted == true)
                {
                    diskModelName = string.Empty;
                    diskCapacity = 0;

                    DiskDriveInfo.Read(
                        this.PhysicalDriveNumbers[i],
                        out diskModelName,
                        out diskCapacity);

                    physicalDiskInfo.Model = diskModelName;
                    physicalDiskInfo.Capacity = diskCapacity;
                }

                pPhysicalDiskInfos.Add(physicalDiskInfo);
            }
        }

        private void ReadNVMeDriveTemperature(
            int nvmeSlotIndex,
            int physicalDiskIndex,
            out EnvironmentController.RAIDSensorData pNVMeDriveTemperature)
        {
            List<double> tempItems = new List<double>();
            string valueName = string.Empty;

            pNVMeDriveTemperature = new EnvironmentController.RAIDSensorData();
            // Titles are one-based: position 0 becomes S1 and position 1 becomes S2.
            valueName = string.Format("S{0}", nvmeSlotIndex + 1);
            pNVMeDriveTemperature.Title = valueName;
            pNVMeDriveTemperature.Type = EnvironmentController.RAIDSensorTypes.Temperature;

            if (physicalDiskIndex >= 0)
            {
                // Only the first reading returned is used; if the query returns none, Value keeps
                // whatever a new RAIDSensorData starts with.
                Interfaces.NVMe.NVMeQuery.Instance.ReadTemperature(
                    physicalDiskIndex,
                    ref tempItems);

                if (tempItems.Count > 0)
                {
                    pNVMeDriveTemperature.Value = tempItems[0];
                }
            }
        }

        private void InitEnvironmentControllerObject(
            uint smbusSlaveAddress,
            out EnvironmentController.ITE.ITEEnvironmentController pEnvironmentControlManager,
            out EnvironmentController.EnvironmentControllerSummary pEnvironmentControllerInfo)
        {
            string firmwareVersion = string.Empty;

            pEnvironmentControlManager = null;
            pEnvironmentControllerInfo = null;

            // Zero is treated as no controller, and both outs stay null.
            if (smbusSlaveAddress == 0)
            {
                return;
            }

            pEnvironmentControlManager = new EnvironmentController.ITE.ITEEnvironmentController(
                smbusSlaveAddress);

            // An unsupported controller is still handed back through the out parameter but gets no
            // summary, so the caller leaves EnvironmentControllerInfo empty and later calls see
            // IsSupported false.
            if (pEnvironmentControlManager.IsSupported == false)
            {
                return;
            }

            pEnvironmentControllerInfo = new EnvironmentController.EnvironmentControllerSummary();

            pEnvironmentControllerInfo.Vendor = pEnvironmentControlManager.Vendor;

            // Converts the raw firmware value to text; blank or whitespace-only text is not
            // stored, which leaves FirmwareVersion at the summary's default.
            EnvironmentController.ITE.ITERawConverter.ToFirmwareVersionText(
                pEnvironmentControlManager.FirmwareVersion,
                out firmwareVersion);

            if (string.IsNullOrEmpty(firmwareVersion) == false &&
                string.IsNullOrWhiteSpace(firmwareVersion) == false)
            {
                pEnvironmentControllerInfo.FirmwareVersion = firmwareVersion;
            }

            pEnvironmentControllerInfo.SlaveAddress = smbusSlaveAddress;
        }
    }
}
