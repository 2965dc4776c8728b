/*
 * Common base for bus switches, which reads and writes the selected channel flags over I2C.
 */
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C;

namespace Norrano.ComputerSystemHardware.Logic.BusSwitch
{
    public abstract class BusSwitchBase
    {
        protected I2CCommand m_i2cCommander;


        public BusSwitchBase()
        {
            // Starts unsupported with empty settings; a derived constructor sets IsSupported only
            // once it finds usable hardware.
            IsSupported = false;
            ConnectionSettings = new I2CConnectionSettings();
        }


        public bool IsSupported { get; protected set; }
        public I2CConnectionSettings ConnectionSettings { get; set; }


        public abstract bool Initialize();
        public abstract bool Read(out BusSelectingChannelTypes pCurrentSelection);
        public abstract bool Write(BusSelectingChannelTypes newSelection);
    }
}
