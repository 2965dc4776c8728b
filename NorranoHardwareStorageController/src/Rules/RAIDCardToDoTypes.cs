namespace Norrano.Hardware.Storage.Controller.RAID.Rules {
    /// <summary>
    /// Reserved litarel word for special function.
    /// </summary>
    public enum RAIDCardToDoTypes {
        None = 0,
        /// <summary>
        /// Marks a rule that needs a scan of SMBus slave addresses.
        /// </summary>
        ScanSMBusSlaveAddress
    }
}
