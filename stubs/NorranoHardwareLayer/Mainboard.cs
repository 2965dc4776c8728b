// Stand-in for the maker's board-information library: the board group number of the simulated
// machine, and the platform it names.
using Norrano.Simulation;

namespace Norrano.SystemInformation.Mainboard
{
    /// <summary>
    /// A platform ID is the group's major number (bits 28 to 31) times 0x10000 plus its minor
    /// number (bits 16 to 27).
    /// </summary>
    public enum MotherboardPlatformIDs
    {
        None = 0,
        AMD_Ryzen_Threadripper_2 = 0x10000,
        Start_Of_DDR5 = 0x80000,
        AMD_Ryzen_Threadripper_3 = 0x90000,
        Intel_Xeon_W790 = 0xA0000,
        Intel_Xeon_W790_AI_Top = 0xA0001,
    }

    public class MotherboardGroupNumber
    {
        public static MotherboardGroupNumber Instance { get; } = new MotherboardGroupNumber();

        public void GetGroupNumber(out ulong groupNumber)
        {
            groupNumber = SimulatedMachine.Current.Group;
        }
    }

    public static class MotherboardGroupConverter
    {
        public static void To(ulong groupNumber, out MotherboardPlatformIDs platformId)
        {
            To(groupNumber, out int platformNumber);
            platformId = (MotherboardPlatformIDs)platformNumber;
        }

        public static void To(ulong groupNumber, out int platformNumber)
        {
            platformNumber = (int)((((groupNumber >> 28) & 0xF) << 16) | ((groupNumber >> 16) & 0xFFF));
        }
    }
}
