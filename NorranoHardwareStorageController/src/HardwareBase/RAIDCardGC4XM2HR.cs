/*
 * Reports health and disk layout for an NVMe RAID card by combining two sources: an ITE
 * environment controller reached over SMBus for board sensors and fan profiles, and the RAIDMnvCli
 * tool wrapper for per-drive data. The constructor sets up only the environment controller, and
 * the CLI state is loaded on the first sensor or disk read by InitNVMeControllerInfoObject. That
 * step traces Windows drive numbers to a parent PCI device and matches its device ID against the
 * CLI's host adapters to get a controller ID. It then fetches the disk list and builds a table
 * from logical slots to CLI entries, which both public readers walk, so their output follows slot
 * order and not CLI order.
 */
using Norrano.ComputerSystemHardware.PCI;
using Norrano.ComputerSystemHardware.PCI.MassStorage;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE;
using Norrano.Hardware.Storage.Controller.RAID.IO;
using Norrano.Hardware.Storage.Controller.RAID.IO.Marvell;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Norrano.Hardware.Storage.Controller.RAID.HardwareBase
{
    /// <summary>
    /// A card with a hardware RAID chip. Create and Delete always return false, and disks and
    /// temperatures come from the vendor CLI and not from Windows drive numbers.
    /// </summary>
    public class RAIDCardGC4XM2HR : RAIDCardBase
    {
        #region Constructors

        /// <summary>
        /// Only the environment controller is set up here, while m_cliPdInfo stays null and the
        /// slot table stays empty until the first read. The lookup behind that read uses
        /// PhysicalDriveNumbers, which is an empty list here, so disk and sensor reads return false
        /// until that list is filled.
        /// </summary>
        public RAIDCardGC4XM2HR(
            uint ecSlaveAddress,
            RAIDToolkitVendors raidToolkitVendor = RAIDToolkitVendors.Marvell)
        {
            this.RAIDToolkitVendor = raidToolkitVendor;
            this.RAIDType = RAIDTypes.HardwareControllerCard;
            this.PhysicalDriveNumbers = new List<int>();
            this.EnvironmentControllerInfo = new EnvironmentController.EnvironmentControllerSummary();
            this.PCIeInfo = new RAIDPCIeSummary();
            this.iSlotIndex = 0;
            this.Features = RAIDCardFeatureTypes.Health;
            this.NVMeControllerInfo = new NVMeControllerSummary();
            this.m_environmentController = null;
            this.m_cliPdInfo = null;
            // Starts empty, and GenerateP2LTable fills it by ref the first time the disk list is
            // loaded.
            this.m_cliPdInfoP2LIndexTable = new List<int>();

            this.InitEnvironmentControllerObject(
                ecSlaveAddress,
                out this.m_environmentController,
                out EnvironmentControllerSummary hardwareInformation);

            // hardwareInformation is null only when the address is 0 or the controller is
            // unsupported, and then EnvironmentControllerInfo keeps its defaults.
            if (hardwareInformation != null)
            {
                this.EnvironmentControllerInfo.Vendor = hardwareInformation.Vendor;
                this.EnvironmentControllerInfo.FirmwareVersion = hardwareInformation.FirmwareVersion;
                this.EnvironmentControllerInfo.SlaveAddress = hardwareInformation.SlaveAddress;
            }
        }

        #endregion

        /// <summary>
        /// ID and DeviceID are written into this object by InitNVMeControllerInfoObject; the object
        /// itself is not replaced.
        /// </summary>
        public NVMeControllerSummary NVMeControllerInfo { get; set; }

        public override bool Create(
            RAIDLevels newLevel,
            List<int> physicalDiskIndex,
            out RAIDProcessExitInfo pProcessExitInfo)
        {
            bool checkSuccess = false;

            pProcessExitInfo = null;

            return checkSuccess;
        }

        public override bool Delete(
            int physicalDiskIndex,
            out RAIDProcessExitInfo pProcessExitInfo)
        {
            bool checkSuccess = false;

            pProcessExitInfo = null;

            return checkSuccess;
        }

        /// <summary>
        /// The list is cleared before any check, so every failure path hands back an empty list and
        /// not old data.
        /// </summary>
        public override bool ReadHardwareMonitor(
            ref List<RAIDSensorData> pCurrentRAIDSensorDatas)
        {
            bool checkSuccess = false;

            // A null list is not created here, and the result is false.
            if (pCurrentRAIDSensorDatas == null)
            {
                return checkSuccess;
            }

            if (pCurrentRAIDSensorDatas.Count > 0)
            {
                pCurrentRAIDSensorDatas.Clear();
            }

            // Board sensors need the environment controller even though drive temperatures come
            // from the CLI, so without a usable controller the caller gets false and an empty
            // list.
            if (this.m_environmentController == null)
            {
                return checkSuccess;
            }

            if (this.m_environmentController.IsSupported == false)
            {
                return checkSuccess;
            }

            // Loads the controller ID and disk table once, so m_cliPdInfo is only reliable after
            // this succeeds.
            checkSuccess = InitNVMeControllerInfoObject();
            if (checkSuccess == false)
            {
                return checkSuccess;
            }

            if (this.m_cliPdInfo == null)
            {
                return checkSuccess;
            }

            // Passes the cached disk list and slot table to the private overload, which clears the
            // list again and repeats the controller checks before adding any sensor.
            checkSuccess = this.ReadHardwareMonitor(
                this.m_cliPdInfo.infoPD,
                this.m_cliPdInfoP2LIndexTable,
                ref pCurrentRAIDSensorDatas);

            return checkSuccess;
        }

        /// <summary>
        /// Fan calls go straight to the environment controller and never touch the CLI state, so
        /// they work before any disk read has happened.
        /// </summary>
        public override bool ReadFanProfile(
            out RAIDFanProfileTypes pCurrentRAIDFanProfileType)
        {
            bool checkSuccess = false;

            // Set before the checks so each early return hands back None.
            pCurrentRAIDFanProfileType = RAIDFanProfileTypes.None;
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
            RAIDFanProfileTypes newRAIDFanProfileType)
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

        /// <summary>
        /// Unlike ReadHardwareMonitor this does not need the environment controller, and only the
        /// CLI lookup must succeed. On any failure the list is left empty.
        /// </summary>
        public override void ReadPhysicalDiskInfo(
            ref List<RAIDInternalPhysicalDiskSummary> pPhysicalDiskInfos)
        {
            bool checkSuccess = false;

            if (pPhysicalDiskInfos == null)
            {
                return;
            }

            if (pPhysicalDiskInfos.Count > 0)
            {
                pPhysicalDiskInfos.Clear();
            }

            checkSuccess = InitNVMeControllerInfoObject();
            if (checkSuccess == false)
            {
                return;
            }

            if (this.m_cliPdInfo == null)
            {
                return;
            }

            this.ArrangePhysicalDiskInfo(
                this.m_cliPdInfo.infoPD,
                this.m_cliPdInfoP2LIndexTable,
                ref pPhysicalDiskInfos);
        }

        /// <summary>
        /// Runs the lookup while the ID is still -1, which assumes the summary's constructor sets
        /// -1, or the disk table is not loaded yet. After the first success it returns true straight
        /// away, so a card swapped later is not found again.
        /// </summary>
        private bool InitNVMeControllerInfoObject()
        {
            bool checkResult = false;
            NVMeControllerSummary nvmeControllerInfo = null;
            InfoPdSummary cliPdInfo = null;

            // Example: on the first call ID is -1 and m_cliPdInfo is null, so both the PCI lookup
            // and the CLI load run. On later calls both tests fail and the else branch returns
            // true without calling the CLI.
            if (this.NVMeControllerInfo.ID == -1 || this.m_cliPdInfo == null)
            {
                checkResult = this.RetrieveNVMeControllerInfo(
                    this.PhysicalDriveNumbers,
                    out nvmeControllerInfo);

                if (checkResult == false)
                {
                    return checkResult;
                }

                if (nvmeControllerInfo == null)
                {
                    return checkResult;
                }

                // Copied into the existing summary object field by field rather than replacing it.
                this.NVMeControllerInfo.ID = nvmeControllerInfo.ID;
                this.NVMeControllerInfo.DeviceID = nvmeControllerInfo.DeviceID;

                // The table is built before the clone is stored. A non-null m_cliPdInfo therefore
                // means the P2L table has already been filled.
                if (this.m_cliPdInfo == null)
                {
                    // The disk list is fetched by the controller ID set just above, so it depends
                    // on that lookup having succeeded.
                    checkResult = RAIDMnvCli.Instance.GetNvmeInfo(
                        this.NVMeControllerInfo.ID,
                        out cliPdInfo);

                    if (checkResult == false)
                    {
                        return checkResult;
                    }

                    if (cliPdInfo == null)
                    {
                        return checkResult;
                    }

                    // The table layout is based on 4 disk positions on the card.
                    const int PHYSICAL_DISK_HEIGHT = 4;

                    // Table entries are indexes into this infoPD list, and the readers later apply
                    // them to m_cliPdInfo.infoPD, so the stored copy has to keep the same order.
                    RAIDMnvCli.GenerateP2LTable(
                        PHYSICAL_DISK_HEIGHT,
                        cliPdInfo.infoPD,
                        ref this.m_cliPdInfoP2LIndexTable);

                    this.m_cliPdInfo = (InfoPdSummary)cliPdInfo.Clone();
                }

                // Also reached when ID was -1 but the disk list was already cached. The controller
                // lookup is then repeated, but the list is not reloaded.
                checkResult = true;
            }
            else
            {
                checkResult = true;
            }

            return checkResult;
        }

        /// <summary>
        /// Callers pass the controller ID as nvmeSlotIndex and the parsed PD_ID as
        /// physicalDiskIndex, and the logical slot only names the sensor. Value stays at its
        /// default when the drive index is negative or the CLI is unsupported. Otherwise whatever
        /// GetNvmeTemp writes into tempValue becomes Value.
        /// </summary>
        private void ReadNVMeDriveTemperature(
            int nvmeSlotIndex,
            int physicalDiskIndex,
            int logicalDiskIndex,
            out RAIDSensorData pNVMeDriveTemperature)
        {
            string valueName = string.Empty;

            pNVMeDriveTemperature = new RAIDSensorData();
            // Titles follow the logical slot and not the CLI order, so logical slot 0 becomes
            // "S1".
            valueName = string.Format("S{0}", logicalDiskIndex + 1);
            pNVMeDriveTemperature.Title = valueName;
            pNVMeDriveTemperature.Type = RAIDSensorTypes.Temperature;

            if (physicalDiskIndex >= 0)
            {
                RAIDMnvCli mnvCli = RAIDMnvCli.Instance;

                if (mnvCli.IsSupported == true)
                {
                    int tempValue = 0;

                    mnvCli.GetNvmeTemp(
                        nvmeSlotIndex,
                        physicalDiskIndex,
                        out tempValue);

                    pNVMeDriveTemperature.Value = tempValue;
                }
            }
        }

        /// <summary>
        /// The return value means that at least one sensor was gathered, not that every read
        /// worked. A drive whose PD_ID does not parse is skipped and gets no entry.
        /// </summary>
        private bool ReadHardwareMonitor(
            List<InfoPhysicalDisk> cmdInfoPhysicalDisks,
            List<int> cmdInfoPhysicalDiskP2LTable,
            ref List<RAIDSensorData> pCurrentRAIDSensorDatas)
        {
            bool checkSuccess = false;
            int physicalDriveNumber = 0;
            int arrayIndex = 0;

            if (pCurrentRAIDSensorDatas == null)
            {
                return checkSuccess;
            }

            if (pCurrentRAIDSensorDatas.Count > 0)
            {
                pCurrentRAIDSensorDatas.Clear();
            }

            // An empty disk list or an empty table gives false and an empty list, before any
            // hardware is read.
            if (cmdInfoPhysicalDisks.Count == 0 ||
                cmdInfoPhysicalDiskP2LTable.Count == 0)
            {
                return checkSuccess;
            }

            if (this.m_environmentController == null)
            {
                return checkSuccess;
            }

            if (this.m_environmentController.IsSupported == false)
            {
                return checkSuccess;
            }

            // This repeats the public overload's setup step, and when that step has just loaded
            // the state it finds the state cached and does not query the CLI again.
            checkSuccess = InitNVMeControllerInfoObject();
            if (checkSuccess == false)
            {
                return checkSuccess;
            }

            // Board sensors go into the list first, and drive temperatures are appended after them
            // in slot order.
            checkSuccess = this.m_environmentController.ReadHardwareMonitor(
                ref pCurrentRAIDSensorDatas);

            // Loops over logical slots. A negative entry marks an empty slot, otherwise the entry
            // is the index into cmdInfoPhysicalDisks.
            for (int i = 0; i < cmdInfoPhysicalDiskP2LTable.Count; i++)
            {
                RAIDSensorData nvmeSensorData = null;

                if (cmdInfoPhysicalDiskP2LTable[i] < 0)
                {
                    continue;
                }

                // Example: with a table of [1, -1, 0, -1] and PD_IDs "3" and "5" at CLI indexes 0
                // and 1, slot 0 maps to index 1 and gives sensor S1 reading drive 5. Slot 2 maps
                // to index 0 and gives S3 reading drive 3.
                arrayIndex = cmdInfoPhysicalDiskP2LTable[i];

                checkSuccess = int.TryParse(
                    cmdInfoPhysicalDisks[arrayIndex].PD_ID,
                    out physicalDriveNumber);

                if (checkSuccess == false)
                {
                    continue;
                }

                ReadNVMeDriveTemperature(
                    this.NVMeControllerInfo.ID,
                    physicalDriveNumber,
                    i,
                    out nvmeSensorData);

                pCurrentRAIDSensorDatas.Add(nvmeSensorData);
            }

            // Board sensors count too, so the result can be true even when every drive was
            // skipped.
            return pCurrentRAIDSensorDatas.Count > 0;
        }

        /// <summary>
        /// Produces one entry per logical slot, so empty slots stay in place as default entries.
        /// Index holds the CLI drive ID when it parses and is not the slot number.
        /// </summary>
        private void ArrangePhysicalDiskInfo(
            List<InfoPhysicalDisk> cmdInfoPhysicalDisks,
            List<int> cmdInfoPhysicalDiskP2LTable,
            ref List<RAIDInternalPhysicalDiskSummary> pPhysicalDiskInfos)
        {
            int physicalDriveNumber = 0;
            int arrayIndex = 0;

            if (pPhysicalDiskInfos == null)
            {
                return;
            }

            if (pPhysicalDiskInfos.Count > 0)
            {
                pPhysicalDiskInfos.Clear();
            }

            // Either list being empty leaves the output empty rather than filled with placeholder
            // entries.
            if (cmdInfoPhysicalDisks.Count == 0)
            {
                return;
            }

            if (cmdInfoPhysicalDiskP2LTable.Count == 0)
            {
                return;
            }

            for (int i = 0; i < cmdInfoPhysicalDiskP2LTable.Count; i++)
            {
                // A new summary is made for each slot, and an empty slot is added with whatever
                // defaults the type gives.
                RAIDInternalPhysicalDiskSummary diskInfo = new RAIDInternalPhysicalDiskSummary();

                if (cmdInfoPhysicalDiskP2LTable[i] < 0)
                {
                    pPhysicalDiskInfos.Add(diskInfo);
                    continue;
                }

                arrayIndex = cmdInfoPhysicalDiskP2LTable[i];


                // Example: for table [1, -1] with entry 1 having PD_ID "5", the output is Index 5
                // with Exists true and entry 1's model and size, then one default entry. If PD_ID
                // does not parse, Index keeps its default while the other fields are still set.
                if (int.TryParse(
                        cmdInfoPhysicalDisks[arrayIndex].PD_ID,
                        out physicalDriveNumber) == true)
                {
                    diskInfo.Index = physicalDriveNumber;
                }

                diskInfo.Exists = true;
                diskInfo.Model = cmdInfoPhysicalDisks[arrayIndex].Model;
                diskInfo.Capacity = cmdInfoPhysicalDisks[arrayIndex].Size;

                pPhysicalDiskInfos.Add(diskInfo);
            }
        }

        /// <summary>
        /// Both outs start null. A zero address returns before any controller object exists, while
        /// an unsupported controller returns the object with null info, and the other methods
        /// reject it through IsSupported.
        /// </summary>
        private void InitEnvironmentControllerObject(
            uint smbusSlaveAddress,
            out ITEEnvironmentController pEnvironmentControlManager,
            out EnvironmentControllerSummary pEnvironmentControllerInfo)
        {
            string firmwareVersion = string.Empty;

            pEnvironmentControlManager = null;
            pEnvironmentControllerInfo = null;

            if (smbusSlaveAddress == 0)
            {
                return;
            }

            pEnvironmentControlManager = new ITEEnvironmentController(smbusSlaveAddress);

            if (pEnvironmentControlManager.IsSupported == false)
            {
                return;
            }

            pEnvironmentControllerInfo = new EnvironmentControllerSummary();

            pEnvironmentControllerInfo.Vendor = pEnvironmentControlManager.Vendor;

            ITERawConverter.ToFirmwareVersionText(
                pEnvironmentControlManager.FirmwareVersion,
                out firmwareVersion);

            // A blank firmware text leaves FirmwareVersion at the summary's default.
            if (string.IsNullOrEmpty(firmwareVersion) == false &&
                string.IsNullOrWhiteSpace(firmwareVersion) == false)
            {
                pEnvironmentControllerInfo.FirmwareVersion = firmwareVersion;
            }

            pEnvironmentControllerInfo.SlaveAddress = smbusSlaveAddress;
        }

        /// <summary>
        /// Uses the first drive that leads to a parent PCI device through the SCSI enumerator. A
        /// drive number of -1 marks an empty slot and is skipped.
        /// </summary>
        private bool RetrieveNVMeControllerInfo(
            List<int> sourcePhysicalDriveNumbers,
            out NVMeControllerSummary destinationData)
        {
            bool checkResult = false;
            string pciDeviceIDString = string.Empty;
            PCIDeviceProperty storageControllerProp = null;
            PCIDeviceProperty pciDevProp4parent = null;

            destinationData = null;

            // An empty list returns false at once, which is the state right after construction.
            if (sourcePhysicalDriveNumbers.Count == 0)
            {
                return checkResult;
            }

            for (int i = 0; i < sourcePhysicalDriveNumbers.Count; i++)
            {
                if (sourcePhysicalDriveNumbers[i] == -1)
                {
                    continue;
                }

                // A drive number is turned into its PNP device ID, and a blank ID means this drive
                // cannot be traced, so the next one is tried.
                DiskDriveInfo.ReadPNPDeviceID(
                    sourcePhysicalDriveNumbers[i],
                    out pciDeviceIDString);

                if (string.IsNullOrEmpty(pciDeviceIDString) == true ||
                    string.IsNullOrWhiteSpace(pciDeviceIDString) == true)
                {
                    continue;
                }

                // The SCSI-enumerated device is looked up first and then its parent, and the
                // parent's DeviceID is what gets matched against the CLI.
                if (PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(
                        TXT_ENUMERATOR_SCSI,
                        pciDeviceIDString,
                        out storageControllerProp) == false)
                {
                    continue;
                }

                if (PCIClassDiskDriveManagement.DiskDriveInstance.GetParentDeviceProperty(
                        storageControllerProp,
                        out pciDevProp4parent) == false)
                {
                    continue;
                }

                if (pciDevProp4parent == null)
                {
                    continue;
                }

                // Stops at the first drive that yields a parent, so later drives are not checked.
                break;
            }

            if (pciDevProp4parent == null)
            {
                return checkResult;
            }

            // Hands the parent device to the overload that matches it against the CLI's adapters.
            checkResult = this.RetrieveNVMeControllerInfo(
                pciDevProp4parent,
                out destinationData);

            return checkResult;
        }

        /// <summary>
        /// Matches the parent's device ID against each host adapter the CLI reports, ignoring case,
        /// and takes the first match.
        /// </summary>
        private bool RetrieveNVMeControllerInfo(
            PCIDeviceProperty pciDevProp4Parent,
            out NVMeControllerSummary destinationData)
        {
            bool checkResult = false;
            RAIDMnvCli mnvCli = null;
            int nvmeControllerAmount = 0;
            List<InfoHbaItem> ptrHbaInfo = null;

            destinationData = null;

            mnvCli = RAIDMnvCli.Instance;
            if (mnvCli.IsSupported == false)
            {
                return checkResult;
            }

            // A count of 0 stops before the CLI is asked for adapter details.
            nvmeControllerAmount = mnvCli.GetNVMeControllerAmount();
            if (nvmeControllerAmount == 0)
            {
                return checkResult;
            }

            ptrHbaInfo = new List<InfoHbaItem>();

            checkResult = mnvCli.GetNvmeHbaInfo(
                nvmeControllerAmount,
                ref ptrHbaInfo);

            if (checkResult == false)
            {
                return checkResult;
            }

            if (ptrHbaInfo.Count == 0)
            {
                return checkResult;
            }

            foreach (InfoHbaItem item in ptrHbaInfo)
            {
                // The CLI's Device value goes through ToPciString so it can be compared as text
                // with the Windows DeviceID.
                if (string.Compare(
                        RAIDMnvCli.ToPciString(item.Device),
                        pciDevProp4Parent.DeviceID,
                        true,
                        CultureInfo.InvariantCulture) !=
                    0)
                {
                    continue;
                }

                // ID is the CLI controller ID cast to int, and DeviceID keeps the raw CLI value
                // rather than the PCI string.
                destinationData = new NVMeControllerSummary
                {
                    ID = (int)item.NVMe_Controller_ID,
                    DeviceID = item.Device
                };

                break;
            }

            // With no match destinationData stays null and the result is false, even though both
            // CLI calls worked.
            checkResult = (destinationData != null);

            return checkResult;
        }

        /// <summary>
        /// Null when the slave address was 0, and otherwise set even if the controller is
        /// unsupported, which is why each user also checks IsSupported.
        /// </summary>
        private EnvironmentController.ITE.ITEEnvironmentController m_environmentController;
        /// <summary>
        /// The disk list the slot table indexes into. It is set together with the table and read by
        /// both the sensor and the disk methods.
        /// </summary>
        private InfoPdSummary m_cliPdInfo;
        /// <summary>
        /// One entry per logical slot: a negative value marks an empty slot, and any other value is
        /// an index into m_cliPdInfo.infoPD.
        /// </summary>
        private List<int> m_cliPdInfoP2LIndexTable;
    }
}
