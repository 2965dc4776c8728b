/*
 * Exercises RAID card discovery on simulated machines. Each test first loads a machine description
 * with Machine.Use, sometimes editing its XML through a lambda. It then drives Machine.Scan,
 * RAIDCardManagement or the analysis and detector helpers. Assertions check both the returned
 * cards and simulator state in SimulatedMachine.Current, such as the selected slot or a switch
 * register, so every test starts with Use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE;
using Norrano.Hardware.Storage.Controller.RAID.HardwareBase;
using Norrano.Hardware.Storage.Controller.RAID.SoftwareBase;
using Norrano.Simulation;
using Norrano.WmiAcpi.RAID;
using Xunit;

namespace NorranoRaid.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanFindsBothCardsThroughI2CIncludingTheOneBehindTheSlotSwitch()
        {
            Machine.Use("machine.xml");

            List<RAIDCardBase> cards = Machine.Scan();

            Assert.Equal(2, cards.Count);
            // Cards come back in a fixed order: the G4 card first and the HR card second, so
            // index-based checks depend on this order.
            RAIDCardGC4XM2G4 g4 = Assert.IsType<RAIDCardGC4XM2G4>(cards[0]);
            Assert.Equal("Pcie Slot3 x16_1", g4.PCIeInfo.Title);
            Assert.Equal(new[] { 1, 2, -1, 3 }, g4.PhysicalDriveNumbers);
            Assert.Equal(0xE2u, g4.EnvironmentControllerInfo.SlaveAddress);
            RAIDCardGC4XM2HR hr = Assert.IsType<RAIDCardGC4XM2HR>(cards[1]);
            Assert.Equal(1, hr.iSlotIndex);
            Assert.Equal(RAIDCardFeatureTypes.Health, hr.Features);
            // After the scan the simulator still has SLOT2 selected, which is the second card's
            // slot. This shows the scan reached that card by turning the slot switch.
            Assert.Equal("SLOT2", SimulatedMachine.Current.SelectedSlot);
        }

        [Fact]
        public void ScanThroughSMBusTurnsTheNuvotonSwitchAndLeavesUnknownAndAbsentControllersOut()
        {
            Machine.Use("machines/smbus-intel.xml");

            List<RAIDCardBase> cards = Machine.Scan();

            RAIDCardBase card = Assert.Single(cards);
            Assert.IsType<RAIDCardGC4XM2G4>(card);
            Assert.Equal("PEA02", card.EnvironmentControllerInfo.FirmwareVersion);
            Assert.Equal("Pcie Slot3 x16_1", card.PCIeInfo.Title);
            // Register 2 of the switch device at 0xE8 on SMBus holds 2 after the scan, which shows
            // the scan changed the switch setting.
            Assert.Equal(2, SimulatedMachine.Current.Find("SMBus", 0xE8).Registers[2]);

            // A controller that answers the firmware read with two bytes is left out like any other.
            Machine.Use("machines/smbus-intel.xml", m => m.Elements("device").ElementAt(1).SetAttributeValue("firmware", "QQ"));
            // Only the second device's firmware answer changes, and the result is still the single
            // G4 card.
            Assert.IsType<RAIDCardGC4XM2G4>(Assert.Single(Machine.Scan()));
        }

        [Fact]
        public void ScanOnTheSpecialAmdPlatformFindsTheOnlyControllerPortAndTheSlotThatOwnsTheDrives()
        {
            Machine.Use("machines/amd-special.xml");

            RAIDCardBase card = Assert.Single(Machine.Scan());

            Assert.Equal("Pcie Slot3 x16_2", card.PCIeInfo.Title);
            Assert.Equal("PAA05", card.EnvironmentControllerInfo.FirmwareVersion);
            Assert.Equal(new[] { -1, 1, -1, -1 }, card.PhysicalDriveNumbers);
        }

        [Fact]
        public void SpecialAmdPlatformYieldsNoCardForAnUnsupportedProcessorOrSeveralControllerPorts()
        {
            var management = new RAIDCardManagement();
            var cards = new List<RAIDCardBase>();

            // Only the processor signature is edited, so the false result comes from the signature
            // check alone.
            Machine.Use("machines/amd-special.xml", m => m.SetAttributeValue("signature", "0x00870F10"));
            Assert.False(management.Get(ref cards));

            Machine.Use("machines/amd-special.xml", m =>
            {
                // Copying the first device and moving the copy to 0xE6 gives the platform a second
                // controller port.
                XElement second = new XElement(m.Element("device"));
                second.SetAttributeValue("address", "0xE6");
                m.Add(second);
            });
            Assert.False(management.Get(ref cards));
            // Get fills the list passed by ref. After a failed call, that list is empty.
            Assert.Empty(cards);
        }

        [Fact]
        public void AddressConflictIsToldWhenTwoCardsAnswerAtOneAddress()
        {
            Machine.Use("machine.xml", m =>
            {
                // Moving the second slot's controller and the second device to 0xE2 puts both
                // cards at the address the first card reports, so they answer at one address.
                m.Elements("slot").ElementAt(1).SetAttributeValue("ec", "0x71");
                m.Elements("device").ElementAt(1).SetAttributeValue("address", "0xE2");
            });

            List<RAIDCardBase> cards = Machine.Scan();

            Assert.Equal(2, cards.Count);
            Assert.True(RAIDCardAnalysis.IsEnvironmentControllerAddressConflict(cards));
            // The uint overload checks a plain address list. Two distinct addresses give no
            // conflict.
            Assert.False(RAIDCardAnalysis.IsEnvironmentControllerAddressConflict(new List<uint> { 0xE2, 0xE6 }));
            Assert.True(RAIDCardAnalysis.IsSupport(RAIDCardModels.GC4XM2G5));
            // A value that matches no named model is reported as unsupported.
            Assert.False(RAIDCardAnalysis.IsSupport((RAIDCardModels)0x51414100));
        }

        [Fact]
        public void FirmwareVersionTextIsThreeLettersAndTheRevisionInHex()
        {
            Machine.Use("machine.xml");

            // The expected text is three letters followed by the low byte 0x1A written as two hex
            // digits, giving PAA1A.
            ITERawConverter.ToFirmwareVersionText(0x5041411A, out string text);

            Assert.Equal("PAA1A", text);
            // The first scanned card uses the same format, with its revision byte printed as 01.
            Assert.Equal("PAA01", Machine.Scan()[0].EnvironmentControllerInfo.FirmwareVersion);
        }

        [Fact]
        public void TheI2CSwitchFollowsTheChosenSlot()
        {
            Machine.Use("machine.xml");
            RAIDCardBase hr = Machine.Scan()[1];
            var management = new RAIDCardManagement();

            management.EnableI2cSwitchBySlotEx("Pcie Slot3 x16_1");
            // With the first card's slot selected, the second card is unreachable, so reading its
            // fan profile fails.
            Assert.False(hr.ReadFanProfile(out _));

            // The SlotID overload selects SLOT2, after which the same read reaches the card.
            management.EnableI2cSwitchBySlot(new PCIeDeviceDetectingInfo() { SlotID = PCIeSlotIDs.SLOT2 });
            Assert.True(hr.ReadFanProfile(out RAIDFanProfileTypes profile));
            Assert.Equal(RAIDFanProfileTypes.Silent, profile);

            management.EnableI2cSwitchBySlotEx("no such slot");
            // An unknown slot title clears the selection to an empty string instead of keeping
            // SLOT2.
            Assert.Equal(string.Empty, SimulatedMachine.Current.SelectedSlot);
        }

        [Fact]
        public void BusChoiceFollowsThePlatformRangesAndRefusesUnknownPlatforms()
        {
            Machine.Use("machine.xml");
            // machine.xml as loaded chooses I2C, which matches the I2C scan in the first test.
            Assert.False(EnvironmentControllerDetector.IsUseSMBus());

            Machine.Use("machine.xml", m => m.SetAttributeValue("group", "0xA0000000"));
            Assert.True(EnvironmentControllerDetector.IsUseSMBus());

            Machine.Use("machine.xml", m => m.SetAttributeValue("group", "0"));
            // Group values 0 and 0x00010000 fall in no accepted range, so the detector throws
            // instead of returning false.
            Assert.Throws<NotSupportedException>(() => EnvironmentControllerDetector.IsUseSMBus());

            Machine.Use("machine.xml", m => m.SetAttributeValue("group", "0x00010000"));
            Assert.Throws<NotSupportedException>(() => EnvironmentControllerDetector.IsUseSMBus());
        }
    }
}
