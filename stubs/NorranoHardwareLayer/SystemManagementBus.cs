// Stand-in for the maker's SMBus library: commands go to the devices of the simulated machine's
// SMBus; addresses are in the 8-bit form.
using System.Collections.Generic;
using Norrano.Simulation;

namespace Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus
{
    public class SMBusBaseAddress
    {
        public static SMBusBaseAddress Instance { get; } = new SMBusBaseAddress();

        public bool Read(bool isEnabledOnly, out uint port)
        {
            return Read(isEnabledOnly, out uint vendorId, out port);
        }

        /// <summary>
        /// The I/O port and the vendor of the SMBus host controller; false when the machine has
        /// none.
        /// </summary>
        public bool Read(bool isEnabledOnly, out uint vendorId, out uint port)
        {
            vendorId = SimulatedMachine.Current.SMBusVendor;
            port = SimulatedMachine.Current.SMBusPort;
            return port != 0;
        }
    }

    public class SMBusCommand
    {
        private readonly uint m_port;

        public SMBusCommand(uint port)
        {
            m_port = port;
        }

        public bool ReadByte(uint address, uint command, out byte value)
        {
            byte[] answer = Transfer(address, command, 1);

            value = (answer != null && answer.Length > 0) ? answer[0] : (byte)0;
            return answer != null && answer.Length > 0;
        }

        public bool ReadWord(uint address, uint command, out ushort value)
        {
            byte[] answer = Transfer(address, command, 2);

            // SMBus sends the low byte of a word first.
            value = (answer != null && answer.Length == 2) ? (ushort)(answer[0] | (answer[1] << 8)) : (ushort)0;
            return answer != null && answer.Length == 2;
        }

        public bool ReadBlock(uint address, uint command, ref List<byte> data)
        {
            byte[] answer = Transfer(address, command, -1);

            data.Clear();
            if (answer == null)
            {
                return false;
            }

            data.AddRange(answer);
            return true;
        }

        public bool WriteByte(uint address, uint command, byte value)
        {
            SimulatedDevice device = Device(address);

            return device != null && device.Write(command, new[] { value });
        }

        private byte[] Transfer(uint address, uint command, int size)
        {
            SimulatedDevice device = Device(address);

            return device?.Read(command, size);
        }

        private SimulatedDevice Device(uint address)
        {
            if (m_port == 0 || m_port != SimulatedMachine.Current.SMBusPort)
            {
                return null;
            }

            return SimulatedMachine.Current.Find("SMBus", address);
        }
    }
}

namespace Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus.Amd
{
    /// <summary>
    /// The SMBus of AMD chipsets (alert standard format controller).
    /// </summary>
    public class ASFController : SMBusCommand
    {
        public ASFController(uint port)
            : base(port)
        {
        }
    }
}
