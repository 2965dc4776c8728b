/*
 * Decides at construction whether this board exposes a bus through which an environment controller
 * can be reached, and then identifies a RAID card from that controller's firmware version. The
 * constructor stores the controller location and runs CheckBusSupport. That picks SMBus or I2C
 * through IsUseSMBus, which works from motherboard platform ID ranges. On SMBus it reads the SMBus
 * base address; on I2C it chooses a location from the CPU vendor and WMI board model and looks for
 * an I2C device. Read builds an ITE controller at a slave address, takes its firmware dword and
 * maps its upper 24 bits to a card model. Instance and CreateInstance share one cached object.
 */
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus.Amd;
using Norrano.Processor;
using System;
using System.Management;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    /// <summary>
    /// Detect on-board environment controller version
    /// </summary>
    internal class EnvironmentControllerDetector
    {
        /// <summary>
        /// Uses TitannitePath as the location, so a first access through Instance fixes that
        /// location for the cached object.
        /// </summary>
        public EnvironmentControllerDetector()
            : this(I2CControllerLocation.TitannitePath)
        {
        }

        /// <summary>
        /// Probing runs here, so constructing touches motherboard data, the SMBus or I2C finder and
        /// possibly WMI. A NotSupportedException from IsUseSMBus leaves this constructor uncaught.
        /// </summary>
        public EnvironmentControllerDetector(I2CControllerLocation i2CControllerLocation)
        {
            IsSupported = false;
            MutexName = string.Empty;

            // Must be set before CheckBusSupport, which starts from this value and returns it
            // as-is for Intel W790 boards.
            ControllerLocation = i2CControllerLocation;

            // Base information (.exe)
            IsSupported = CheckBusSupport();
        }

        /// <summary>
        /// Created lazily by whichever of Instance or CreateInstance runs first; it is never
        /// replaced afterwards.
        /// </summary>
        static private EnvironmentControllerDetector m_instance;

        static public EnvironmentControllerDetector Instance
        {
            get
            {
                return (m_instance != null) ? m_instance : (m_instance = new EnvironmentControllerDetector());
            }
        }

        /// <summary>
        /// The argument only matters when no instance exists yet; otherwise the cached object and
        /// its original location are returned unchanged.
        /// </summary>
        static public EnvironmentControllerDetector CreateInstance(I2CControllerLocation i2CController)
        {
            return (m_instance != null) ? m_instance : (m_instance = new EnvironmentControllerDetector(i2CController));
        }

        public bool IsSupported { get; protected set; }

        public string MutexName { get; set; }

        /// <summary>
        /// Discards the firmware raw value and vendor, keeping only the model.
        /// </summary>
        public void Read(UInt32 deviceSlaveAddress, out RAIDCardModels pRaidCardModel)
        {
            Read(deviceSlaveAddress, out _, out _, out pRaidCardModel);
        }

        /// <summary>
        /// Every out value is reset first, so each early return leaves firmware 0 and vendor and
        /// model None.
        /// </summary>
        public void Read(UInt32 deviceSlaveAddress,
                         out uint pEcFirmwareVersionRawValue,
                         out EnvironmentControllerVendors pEcVendor,
                         out RAIDCardModels pRaidCardModel)
        {
            UInt32 deviceVendorID = (UInt32)RAIDCardModels.None;

            pEcFirmwareVersionRawValue = 0;
            pEcVendor = EnvironmentControllerVendors.None;
            pRaidCardModel = RAIDCardModels.None;

            if (!IsSupported)
            {
                return;
            }

            if (!RetrieveFirmwareVersion(deviceSlaveAddress, out pEcFirmwareVersionRawValue))
            {
                return;
            }

            // A zero version is treated as no controller, even when the read itself succeeded.
            if (pEcFirmwareVersionRawValue == 0)
            {
                return;
            }

            // Clearing the low byte lets one model match any low byte; for example raw 0x12345678
            // becomes 0x12345600 before the switch.
            deviceVendorID = pEcFirmwareVersionRawValue & 0xFFFFFF00;

            switch ((RAIDCardModels)deviceVendorID)
            {
                case RAIDCardModels.GC4XM2G4: // GC-4XM2G4
                    pEcVendor = EnvironmentControllerVendors.ITE;
                    pRaidCardModel = RAIDCardModels.GC4XM2G4;
                    break;
                case RAIDCardModels.GC4XM2G5: // GC-4XM2G5
                    pEcVendor = EnvironmentControllerVendors.ITE;
                    pRaidCardModel = RAIDCardModels.GC4XM2G5;
                    break;
                case RAIDCardModels.GC4XM2HR: // GC-4XM2HR
                    pEcVendor = EnvironmentControllerVendors.ITE;
                    pRaidCardModel = RAIDCardModels.GC4XM2HR;
                    break;
                // An unknown prefix gives None for vendor and model, but the raw firmware value is
                // still returned as read.
                default:
                    pEcVendor = EnvironmentControllerVendors.None;
                    pRaidCardModel = RAIDCardModels.None;
                    break;
            }
        }

        /// <summary>
        /// A new ITE controller is built on every call, and it is the source of the version.
        /// Returns false when the bus is unsupported, the address is 0, or that controller reports
        /// itself unsupported.
        /// </summary>
        protected bool RetrieveFirmwareVersion(UInt32 deviceSlaveAddress, out uint pCurrentFirmwareVersion)
        {
            bool bRet = false;

            ITE.ITEEnvironmentController iteECM = null;

            pCurrentFirmwareVersion = 0;

            if (!IsSupported)
            {
                return bRet;
            }

            if (deviceSlaveAddress == 0)
            {
                return bRet;
            }

            iteECM = new ITE.ITEEnvironmentController(deviceSlaveAddress);

            if (!iteECM.IsSupported)
            {
                return bRet;
            }

            pCurrentFirmwareVersion = iteECM.FirmwareVersion;
            bRet = true;

            return bRet;
        }

        /// <summary>
        /// Platform IDs are compared as ordered numbers. The AI_Top check comes before the plain
        /// W790 check, so IDs at or above AI_Top get I2C even though they also satisfy "&gt;=
        /// W790". A zero group number, or an ID matching none of the ranges, throws
        /// NotSupportedException instead of returning.
        /// </summary>
        static public bool IsUseSMBus()
        {
            var bRet = true;

            UInt64 motherboardGroup = 0;
            SystemInformation.Mainboard.MotherboardPlatformIDs platformId = 0;

            SystemInformation.Mainboard.MotherboardGroupNumber.Instance.GetGroupNumber(out motherboardGroup);
            if (motherboardGroup == 0)
            {
                throw new NotSupportedException();
            }

            SystemInformation.Mainboard.MotherboardGroupConverter.To(motherboardGroup, out platformId);

            if (platformId >= SystemInformation.Mainboard.MotherboardPlatformIDs.AMD_Ryzen_Threadripper_2 &&
                platformId < SystemInformation.Mainboard.MotherboardPlatformIDs.Start_Of_DDR5)
            {
                bRet = true;
            }
            else if (platformId >= SystemInformation.Mainboard.MotherboardPlatformIDs.Start_Of_DDR5 &&
                     platformId < SystemInformation.Mainboard.MotherboardPlatformIDs.Intel_Xeon_W790)
            {
                bRet = false;
            }
            else if (platformId >= SystemInformation.Mainboard.MotherboardPlatformIDs.Intel_Xeon_W790_AI_Top)
            {
                bRet = false;
            }
            else if (platformId >= SystemInformation.Mainboard.MotherboardPlatformIDs.Intel_Xeon_W790)
            {
                bRet = true;
            }
            else
            {
                throw new NotSupportedException();
            }

            return bRet;
        }

        /// <summary>
        /// Set only by the constructor; the I2C location computed in CheckBusSupport is never
        /// written back here.
        /// </summary>
        private I2CControllerLocation ControllerLocation { get; set; }

        /// <summary>
        /// Intel W790 boards use the stored location, and other Intel boards use
        /// ProjectTitan2Patiux. AMD gives ProjectStrea only for the Threadripper_3 platform with a
        /// TRX50 board model. Every other case, including other vendors, yields Unknow.
        /// </summary>
        public I2CControllerLocation GetI2CControllerLocationEx(ProcessorVendors currentCPUVendor)
        {
            var bRet = I2CControllerLocation.Unknow;

            int platformNumber = 0;

            if (currentCPUVendor == ProcessorVendors.InvalidBrand)
            {
                return bRet;
            }

            switch (currentCPUVendor)
            {
                case ProcessorVendors.INTEL:
                    if (IsIntelW790Motherboard())
                    {
                        bRet = ControllerLocation;
                    }
                    else
                    {
                        bRet = I2CControllerLocation.ProjectTitan2Patiux;
                    }
                    break;

                case ProcessorVendors.AMD:
                    // A zero group number leaves platformNumber 0, which matches no platform and
                    // yields Unknow.
                    RetrievePlatformIdFromSMI(out platformNumber);
                    if (platformNumber == (int)SystemInformation.Mainboard.MotherboardPlatformIDs.AMD_Ryzen_Threadripper_3)
                    {
                        if (IsAmdTrx50Motherboard())
                        {
                            bRet = I2CControllerLocation.ProjectStrea;
                        }
                        else
                        {
                            bRet = I2CControllerLocation.Unknow;
                        }
                    }
                    else
                    {
                        bRet = I2CControllerLocation.Unknow;
                    }
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// SMBus counts as supported when the base address read succeeds. I2C counts as supported
        /// when the device finder returns any summary for the chosen location. An unknown CPU
        /// vendor means no support.
        /// </summary>
        private bool CheckBusSupport()
        {
            bool bRet = false;

            // SM bus
            uint smBusVendorID = 0;
            uint smBusIoPort = 0;

            // i2c bus
            I2CPnPDeviceSummary i2cDeviceSummary = null; // I2C device summary

            I2CControllerLocation i2cControllerLoc = I2CControllerLocation.ProjectTitan2Patiux; // I2C controller location

            ProcessorVendors cpuVendor = ProcessorVendors.InvalidBrand; // CPU vendor

            i2cControllerLoc = ControllerLocation;

            if (IsUseSMBus())
            {
                // Base information (.exe)
                if (SMBusBaseAddress.Instance.Read(true, out smBusVendorID, out smBusIoPort))
                {
                    bRet = true;
                }
            }
            else
            {
                GetCPUVendor(out cpuVendor);
                if (cpuVendor != ProcessorVendors.InvalidBrand)
                {
                    // Only this probe uses the chosen location; ControllerLocation keeps the
                    // constructor value.
                    i2cControllerLoc = GetI2CControllerLocationEx(cpuVendor);

                    I2CPnPDeviceFinder.Instance.Read(i2cControllerLoc, out i2cDeviceSummary);
                    if (i2cDeviceSummary != null)
                    {
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// The maximum CPUID input value from the interpreter is discarded.
        /// </summary>
        static public void GetCPUVendor(out ProcessorVendors pCurrentCPUVendor)
        {
            pCurrentCPUVendor = ProcessorVendors.InvalidBrand;

            uint maxCpuidInputVal = 0;

            ProcessorInterpretor.GetManuature(out pCurrentCPUVendor, out maxCpuidInputVal);
        }

        /// <summary>
        /// Converts the motherboard group number to a platform number, leaving 0 when the group
        /// number is unavailable.
        /// </summary>
        static private void RetrievePlatformIdFromSMI(out int platformNumber)
        {
            UInt64 motherboardGroup = 0;
            platformNumber = 0;

            SystemInformation.Mainboard.MotherboardGroupNumber.Instance.GetGroupNumber(out motherboardGroup);
            if (motherboardGroup == 0)
            {
                return;
            }

            SystemInformation.Mainboard.MotherboardGroupConverter.To(motherboardGroup, out platformNumber);
        }

        /// <summary>
        /// Case-sensitive substring match on the board product string. The "N/A" placeholder from a
        /// WMI failure never matches, so the result is false.
        /// </summary>
        static public bool IsAmdTrx50Motherboard()
        {
            bool bRet = false;

            string motherboardModel = null;

            RetrieveModelByWmi(out motherboardModel);
            if (string.IsNullOrEmpty(motherboardModel) || string.IsNullOrWhiteSpace(motherboardModel))
            {
                return bRet;
            }

            bRet = (motherboardModel.IndexOf("TRX50", StringComparison.InvariantCulture) >= 0);

            return bRet;
        }

        /// <summary>
        /// Same test as the TRX50 check, looking for "W790" in the product string.
        /// </summary>
        static public bool IsIntelW790Motherboard()
        {
            bool bRet = false;

            string motherboardModel = null;

            RetrieveModelByWmi(out motherboardModel);
            if (string.IsNullOrEmpty(motherboardModel) || string.IsNullOrWhiteSpace(motherboardModel))
            {
                return bRet;
            }

            bRet = (motherboardModel.IndexOf("W790", StringComparison.InvariantCulture) >= 0);

            return bRet;
        }

        /// <summary>
        /// Returns the Product of the first Win32_BaseBoard row and an empty string when there are
        /// no rows. Any exception, including calling ToString on a null Product, is caught and
        /// gives "N/A".
        /// </summary>
        static private void RetrieveModelByWmi(out string pModel)
        {
            pModel = string.Empty;

            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard"))
                using (ManagementObjectCollection queryResults = searcher.Get())
                {
                    foreach (ManagementObject queryObj in queryResults)
                    {
                        using (queryObj)
                        {
                            pModel = queryObj["Product"].ToString();
                        }
                        // Only the first baseboard row is used.
                        break;
                    }
                }
            }
            catch
            {
                pModel = "N/A";
            }
        }
    }
}
