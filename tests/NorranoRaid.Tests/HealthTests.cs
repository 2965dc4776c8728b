/*
 * Reads health and disk information from the two scanned cards, and talks to the ITE environment
 * controller directly. Controller values come from the simulated device's answer to command 17,
 * which holds eleven temperature bytes and a two-byte fan speed. Drive values come from the
 * machine's NVMe drives on the software card and from the Marvell tool on the hardware card. The
 * fan tests run against both the I2C machine.xml and the SMBus smbus-intel.xml.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE;
using Xunit;

namespace NorranoRaid.Tests
{
    public class HealthTests
    {
        [Fact]
        public void HealthOfTheSoftwareCardComesFromItsControllerAndItsNVMeDrives()
        {
            Machine.Use("machine.xml");
            var sensors = new List<RAIDSensorData>();

            Assert.True(Machine.Scan()[0].ReadHardwareMonitor(ref sensors));

            // Sixteen sensors in a fixed order: eleven temperatures, matching the eleven bytes the
            // controller answers, then the fan, then one entry for each of four drive positions.
            Assert.Equal(
                new[] { "T1", "T2", "T3", "T4", "T5", "T6", "T7", "T8", "SysTem1", "SysTem2", "SysTem3", "FAN", "S1", "S2", "S3", "S4" },
                sensors.Select(s => s.Title));
            Assert.Equal(38, sensors[0].Value);
            Assert.Equal(37, sensors[10].Value);
            Assert.Equal(RAIDSensorTypes.Fan, sensors[11].Type);
            Assert.Equal(3500, sensors[11].Value);
            // The 0 for S3 is the empty third position, which
            // PhysicalDisksOfBothCardsKeepTheirPositions shows as not existing.
            Assert.Equal(new double[] { 41, 43, 0, 39 }, sensors.Skip(12).Select(s => s.Value));
        }

        [Fact]
        public void HealthOfTheHardwareCardTakesDriveTemperaturesFromTheMarvellTool()
        {
            Machine.Use("machine.xml");
            var sensors = new List<RAIDSensorData>();

            Assert.True(Machine.Scan()[1].ReadHardwareMonitor(ref sensors));

            Assert.Equal(46, sensors.Single(s => s.Title == "T1").Value);
            // On this card only occupied positions get a drive sensor, and they still come after
            // the twelve controller sensors.
            Assert.Equal(new[] { "S1", "S3" }, sensors.Where(s => s.Title.StartsWith("S") && !s.Title.StartsWith("Sys")).Select(s => s.Title));
            Assert.Equal(new double[] { 45, 47 }, sensors.Skip(12).Select(s => s.Value));
        }

        [Fact]
        public void PhysicalDisksOfBothCardsKeepTheirPositions()
        {
            Machine.Use("machine.xml");
            List<RAIDCardBase> cards = Machine.Scan();
            var g4Disks = new List<RAIDInternalPhysicalDiskSummary>();
            var hrDisks = new List<RAIDInternalPhysicalDiskSummary>();

            cards[0].ReadPhysicalDiskInfo(ref g4Disks);
            cards[1].ReadPhysicalDiskInfo(ref hrDisks);

            Assert.Equal(new[] { true, true, false, true }, g4Disks.Select(d => d.Exists));
            Assert.Equal("Samsung SSD 990 PRO 2TB", g4Disks[3].Model);
            Assert.Equal(2000398934016ul, g4Disks[3].Capacity);
            Assert.Equal(new[] { true, false, true, false }, hrDisks.Select(d => d.Exists));
            // The third position holds the disk whose Index is 1, so a summary's place in the list
            // and its Index differ.
            Assert.Equal(1, hrDisks[2].Index);
            Assert.Equal("Seagate FireCuda 530 1TB", hrDisks[2].Model);
        }

        [Fact]
        public void HardwareCardLoadsItsDisksOnceTheMarvellToolAnswersAfterAFailedQuery()
        {
            // Loads the machine with no disks under the hba, so the first query finds none.
            Machine.Use("machine.xml", m => m.Element("hba").Elements("pd").Remove());
            RAIDCardBase card = Machine.Scan()[1];
            var disks = new List<RAIDInternalPhysicalDiskSummary>();

            card.ReadPhysicalDiskInfo(ref disks);
            Assert.Empty(disks);

            // Machine.Use drops the library singletons, but the card is still the one scanned
            // before; its second read finding the disks shows the card queries again after an
            // empty answer.
            Machine.Use("machine.xml");
            card.ReadPhysicalDiskInfo(ref disks);
            Assert.Equal(new[] { true, false, true, false }, disks.Select(d => d.Exists));
        }

        [Theory]
        [InlineData("machine.xml")]
        [InlineData("machines/smbus-intel.xml")]
        public void FanProfileWrittenIsTheOneReadBackThroughEitherBus(string machine)
        {
            Machine.Use(machine);
            RAIDCardBase card = Machine.Scan()[0];

            Assert.True(card.WriteFanProfile(RAIDFanProfileTypes.Silent));
            Assert.True(card.ReadFanProfile(out RAIDFanProfileTypes profile));

            Assert.Equal(RAIDFanProfileTypes.Silent, profile);
        }

        [Theory]
        [InlineData("machine.xml", 0xE2u, 2500)]
        [InlineData("machines/smbus-intel.xml", 0xE2u, 2000)]
        public void FanDebugDutySetsTheFanSpeed(string machine, uint address, double rpm)
        {
            Machine.Use(machine);
            var controller = new ITEEnvironmentController(address);
            var sensors = new List<RAIDSensorData>();

            // FanRpm is MaxRpm * duty / 100, so at duty 50 the expected 2500 and 2000 mean top
            // speeds of 5000 and 4000 (to within one rpm) in the two files.
            Assert.True(controller.WriteFanDebugDuty(50));
            Assert.True(controller.ReadHardwareMonitor(ref sensors));

            Assert.Equal(rpm, sensors.Single(s => s.Type == RAIDSensorTypes.Fan).Value);
        }

        [Fact]
        public void AControllerThatDoesNotAnswerReportsNothing()
        {
            Machine.Use("machine.xml");
            // No device answers at 0xEA, so the firmware version falls back to 0 and every call
            // fails without adding sensors.
            var controller = new ITEEnvironmentController(0xEA);
            var sensors = new List<RAIDSensorData>();

            Assert.Equal(0u, controller.FirmwareVersion);
            Assert.False(controller.ReadHardwareMonitor(ref sensors));
            Assert.False(controller.WriteFanProfile(RAIDFanProfileTypes.Performance));
            Assert.Empty(sensors);
        }
    }
}
