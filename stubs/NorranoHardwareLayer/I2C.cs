// Stand-in for the maker's I2C library: each controller location of the simulated machine is a bus
// of its own; addresses are in the 8-bit form.
using System.Collections.Generic;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;
using Norrano.Simulation;

namespace Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C
{
    public enum I2CControllerLocation
    {
        None = 0,
        Unknow,
        IntelPCH,
        TitannitePath,
        ProjectTitan2Patiux,
        ProjectStrea,
    }

    public enum I2CBusSpeed
    {
        Standard = 0,
        FastMode,
    }

    public enum I2CBitAddressingModes
    {
        SevenBit = 0,
        _7 = SevenBit,
    }

    public enum I2CTransferStatus
    {
        Ok = 0,
        Success = Ok,
        NoAcknowledge,
    }

    /// <summary>
    /// The I2C controller that the bus switches of the SMBus host also answer to.
    /// </summary>
    public class I2CCommand : SMBusCommand
    {
        public I2CCommand(uint port)
            : base(port)
        {
        }
    }

    public class I2CConnectionSettings
    {
        public uint SlaveAddress { get; set; }
    }

    public class I2CControlSettings
    {
        public I2CBusSpeed BusSpeed { get; set; }

        public I2CBitAddressingModes AddressingMode { get; set; }
    }

    public class I2CBulkDataParameter
    {
        public uint SlaveAddress { get; private set; }

        public uint Command { get; private set; }

        public uint Size { get; private set; }

        public static void ToParameter(uint slaveAddress, uint command, uint size, out I2CBulkDataParameter parameter)
        {
            parameter = new I2CBulkDataParameter()
            {
                SlaveAddress = slaveAddress,
                Command = command,
                Size = size
            };
        }
    }

    public interface II2cController
    {
        I2CTransferStatus Read(I2CBulkDataParameter parameter, ref List<byte> data);

        I2CTransferStatus Write(I2CBulkDataParameter parameter, List<byte> data);
    }

    /// <summary>
    /// Reads and writes the devices on the bus of one controller location.
    /// </summary>
    public abstract class I2CBusController : II2cController
    {
        private readonly string m_bus;

        protected I2CBusController(I2CControllerLocation location)
        {
            m_bus = location.ToString();
        }

        public I2CTransferStatus Read(I2CBulkDataParameter parameter, ref List<byte> data)
        {
            SimulatedDevice device = SimulatedMachine.Current.Find(m_bus, parameter.SlaveAddress);
            byte[] answer = device?.Read(parameter.Command, (int)parameter.Size);

            data.Clear();
            if (answer == null)
            {
                return I2CTransferStatus.NoAcknowledge;
            }

            data.AddRange(answer);
            return I2CTransferStatus.Ok;
        }

        public I2CTransferStatus Write(I2CBulkDataParameter parameter, List<byte> data)
        {
            SimulatedDevice device = SimulatedMachine.Current.Find(m_bus, parameter.SlaveAddress);

            return (device != null && device.Write(parameter.Command, data.ToArray()))
                ? I2CTransferStatus.Ok
                : I2CTransferStatus.NoAcknowledge;
        }
    }

    public class I2CSignedDriver
    {
        public string Location { get; set; }
    }

    public class I2CPnPDeviceSummary
    {
        public I2CSignedDriver SignedDriver { get; set; }
    }

    public class I2CPnPDeviceFinder
    {
        public static I2CPnPDeviceFinder Instance { get; } = new I2CPnPDeviceFinder();

        /// <summary>
        /// The controller's Plug and Play summary, or null when the machine has no controller at
        /// that location.
        /// </summary>
        public void Read(I2CControllerLocation location, out I2CPnPDeviceSummary summary)
        {
            summary = null;
            if (SimulatedMachine.Current.I2CControllers.TryGetValue(location.ToString(), out string driver))
            {
                summary = new I2CPnPDeviceSummary() { SignedDriver = new I2CSignedDriver() { Location = driver } };
            }
        }
    }
}

namespace Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C.Intel
{
    public class IntelI2cController : I2CBusController
    {
        public IntelI2cController(I2CControllerLocation location, string driverLocation, I2CControlSettings settings)
            : base(location)
        {
        }
    }
}

namespace Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C.Amd
{
    public class AmdI2cController : I2CBusController
    {
        public AmdI2cController(I2CControllerLocation location, I2CControlSettings settings)
            : base(location)
        {
        }
    }
}
