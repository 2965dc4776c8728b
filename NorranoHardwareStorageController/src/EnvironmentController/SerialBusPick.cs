/*
 * Decides once per process whether the environment controller is reached over I2C or SMBus. The
 * choice comes from the CPU vendor and the top four bits of the motherboard group number. The
 * constructor computes both values, and the static Instance caches the first object, so later
 * readers see the same vendor and bus without new CPUID or motherboard lookups.
 */
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.SystemManagementBus.Amd;
using Norrano.Processor;
using Norrano.SystemInformation.Mainboard;
using System;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    internal class SerialBusPick
    {
        private static SerialBusPick m_instance;

        /// <summary>
        /// Bus choice is made once per process through the singleton, together with the CPUVendor
        /// that it rests on.
        /// </summary>
        public SerialBusPick()
        {
            // BusSelection stays Unknown when the vendor is neither Intel nor AMD or the group
            // number is 0.
            ProcessorVendors cpuVendor = ProcessorVendors.InvalidBrand;
            SerialBusTypes busSelection = SerialBusTypes.Unknown;

            BusSelection = SerialBusTypes.Unknown;

            EnvironmentControllerDetector.GetCPUVendor(out cpuVendor);
            RetrieveBusSelection(cpuVendor, out busSelection);

            CPUVendor = cpuVendor;
            BusSelection = busSelection;
        }

        /// <summary>
        /// The first access runs the CPUID and group-number lookups; later accesses return the
        /// cached object.
        /// </summary>
        public static SerialBusPick Instance => (m_instance != null) ? m_instance : (m_instance = new SerialBusPick());

        public ProcessorVendors CPUVendor { get; private set; }

        public SerialBusTypes BusSelection { get; private set; }

        /// <summary>
        /// Intel switches to I2C from nibble 8, AMD from nibble 9. For example, group 0x81234567
        /// has nibble 8, which gives I2C on Intel but SMBus on AMD.
        /// </summary>
        private void RetrieveBusSelection(ProcessorVendors sourceCpuVendor, out SerialBusTypes destinationBusSelection)
        {
            UInt64 motherboardGroup = 0;

            destinationBusSelection = SerialBusTypes.Unknown;

            switch (sourceCpuVendor)
            {
                case ProcessorVendors.INTEL: // W790
                    MotherboardGroupNumber.Instance.GetGroupNumber(out motherboardGroup);
                    // A zero group number skips the test and leaves the selection Unknown.
                    if (motherboardGroup > 0)
                    {
                        // Shifting right by 28 and masking with 0xf keeps bits 28–31, so
                        // 0x7FFFFFFF gives 7, which means SMBus, and 0x80000000 gives 8, which
                        // means I2C.
                        if (((motherboardGroup >> 28) & 0xf) >= 8)
                        {
                            // The I2C bus must be applied.
                            destinationBusSelection = SerialBusTypes.I2C;
                        }
                        else
                        {
                            // The SMBus must be applied.
                            destinationBusSelection = SerialBusTypes.SMBus;
                        }
                    }
                    break;

                case ProcessorVendors.AMD: // TRX40
                    MotherboardGroupNumber.Instance.GetGroupNumber(out motherboardGroup);
                    if (motherboardGroup > 0)
                    {
                        // A higher threshold than on Intel, so nibble 8 still selects SMBus here.
                        if (((motherboardGroup >> 28) & 0xf) >= 9)
                        {
                            // The I2C bus must be applied.
                            destinationBusSelection = SerialBusTypes.I2C;
                        }
                        else
                        {
                            // The SMBus must be applied.
                            destinationBusSelection = SerialBusTypes.SMBus;
                        }
                    }
                    break;
            }
        }
    }
}
