/*
 * Finds environment controllers on the SMBus by probing three fixed slave addresses. Each probe
 * reads the fan-mode register through an ASF controller on the SMBus I/O port. Addresses that
 * answer with a non-zero byte are written into the caller's list.
 */
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus.Amd;
using System.Collections.Generic;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    /// <summary>
    /// Make environment controller port finder.
    /// </summary>
    static class EnvironmentControllerPortFinder
    {
        /// <summary>
        /// A null list is ignored. The list is cleared first, so it holds only this probe's
        /// results, and it stays empty if the SMBus base address cannot be read.
        /// </summary>
        static public void Find(ref List<uint> pCurrentSlaveAddress)
        {
            // SM bus
            uint smBusVendorID = 0;
            uint smBusIoPort = 0;
            ASFController newASFController = null;

            List<uint> deviceSlaveAddress = new List<uint>()
            {
                0x71,
                0x73,
                0x75,
            };

            uint monitorCommandAddress = 0;
            byte foundDeviceSlaveAddress = 0;

            if (pCurrentSlaveAddress == null)
            {
                return;
            }

            if (pCurrentSlaveAddress.Count > 0)
            {
                pCurrentSlaveAddress.Clear();
            }

            // Base information (.exe)
            if (SMBusBaseAddress.Instance.Read(true, out smBusVendorID, out smBusIoPort))
            {
                newASFController = new ASFController(smBusIoPort);

                for (int slaveAddrIndex = 0; slaveAddrIndex < deviceSlaveAddress.Count; ++slaveAddrIndex)
                {
                    // The 7-bit address is shifted into bus form, for example 0x71 becomes 0xE2,
                    // while the list still receives the unshifted 0x71.
                    monitorCommandAddress = deviceSlaveAddress[slaveAddrIndex] << 1;

                    if (newASFController.ReadByte(monitorCommandAddress, (uint)ITE.ITECommandIDs.FanReadMode, out foundDeviceSlaveAddress))
                    {
                        // A successful read of zero is treated as no device at that address.
                        if (foundDeviceSlaveAddress != 0)
                        {
                            pCurrentSlaveAddress.Add(deviceSlaveAddress[slaveAddrIndex]);
                        }
                    }
                }
            }
        }
    }
}
