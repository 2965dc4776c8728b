/*
 * Holds application preferences as two nested objects: one for the configuration view with a PCIe
 * summary flag, and one for the status view with a numeric interval. The outer constructor creates
 * both, so neither is null on a new instance.
 */
namespace Norrano.Hardware.Storage.Controller.RAID.Metadata.WinApp
{
    public class APPMainPreferences
    {
        public APPMainPreferences()
        {
            this.Config = new UCConfigPreferences();
            this.Status = new UCStatusPreferences();
        }

        public UCConfigPreferences Config { get; set; }

        public UCStatusPreferences Status { get; set; }
    }

    public class UCConfigPreferences
    {
        public UCConfigPreferences()
        {
        }

        public APPBrowsableStates PCIeSummaryFlag { get; set; }
    }

    public class UCStatusPreferences
    {
        public UCStatusPreferences()
        {
        }

        public double Interval { get; set; }
    }
}
