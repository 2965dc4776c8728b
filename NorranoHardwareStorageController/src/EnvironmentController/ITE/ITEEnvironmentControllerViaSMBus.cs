using Norrano.ComputerSystemHardware.Logic.BusSwitch;
using Norrano.ComputerSystemHardware.Logic.BusSwitch.Nuvoton;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus.Amd;
using Norrano.Processor;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE
{
    /// <summary>
    /// ITE environment controller process by SM bus path.
    /// </summary>
    public class ITEEnvironmentControllerViaSMBus : EnvironmentControllerBase
    {
        #region Declaration
        // SM bus attribute
        private SMBusCommand m_smBusManager;

        // Nuvoton IC
        private NuI2CBusSwitch m_busSwitchManager;
        #endregion

        #region Constructing, initiating and finalizing


        /// <summary>
        /// A zero address leaves the object unsupported. The firmware version is read last because
        /// RetrieveFirmwareVersion needs IsSupported and the bus switch to be set first.
        /// </summary>
        public ITEEnvironmentControllerViaSMBus(uint deviceSlaveAddress)
        {
            uint smBusVendorID = 0;
            uint smBusIoPort = 0;
            uint fwVersion = 0;

            // The name is system-wide, so every process that drives the same bus switch must use
            // this exact name for the lock to work.
            MutexName = "NCT5945_Mutex";

            if (deviceSlaveAddress == 0)
            {
                return;
            }

            IoPort = deviceSlaveAddress;
            Vendor = EnvironmentControllerVendors.None;
            FirmwareVersion = 0;

            // Object for SM bus
            InitObject4SMBusCommand(out smBusVendorID, out smBusIoPort, out m_smBusManager);

            if (m_smBusManager != null)
            {
                IsSupported = true;
                Vendor = EnvironmentControllerVendors.ITE;

                // Switch to control I2C bus
                InitBusSwitch();

                RetrieveFirmwareVersion(out fwVersion);
                FirmwareVersion = fwVersion;
            }
        }
        #endregion

        #region Monitor hardware sensor
        // RETVALUE:
        //  List<byte> - Fan RPM => 3; Temperature => 2; Fan Sepcified Duty => 1; Fan PWM Mode => 1; Reserved => 7
        public override bool ReadHardwareMonitor(ref List<RAIDSensorData> pCurrentRAIDSensorDatas)
        {
            bool bRet = false;

            List<byte> pBlockData = null;
            uint commandAddress = 0;

            bool createdNew = false;
            Mutex hMutex = null;

            if (pCurrentRAIDSensorDatas == null)
            {
                return bRet;
            }

            if (pCurrentRAIDSensorDatas.Count > 0)
            {
                pCurrentRAIDSensorDatas.Clear();
            }

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            try
            {
                // Ask for the bus switch
                if (CheckBusSwitchSupport())
                {
                    // Set a mutex to prevet the other code to access the target IC during controlling the hardware and parsing the data.
                    // INFO. Named mutex are system-wide objects that are visible throughout the operating system.
                    hMutex = new Mutex(true, MutexName, out createdNew); // Obtain a name mutex mouth.
                    if (!createdNew) // Waiting for other programs close the mouth; otherwise enter into safe zone.
                    {
                        hMutex.WaitOne();
                    }

                    // The switch is moved only while the mutex is held, so the channel cannot be
                    // changed by another holder before this transfer ends.
                    ChangeBusSwitch();
                }

                // Sending command to target IC
                commandAddress = (uint)ITECommandIDs.HardwareMonitor;
                pBlockData = new List<byte>();

                bRet = m_smBusManager.ReadBlock(IoPort, commandAddress, ref pBlockData);
                if (!bRet)
                {
                    return bRet;
                }

                // Avoid Single-Byte issue
                if (pBlockData.Count > 32)
                {
                    pBlockData = new List<byte>(new byte[14]);
                    ITERawConverter.To(pBlockData, ref pCurrentRAIDSensorDatas);
                    bRet = false;
                }
                else
                {
                    ITERawConverter.To(pBlockData, ref pCurrentRAIDSensorDatas);
                    // Success requires at least one sensor entry after conversion.
                    bRet = (pCurrentRAIDSensorDatas.Count > 0);
                }
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                // Released only when it was acquired; without a bus switch no mutex is ever taken.
                if (hMutex != null)
                {
                    hMutex.ReleaseMutex();
                    hMutex.Dispose();
                }
            }

            return bRet;
        }

        #endregion

        #region Fan controlling

        public override bool ReadFanProfile(out RAIDFanProfileTypes pCurrentRAIDFanProfileType)
        {
            bool bRet = false;

            byte rawValue = 0;
            uint commandAddress = 0;

            bool createdNew = false;
            Mutex hMutex = null;

            pCurrentRAIDFanProfileType = RAIDFanProfileTypes.None;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }


            try
            {
                // Ask for the bus switch
                if (CheckBusSwitchSupport())
                {
                    // Set a mutex to prevet the other code to access the target IC during controlling the hardware and parsing the data.
                    // INFO. Named mutex are system-wide objects that are visible throughout the operating system.
                    hMutex = new Mutex(true, MutexName, out createdNew); // Obtain a name mutex mouth.
                    if (!createdNew) // Waiting for other programs close the mouth; otherwise enter into safe zone.
                    {
                        hMutex.WaitOne();
                    }

                    ChangeBusSwitch();
                }

                // Sending command to target IC
                commandAddress = (uint)ITECommandIDs.FanReadMode;
                bRet = m_smBusManager.ReadByte(IoPort, commandAddress, out rawValue);
                // The raw byte is cast without range checking, so unknown values pass through as
                // undefined enum values.
                pCurrentRAIDFanProfileType = (RAIDFanProfileTypes)rawValue;
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                if (hMutex != null)
                {
                    hMutex.ReleaseMutex();
                    hMutex.Dispose();
                }
            }

            return bRet;
        }

        public override bool WriteFanProfile(RAIDFanProfileTypes newRAIDFanProfileType)
        {
            bool bRet = false;

            byte rawValue = 0;
            uint commandAddress = 0;

            bool createdNew = false;
            Mutex hMutex = null;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            try
            {
                // Ask for the bus switch
                if (CheckBusSwitchSupport())
                {
                    // Set a mutex to prevet the other code to access the target IC during controlling the hardware and parsing the data.
                    // INFO. Named mutex are system-wide objects that are visible throughout the operating system.
                    hMutex = new Mutex(true, MutexName, out createdNew); // Obtain a name mutex mouth.
                    if (!createdNew) // Waiting for other programs close the mouth; otherwise enter into safe zone.
                    {
                        hMutex.WaitOne();
                    }

                    ChangeBusSwitch();
                }

                // Sending command to target IC
                commandAddress = (uint)ITECommandIDs.FanWriteMode;
                rawValue = (byte)newRAIDFanProfileType;
                bRet = m_smBusManager.WriteByte(IoPort, commandAddress, rawValue);
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                if (hMutex != null)
                {
                    hMutex.ReleaseMutex();
                    hMutex.Dispose();
                }
            }

            return bRet;
        }

        public override bool WriteFanDebugDuty(byte newFanDebugDuty)
        {
            bool bRet = false;

            uint commandAddress = 0;

            bool createdNew = false;
            Mutex hMutex = null;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            try
            {
                // Ask for the bus switch
                if (CheckBusSwitchSupport())
                {
                    // Set a mutex to prevet the other code to access the target IC during controlling the hardware and parsing the data.
                    // INFO. Named mutex are system-wide objects that are visible throughout the operating system.
                    hMutex = new Mutex(true, MutexName, out createdNew); // Obtain a name mutex mouth.
                    if (!createdNew) // Waiting for other programs close the mouth; otherwise enter into safe zone.
                    {
                        hMutex.WaitOne();
                    }

                    ChangeBusSwitch();
                }

                // Sending command to target IC
                commandAddress = (uint)ITECommandIDs.FanDebugDutyCycle;
                bRet = m_smBusManager.WriteByte(IoPort, commandAddress, newFanDebugDuty);
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                if (hMutex != null)
                {
                    hMutex.ReleaseMutex();
                    hMutex.Dispose();
                }
            }

            return bRet;
        }
        #endregion

        #region Capture vendor ID of environment controller in generic terms

        /// <summary>
        /// Unlike the other bus transfers, this read takes no mutex and does not move the bus
        /// switch.
        /// </summary>
        protected bool RetrieveChipId(out UInt16 chipID)
        {
            bool bRet = false;

            UInt16 rawValue = 0;
            uint commandAddress = 0;

            chipID = 0;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            commandAddress = (uint)ITECommandIDs.ChipID;

            bRet = m_smBusManager.ReadWord(IoPort, commandAddress, out rawValue);
            chipID = rawValue;

            return bRet;
        }
        #endregion

        #region Capture firmware version of environment controller in generic terms

        protected bool RetrieveFirmwareVersion(out UInt32 pCurrentFirmwareVersion)
        {
            bool bRet = false;

            uint commandAddress = 0;

            List<byte> pBlockData = new List<byte>();

            bool createdNew = false;
            Mutex hMutex = null;

            pCurrentFirmwareVersion = 0;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            try
            {
                // Ask for the bus switch
                if (CheckBusSwitchSupport())
                {
                    // Set a mutex to prevet the other code to access the target IC during controlling the hardware and parsing the data.
                    // INFO. Named mutex are system-wide objects that are visible throughout the operating system.
                    hMutex = new Mutex(true, MutexName, out createdNew); // Obtain a name mutex mouth.
                    if (!createdNew) // Waiting for other programs close the mouth; otherwise enter into safe zone.
                    {
                        hMutex.WaitOne();
                    }

                    ChangeBusSwitch();
                }

                // Sending command to target IC
                commandAddress = (uint)ITECommandIDs.FirmwareVersion;
                bRet = m_smBusManager.ReadBlock(IoPort, commandAddress, ref pBlockData);
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                if (hMutex != null)
                {
                    hMutex.ReleaseMutex();
                    hMutex.Dispose();
                }
            }

            // A failed read, and replies larger than 16 bytes or shorter than the 4 bytes of the
            // version, are rejected.
            if (!bRet || // Failed read
                (pBlockData.Count > 16) || // Too big size
                (pBlockData.Count < 4)) // Too short receiving data
            {
                bRet = false;
                return bRet;
            }
            else
            {
                // Little endian
                var inputRaw = pBlockData.GetRange(0, 4).ToArray();
                // The first four bytes are reversed so that the first received byte ends up in the
                // top byte; for example bytes 01 02 03 04 give 0x01020304.
                Array.Reverse(inputRaw);

                // Dword for the environment controller
                pCurrentFirmwareVersion = BitConverter.ToUInt32(inputRaw, 0);
                bRet = true;
            }

            return bRet;
        }
        #endregion

        #region Create object for SM bus

        private void InitObject4SMBusCommand(out uint pDeviceVendorID, out uint pSMBusIoPort, out SMBusCommand pNewSMBusCommand)
        {
            uint smBusVendorID = 0;
            uint smBusIoPort = 0;
            ProcessorVendors currentCPUVendor = ProcessorVendors.InvalidBrand;

            pDeviceVendorID = 0;
            pSMBusIoPort = 0;
            pNewSMBusCommand = null;

            // Base information (.exe)
            if (!SMBusBaseAddress.Instance.Read(true, out smBusVendorID, out smBusIoPort))
            {
                return;
            }

            pDeviceVendorID = smBusVendorID;
            pSMBusIoPort = smBusIoPort;

            EnvironmentControllerDetector.GetCPUVendor(out currentCPUVendor);
            // AMD platforms use ASFController, while all other vendors use the plain SMBus command
            // object.
            if (currentCPUVendor == ProcessorVendors.AMD)
            {
                // Windows mode for AMD platform
                pNewSMBusCommand = new ASFController(smBusIoPort);
            }
            else
            {
                pNewSMBusCommand = new SMBusCommand(smBusIoPort);
            }
        }

        #endregion

        #region Nuvoton IC - Bus switch

        private void InitBusSwitch()
        {
            uint busSwitchSlaveAddress = 0;

            busSwitchSlaveAddress = BusSwitchSlaveAddress.Read();

            m_busSwitchManager = NuI2CBusSwitch.CreateInstance(busSwitchSlaveAddress);
        }

        /// <summary>
        /// A bus switch counts as present only when its slave address is nonzero.
        /// </summary>
        private bool CheckBusSwitchSupport()
        {
            bool bRet = false;

            if (m_busSwitchManager == null)
            {
                return bRet;
            }
            else
            {
                bRet = (m_busSwitchManager.ConnectionSettings.SlaveAddress != 0);
            }

            return bRet;
        }

        private bool ChangeBusSwitch()
        {
            bool bRet = false;

            // With no switch present there is nothing to change, so this counts as success.
            if (m_busSwitchManager == null)
            {
                bRet = true;
                return bRet;
            }

            if (m_busSwitchManager.ConnectionSettings.SlaveAddress == 0)
            {
                bRet = true;
                return bRet;
            }

            // Switch bus channel for environment controller IC
            bRet = m_busSwitchManager.Write(BusSelectingChannelTypes.PCIeRegion);

            return bRet;
        }
        #endregion
    }
}
