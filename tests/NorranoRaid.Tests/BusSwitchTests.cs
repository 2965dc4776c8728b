/*
 * Checks how the bus switch address is chosen, and that the two switch drivers read back the
 * channel they wrote: the ITE driver over I2C and the Nuvoton driver over SMBus. The simulated
 * switch keeps its selection in register 2, which the last test reads and overwrites directly.
 */
using Norrano.ComputerSystemHardware.Logic.BusSwitch;
using Norrano.ComputerSystemHardware.Logic.BusSwitch.ITE;
using Norrano.ComputerSystemHardware.Logic.BusSwitch.Nuvoton;
using Norrano.Simulation;
using Xunit;

namespace NorranoRaid.Tests
{
    public class BusSwitchTests
    {
        [Theory]
        [InlineData("GenuineIntel", "0x80010000", 0xE8u)]
        [InlineData("GenuineIntel", "0x50010000", 0xEEu)]
        [InlineData("GenuineIntel", "0x40010000", 0u)]
        [InlineData("AuthenticAMD", "0x90010000", 0u)]
        public void SwitchAddressFollowsTheBoardGroupOnIntelOnly(string cpu, string group, uint address)
        {
            // Overwrites the cpu and group attributes before the machine loads, so one file serves
            // every row. With an AMD CPU the address is 0 whatever the group is.
            Machine.Use("machine.xml", m =>
            {
                m.SetAttributeValue("cpu", cpu);
                m.SetAttributeValue("group", group);
            });

            Assert.Equal(address, BusSwitchSlaveAddress.Read());
        }

        [Fact]
        public void IteSwitchOnI2CKeepsTheChannelWritten()
        {
            Machine.Use("machine.xml");
            var busSwitch = new IteI2CBusSwitch(BusSwitchSlaveAddress.Read());

            Assert.True(busSwitch.Write(BusSelectingChannelTypes.Mdot2Region));
            Assert.True(busSwitch.Read(out BusSelectingChannelTypes channel));

            Assert.Equal(BusSelectingChannelTypes.Mdot2Region, channel);
            Assert.False(new IteI2CBusSwitch(0).Write(BusSelectingChannelTypes.PCIeRegion));
        }

        [Fact]
        public void NuvotonSwitchOnSMBusReadsTheSelectionAsItStandsAndKeepsTheLowNibble()
        {
            Machine.Use("machines/smbus-intel.xml");
            var busSwitch = new NuI2CBusSwitch(BusSwitchSlaveAddress.Read());

            Assert.True(busSwitch.Write(BusSelectingChannelTypes.ReservedRegion));
            Assert.True(busSwitch.Read(out BusSelectingChannelTypes channel));
            Assert.Equal(BusSelectingChannelTypes.ReservedRegion, channel);
            Assert.Equal(8, SimulatedMachine.Current.Find("SMBus", 0xE8).Registers[2]);

            // 0xF4 keeps 4 in the low nibble, and it still reads as Mdot2Region, so the high bits
            // are ignored.
            SimulatedMachine.Current.Find("SMBus", 0xE8).Registers[2] = 0xF4;
            Assert.True(busSwitch.Read(out channel));
            Assert.Equal(BusSelectingChannelTypes.Mdot2Region, channel);
            // No device answers at 0xEE on this machine, so the read fails.
            Assert.False(new NuI2CBusSwitch(0xEE).Read(out _));
        }
    }
}
