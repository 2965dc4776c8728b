/*
 * Bit flags for the bus channels a switch can select; values combine with bitwise OR.
 */
using System;

namespace Norrano.ComputerSystemHardware.Logic.BusSwitch
{
    [Flags]
    public enum BusSelectingChannelTypes
    {
        None = 0,
        MainChipset = 1,
        PCIeRegion = 2,
        Mdot2Region = 4,
        ReservedRegion = 8,
    }
}
