using System;

namespace Norrano.Hardware.Storage.Controller.RAID
{
    #region enum | public

    /// <summary>
    /// Defined litarel for M.2 SSD speicifed location.
    /// </summary>
    public enum M2SSDLocations : int
    {
        One = 0,
        Two,
        Three,
        Four
    }


    /// <summary>
    /// Define a RAIDCardFeatureTypes type which can have multiple flags applied to it.
    /// </summary>
    [FlagsAttribute]
    public enum RAIDCardFeatureTypes
    {
        None = 0,
        Configuration = 1,
        Health = 2
    }


    /// <summary>
    /// Define a RAIDCardModels type.
    /// </summary>
    public enum RAIDCardModels
    {
        None = 0,
        /// <summary>
        /// Each nonzero value is a four-byte code whose lowest byte is zero.
        /// </summary>
        GC4XM2HR = 0x50424100,
        GC4XM2G4 = 0x50414100,
        GC4XM2G5 = 0x50454100
    }


    /// <summary>
    /// Enum for RAID Level.
    /// </summary>
    public enum RAIDLevels
    {
        None = 0,
        Stripe = 1,
        Mirror
    }


    /// <summary>
    /// Custom result level for support RAID card.
    /// </summary>
    public enum RAIDProductSupportFlags
    {
        /// <summary>
        /// Support is 0. Every other value is a warning or an error.
        /// </summary>
        Support = 0,
        WarningNotFoundRAIDCard,
        WarningNotFoundSSD,
        WarningPlugInPCIeX8,
        WarningSlvaeAddressConflict,
        WarningOnlySupportOneCard,
        ErrorUnknown
    }


    /// <summary>
    /// RAID driver type: "M", "M+Z OC", "Z OC", "Z Aorus"
    /// </summary>
    public enum RAIDProductTypes
    {
        Undefined = -1,
        Standard = 0,
        Gaming,
        Overclock,
        Aorus
    }

    /// <summary>
    /// Sorted by where the RAID work is done, from the operating system alone to the chipset.
    /// </summary>
    public enum RAIDTypes
    {
        /// <summary>
        /// RAID by Operating System. Not depend on any vendor hardware component.
        /// </summary>
        SoftwareOnly = 0,

        /// <summary>
        /// RAID by Operating System. With some vendor hardware component. 
        /// For example, Intel/AMD's SATAController.
        /// </summary>
        SoftwareHybrid,

        /// <summary>
        /// RAID Controller Card. Devices side may be single/multiple channel with some PCIe to PCIe Bridge.
        /// In fact, they have their own vendor defined device ID. 
        /// Or, they may be the SATA Controller IC or SATA controller IC + IDE ATA Bridge IC.
        /// </summary>
        HardwareControllerCard,

        /// <summary>
        /// RAID by Chipset.
        /// </summary>
        HardwareOnChip,
    }
    #endregion
}
