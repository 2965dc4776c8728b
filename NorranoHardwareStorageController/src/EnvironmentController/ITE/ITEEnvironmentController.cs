/*
 * Wraps one environment controller backend, picked by the process-wide bus selection, and forwards
 * every property and fan or sensor call to it. The constructor builds an I2C or SMBus backend, or
 * none when the selection is Unknown. Each read or write first checks IsSupported and a nonzero
 * IoPort, so the backend is reached only when it exists and has an address. Callers should test
 * IsSupported or FirmwareVersion before relying on any other result.
 */
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;
using Norrano.Processor;
using System;
using System.Collections.Generic;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE
{
    public class ITEEnvironmentController : EnvironmentControllerBase
    {
        /// <summary>
        /// Backend that receives all forwarded calls; it is set only in the constructor and stays
        /// null when no bus type was selected.
        /// </summary>
        private EnvironmentControllerBase m_ecManager;

        /// <summary>
        /// When the bus selection is Unknown no backend is created, and every member then reports
        /// unsupported, zero or empty values.
        /// </summary>
        public ITEEnvironmentController(UInt32 deviceSlaveAddress)
        {
            SerialBusTypes busSelection = SerialBusTypes.Unknown;

            // The selection comes from the SerialBusPick singleton, so every instance built in the
            // same process uses the same bus type.
            busSelection = SerialBusPick.Instance.BusSelection;

            switch (busSelection)
            {
                case SerialBusTypes.I2C:
                    // I2C protocol
                    m_ecManager = new ITEEnvironmentControllerViaI2C(deviceSlaveAddress);
                    break;

                case SerialBusTypes.SMBus:
                    // SM Bus protocol
                    m_ecManager = new ITEEnvironmentControllerViaSMBus(deviceSlaveAddress);
                    break;
            }
        }

        #region Read base information

        public override EnvironmentControllerVendors Vendor
        {
            get => (m_ecManager == null) ? EnvironmentControllerVendors.None : m_ecManager.Vendor;
            // Without a backend the assigned value is dropped, so a later read still returns None.
            set { if (m_ecManager != null) m_ecManager.Vendor = value; }
        }

        public override bool IsSupported
        {
            get => (m_ecManager == null) ? false : m_ecManager.IsSupported;
        }

        public override uint FirmwareVersion
        {
            get => (m_ecManager == null) ? 0 : m_ecManager.FirmwareVersion;
        }

        #endregion

        #region I/O Port controlling

        public override uint IoPort
        {
            get => (m_ecManager == null) ? 0 : m_ecManager.IoPort;
            set { if (m_ecManager != null) m_ecManager.IoPort = value; }
        }

        public override string MutexName
        {
            get => (m_ecManager == null) ? string.Empty : m_ecManager.MutexName;
            set { if (m_ecManager != null) m_ecManager.MutexName = value; }
        }

        #endregion

        #region Monitor hardware sensor
        // RETVALUE:
        //  List<byte> - Fan RPM => 3; Temperature => 2; Fan Sepcified Duty => 1; Fan PWM Mode => 1; Reserved => 7
        public override bool ReadHardwareMonitor(ref List<RAIDSensorData> pCurrentRAIDSensorDatas)
        {
            bool bRet = false;

            if (pCurrentRAIDSensorDatas == null)
            {
                return bRet;
            }

            // The list is emptied before the support checks, so an unsupported controller still
            // clears whatever the caller passed in.
            if (pCurrentRAIDSensorDatas.Count > 0)
            {
                pCurrentRAIDSensorDatas.Clear();
            }

            if (!IsSupported)
            {
                return bRet;
            }

            // A zero IoPort stops the call here, even when the backend reports support.
            if (IoPort == 0)
            {
                return bRet;
            }

            // Reached only when IsSupported is true, which implies m_ecManager is not null.
            bRet = m_ecManager.ReadHardwareMonitor(ref pCurrentRAIDSensorDatas);

            return bRet;
        }

        #endregion

        #region Fan controlling

        public override bool ReadFanProfile(out RAIDFanProfileTypes pCurrentRAIDFanProfileType)
        {
            bool bRet = false;

            // The out value is set before any check, so every early return yields None.
            pCurrentRAIDFanProfileType = RAIDFanProfileTypes.None;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            bRet = m_ecManager.ReadFanProfile(out pCurrentRAIDFanProfileType);

            return bRet;
        }

        public override bool WriteFanProfile(RAIDFanProfileTypes newRAIDFanProfileType)
        {
            bool bRet = false;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            // The profile value goes to the backend unchanged; no range check is done at this
            // level.
            bRet = m_ecManager.WriteFanProfile(newRAIDFanProfileType);

            return bRet;
        }

        public override bool WriteFanDebugDuty(byte newFanDebugDuty)
        {
            bool bRet = false;

            if (!IsSupported)
            {
                return bRet;
            }

            if (IoPort == 0)
            {
                return bRet;
            }

            // The duty byte is forwarded as is; any limit on its value is left to the backend.
            bRet = m_ecManager.WriteFanDebugDuty(newFanDebugDuty);

            return bRet;
        }
        #endregion
    }
}
