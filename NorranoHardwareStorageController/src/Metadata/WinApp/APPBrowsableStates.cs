namespace Norrano.Hardware.Storage.Controller.RAID.Metadata.WinApp
{
    #region enum
    /// <summary>
    /// XML tag of GD APP v2.0 for control whether some function item shoule be display or not.
    /// 0 - Never (disable)
    /// 1 - Always (always display only)
    /// 2 - Advanced (interative).
    /// </summary>
    public enum APPBrowsableStates
    {
        /// <summary>
        /// The numbers are the values written in the XML tag, as listed in the summary.
        /// </summary>
        Never = 0,
        Always,
        Advanced,
    }
    #endregion
}
