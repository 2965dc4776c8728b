/*
 * Drives a bus switch on the SMBus host port and reads and writes the channel selection byte
 * through an I2CCommand bound to that port. The constructor needs a nonzero slave address and a
 * nonzero SMBus base port. If either is missing, IsSupported stays false, and Read and Write
 * return false without touching the bus.
 */
using Norrano.ComputerSystemHardware.PCI;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;

namespace Norrano.ComputerSystemHardware.Logic.BusSwitch.Nuvoton
{
    public class NuI2CBusSwitch : BusSwitchBase
    {
        /// <summary>
        /// Shared instance returned by CreateInstance; the first address passed fixes it for all
        /// later calls.
        /// </summary>
        private static NuI2CBusSwitch m_instance;

        public NuI2CBusSwitch(uint deviceSlaveAddress)
        {
            uint port = 0;

            if (deviceSlaveAddress == 0)
            {
                return;
            }

            SMBusBaseAddress.Instance.Read(
                true,
                out port);
            // Port 0 means no SMBus base address was found, so the switch stays unsupported.
            if (port == 0)
            {
                return;
            }

            // m_i2cCommander is set only after a usable port is found, so it is non-null whenever
            // IsSupported is true.
            m_i2cCommander = new I2CCommand(port);

            IsSupported = true;

            ConnectionSettings = new I2CConnectionSettings()
            {
                SlaveAddress = deviceSlaveAddress
            };
        }


        public static NuI2CBusSwitch CreateInstance(uint deviceSlaveAddress)
        {
            return m_instance ?? (m_instance = new NuI2CBusSwitch(deviceSlaveAddress));
        }

        public override bool Initialize()
        {
            return IsSupported;
        }

        public override bool Read(out BusSelectingChannelTypes pCurrentSelection)
        {
            bool isSucceeded = false;
            byte returnValue = 0x00;

            pCurrentSelection = BusSelectingChannelTypes.None;

            if (!IsSupported)
            {
                return isSucceeded;
            }

            // Register 0x0002 is read as it stands, so reading never changes the selection.
            isSucceeded =
                m_i2cCommander.ReadByte(
                ConnectionSettings.SlaveAddress,
                0x00000002,
                out returnValue);
            if (isSucceeded)
            {
                // Only the low four bits of the byte become flags.
                pCurrentSelection = returnValue.To();

            }
            return isSucceeded;
        }

        public override bool Write(BusSelectingChannelTypes newSelection)
        {
            bool isSucceeded = false;
            byte value = 0x00;

            if (!IsSupported)
            {
                return isSucceeded;
            }

            value = newSelection.To();
            // The selection byte goes straight into register 0x0002, the register Read reads.
            isSucceeded =
                m_i2cCommander.WriteByte(
                ConnectionSettings.SlaveAddress,
                0x00000002,
                value);

            return isSucceeded;
        }
    }
}
