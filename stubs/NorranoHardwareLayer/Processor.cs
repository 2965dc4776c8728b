// Stand-in for the maker's processor library: answers from the simulated machine's CPU.
using Norrano.Simulation;

namespace Norrano.Processor
{
    /// <summary>
    /// One value a vendor; the other names are the spellings that callers use for the same vendor.
    /// </summary>
    public enum ProcessorVendors
    {
        None = 0,
        InvalidBrand = None,
        UnknownIntelOrAmd = None,
        GenuineIntel = 1,
        Intel = GenuineIntel,
        INTEL = GenuineIntel,
        AMD = 2,
        Amd = AMD,
    }

    public static class ProcessorInterpretor
    {
        /// <summary>
        /// The vendor from the CPUID vendor text, and the CPUID signature (family, model and
        /// stepping).
        /// </summary>
        public static void GetManuature(out ProcessorVendors vendor, out uint signature)
        {
            SimulatedMachine machine = SimulatedMachine.Current;

            signature = machine.Signature;
            switch (machine.Cpu)
            {
                case "GenuineIntel":
                    vendor = ProcessorVendors.GenuineIntel;
                    break;
                case "AuthenticAMD":
                    vendor = ProcessorVendors.AMD;
                    break;
                default:
                    vendor = ProcessorVendors.None;
                    break;
            }
        }
    }
}

namespace Norrano.Processor.Amd
{
    public enum AmdCodeNames
    {
        Unknown = 0,
        Summit_Ridge,
        Whitehaven,
        Naples,
    }

    public static class AmdCPUParser
    {
        /// <summary>
        /// Zen processors by their CPUID signature; any other signature is Unknown.
        /// </summary>
        public static void ToCodeName(uint signature, out AmdCodeNames codeName)
        {
            switch (signature & 0x0FFF0FFF)
            {
                case 0x00800F11:
                    codeName = AmdCodeNames.Summit_Ridge;
                    break;
                case 0x00800F12:
                    codeName = AmdCodeNames.Naples;
                    break;
                case 0x00800F10:
                    codeName = AmdCodeNames.Whitehaven;
                    break;
                default:
                    codeName = AmdCodeNames.Unknown;
                    break;
            }
        }
    }
}
