/*
 * Extension methods that convert between selection flags and register bytes; converting a byte to
 * flags keeps only the low four bits, which hold the four defined flags.
 */
namespace Norrano.ComputerSystemHardware.Logic.BusSwitch.Nuvoton
{
    internal static class NuI2CBusSwitchConverter
    {
        public static byte To(this BusSelectingChannelTypes sourceValue)
        {
            return (byte)sourceValue;
        }

        public static BusSelectingChannelTypes To(this byte sourceValue)
        {
            return (BusSelectingChannelTypes)(sourceValue & 0x0F);
        }
    }
}
