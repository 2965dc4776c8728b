/*
 * Drives a bus switch through an Intel PCH I2C controller found by PnP lookup, and reads and
 * writes one selection byte on the switch. A zero address or a failed controller lookup leaves
 * IsSupported false, and Read and Write then return false at once. Bytes convert to and from
 * BusSelectingChannelTypes through the Nuvoton converter extensions.
 */
using Norrano.ComputerSystemHardware.Logic.BusSwitch.Nuvoton;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C.Intel;
using System.Collections.Generic;

namespace Norrano.ComputerSystemHardware.Logic.BusSwitch.ITE
{
    public class IteI2CBusSwitch : BusSwitchBase
    {
        /// <summary>
        /// Shared instance behind CreateInstance.
        /// </summary>
        private static IteI2CBusSwitch m_instance;
        private II2cController m_i2cController;

        /// <summary>
        /// Uses the controller at the Intel PCH location.
        /// </summary>
        public IteI2CBusSwitch(uint deviceSlaveAddress)
            : this(
                  deviceSlaveAddress,
                  I2CControllerLocation.IntelPCH)
        {
        }

        public IteI2CBusSwitch(
            uint deviceSlaveAddress,
            I2CControllerLocation i2cLocation)
        {
            if (deviceSlaveAddress == 0)
            {
                return;
            }

            InitObject(i2cLocation, out m_i2cController);
            if (m_i2cController is null)
            {
                return;
            }

            IsSupported = true;
            ConnectionSettings = new I2CConnectionSettings()
            {
                SlaveAddress = deviceSlaveAddress
            };
        }


        public static IteI2CBusSwitch CreateInstance(uint deviceSlaveAddress)
        {
            // Later calls return the first instance and ignore the address passed.
            return m_instance ?? (m_instance = new IteI2CBusSwitch(deviceSlaveAddress));
        }

        /// <summary>
        /// Does no hardware work; it only reports whether the constructor built a controller.
        /// </summary>
        public override bool Initialize()
        {
            return IsSupported;
        }

        public override bool Read(out BusSelectingChannelTypes pCurrentSelection)
        {
            bool isSucceeded = false;
            byte returnValue = 0x00;
            I2CBulkDataParameter i2cBulkParameter = null;
            List<byte> valueBuffer = null;

            pCurrentSelection = BusSelectingChannelTypes.None;

            if (!IsSupported)
            {
                return isSucceeded;
            }

            // Read and Write pass the same 0x0002 and 0x01 arguments here, so both reach the same
            // location on the switch.
            I2CBulkDataParameter.ToParameter(
                ConnectionSettings.SlaveAddress,
                0x0002,
                0x01,
                out i2cBulkParameter);
            valueBuffer = new List<byte>();
            if (m_i2cController.Read(
                i2cBulkParameter,
                ref valueBuffer) == I2CTransferStatus.Success)
            {
                // A Success status with no bytes still counts as a failure, so valueBuffer[0] is
                // never read from an empty list.
                if (valueBuffer.Count == 0)
                {
                    // Fail
                    return isSucceeded;
                }

                isSucceeded = true;
                returnValue = valueBuffer[0];
            }

            if (isSucceeded)
            {
                // Bits above the low four are dropped; for example, byte 0x13 becomes MainChipset
                // | PCIeRegion (0x03).
                pCurrentSelection = returnValue.To();
            }
            return isSucceeded;
        }

        public override bool Write(BusSelectingChannelTypes newSelection)
        {
            bool isSucceeded = false;
            byte value = 0x00;
            I2CBulkDataParameter i2cBulkParameter = null;
            List<byte> valueBuffer = null;

            if (!IsSupported)
            {
                return isSucceeded;
            }

            // The flags value is cast to a byte unchanged; for example, Mdot2Region |
            // ReservedRegion gives 0x0C.
            value = newSelection.To();
            I2CBulkDataParameter.ToParameter(
                ConnectionSettings.SlaveAddress,
                0x0002,
                0x01,
                out i2cBulkParameter);
            valueBuffer = new List<byte>();
            valueBuffer.Add(value);
            // Only an exact Success status counts; any other status returns false with no retry.
            if (m_i2cController.Write(
                i2cBulkParameter,
                valueBuffer) == I2CTransferStatus.Success)
            {
                isSucceeded = true;
            }

            return isSucceeded;
        }

        /// <summary>
        /// Leaves destinationObject null if the PnP finder or the device summary is missing; the
        /// constructor checks for that null to decide support.
        /// </summary>
        private void InitObject(
            I2CControllerLocation sourceI2cLocation,
            out II2cController destinationObject)
        {
            I2CPnPDeviceFinder i2cPnpDeviceFinder = null;
            I2CPnPDeviceSummary i2cPnPDeviceSummary = null;
            I2CControlSettings i2cControlSettings = null;

            destinationObject = null;

            i2cPnpDeviceFinder = I2CPnPDeviceFinder.Instance;
            if (i2cPnpDeviceFinder is null)
            {
                return;
            }

            i2cPnpDeviceFinder.Read(
                sourceI2cLocation, out i2cPnPDeviceSummary);
            if (i2cPnPDeviceSummary is null)
            {
                return;
            }

            // The controller runs at fast-mode bus speed with 7-bit addressing.
            i2cControlSettings = new I2CControlSettings()
            {
                BusSpeed = I2CBusSpeed.FastMode,
                AddressingMode = I2CBitAddressingModes.SevenBit,
            };
            destinationObject = new IntelI2cController(
                sourceI2cLocation,
                i2cPnPDeviceSummary.SignedDriver.Location,
                i2cControlSettings);
        }
    }
}
