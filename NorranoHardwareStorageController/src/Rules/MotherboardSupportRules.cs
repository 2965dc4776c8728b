/*
 * Decides whether the RAID cards can be used on this machine from the CPU vendor, the board's
 * platform group and, on AMD, the CPU code name. Each public method reads the vendor and signature
 * itself, so they can be called in any order. IsSpecialCase only reports whether the board needs
 * extra setup. IsSupport also rejects special-platform boards whose AMD code name is not listed.
 * The to-do output is ScanSMBusSlaveAddress only on the special platform, and None otherwise.
 */
using Norrano.Processor.Amd;
using GSI = Norrano.SystemInformation;

namespace Norrano.Hardware.Storage.Controller.RAID.Rules
{
    /// <summary>
    /// Decides from the processor vendor and the board's platform group whether the cards can be
    /// used and whether extra setup is needed first.
    /// </summary>
    internal static class MotherboardSupportRules
    {
        #region Public Functions

        /// <summary>
        /// True only for an AMD CPU on a board that maps to the special platform; Intel and other
        /// vendors give false with None.
        /// </summary>
        public static bool IsSpecialCase(
            out RAIDCardToDoTypes pToDoItem)
        {
            bool checkResult = false;
            Processor.ProcessorVendors cpuVendor = 0;
            uint cpuSignature = 0;

            pToDoItem = RAIDCardToDoTypes.None;

            Processor.ProcessorInterpretor.GetManuature(out cpuVendor, out cpuSignature);

            switch (cpuVendor)
            {
                case Processor.ProcessorVendors.AMD:
                    {
                        checkResult = CheckSpecialCase4AMDPlatform(cpuSignature, out pToDoItem);
                        break;
                    }

                default:
                    {
                        checkResult = false;
                        break;
                    }
            }

            return checkResult;
        }

        /// <summary>
        /// Example: an AMD Naples CPU on the special platform gives true with
        /// ScanSMBusSlaveAddress, and another code name on that platform gives false with None. An
        /// AMD CPU on any other board gives true with None, Intel always gives true, and other
        /// vendors give false.
        /// </summary>
        public static bool IsSupport(
            out RAIDCardToDoTypes pToDoItem)
        {
            bool checkResult = false;
            Processor.ProcessorVendors cpuVendor = 0;
            uint cpuSignature = 0;

            pToDoItem = RAIDCardToDoTypes.None;

            Processor.ProcessorInterpretor.GetManuature(out cpuVendor, out cpuSignature);

            switch (cpuVendor)
            {
                case Processor.ProcessorVendors.AMD:
                    {
                        checkResult = CheckSpecialCase4AMDPlatform(
                            cpuSignature,
                            out pToDoItem);

                        if (checkResult == true)
                        {
                            checkResult = CheckCpuSupport4AMDPlatform(
                                cpuSignature);

                            // Clears the to-do so that a rejected CPU does not ask the caller to
                            // scan the SMBus.
                            if (checkResult == false)
                            {
                                pToDoItem = RAIDCardToDoTypes.None;
                            }
                        }
                        else
                        {
                            // A board outside the special platform, including one whose group
                            // number is 0, counts as supported and needs no setup.
                            checkResult = true;
                        }

                        break;
                    }

                case Processor.ProcessorVendors.Intel:
                    {
                        checkResult = true;
                        break;
                    }

                default:
                    {
                        checkResult = false;
                        break;
                    }
            }

            return checkResult;
        }

        #endregion

        private static bool CheckSpecialCase4AMDPlatform(
            uint cpuSignature,
            out RAIDCardToDoTypes pToDoItem)
        {
            bool result = false;
            ulong motherboardGroupNumber = 0;
            GSI.Mainboard.MotherboardPlatformIDs motherboardPlatformID = 0;

            pToDoItem = RAIDCardToDoTypes.None;

            GSI.Mainboard.MotherboardGroupNumber.Instance.GetGroupNumber(out motherboardGroupNumber);
            // A group number of 0 returns false without converting it, so such a board is never
            // the special case.
            if (motherboardGroupNumber == 0)
            {
                return result;
            }

            GSI.Mainboard.MotherboardGroupConverter.To(
                motherboardGroupNumber,
                out motherboardPlatformID);

            if ((int)motherboardPlatformID == 65540)
            {
                result = true;
                // Only this platform asks the caller to scan the SMBus for the slave address.
                pToDoItem = RAIDCardToDoTypes.ScanSMBusSlaveAddress;
            }

            return result;
        }

        /// <summary>
        /// Only the three listed code names pass, and any other code name, including an unknown
        /// one, returns false.
        /// </summary>
        private static bool CheckCpuSupport4AMDPlatform(
            uint cpuSignature)
        {
            bool result = false;
            AmdCodeNames cpuCodeName = 0;

            AmdCPUParser.ToCodeName(cpuSignature, out cpuCodeName);

            switch (cpuCodeName)
            {
                case AmdCodeNames.Summit_Ridge:
                case AmdCodeNames.Whitehaven:
                case AmdCodeNames.Naples:
                    {
                        result = true;
                        break;
                    }
            }

            return result;
        }
    }
}
