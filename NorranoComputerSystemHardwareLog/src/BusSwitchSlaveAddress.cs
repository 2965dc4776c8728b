/*
 * Picks the bus switch's I2C slave address from the processor vendor and motherboard group number.
 * A result of zero means there is no switch, and both switch constructors then stay unsupported.
 */
using Norrano.Processor;
using Norrano.SystemInformation.Mainboard;

namespace Norrano.ComputerSystemHardware.Logic.BusSwitch
{
    public static class BusSwitchSlaveAddress
    {
        public static uint Read()
        {
            uint returnValue = 0;
            ProcessorVendors processorManufacturer = ProcessorVendors.UnknownIntelOrAmd;
            uint processorManufacturerExtension = 0;
            ulong motherboardGroupNumber = 0;
            ulong motherboardGroupMajorNumber = 0;

            ProcessorInterpretor.GetManuature(
                out processorManufacturer, out processorManufacturerExtension);
            
            // Non-Intel processors keep the address 0, and so do major numbers below 5.
            if (processorManufacturer ==
                ProcessorVendors.GenuineIntel)
            {
                MotherboardGroupNumber.Instance.GetGroupNumber(
                    out motherboardGroupNumber);

                // Bits 28 to 31 give the major number; for example, 0x53000000 >> 28 is 5, and
                // masking with 0x0F keeps 5.
                motherboardGroupMajorNumber =
                    (motherboardGroupNumber >> 28) & 0x0000000F;

                if (motherboardGroupMajorNumber == 5)
                {
                    returnValue = 0xEE;
                }
                else if (motherboardGroupMajorNumber > 5)
                {
                    returnValue = 0xE8;
                }
            }

            return returnValue;
        }
    }
}
