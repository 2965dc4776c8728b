namespace Norrano.Hardware.Storage.Controller.RAID.IO {
    #region enum

    /// <summary>
    /// Specifies process handler mode for read /write kernel32 function.
    /// </summary>
    public enum RAIDProcessHandleModes {
        /// <summary>
        /// General mode with redirect output and errors.
        /// </summary>
        General = 0,

        /// <summary>
        /// Undocumented mode placed between General and GeneralNoRedirectOutputAndError. Reordering
        /// these members changes their numbers.
        /// </summary>
        GeneralNoRedirectOutput,
        /// <summary>
        /// General mode without redirect output and errors.
        /// </summary>
        GeneralNoRedirectOutputAndError,

        /// <summary>
        /// With redirect event callback mode.
        /// </summary>
        RedirectEvent
    }

    /// <summary>
    /// Vendors whose RAID toolkits this library can drive. None is 0.
    /// </summary>
    public enum RAIDToolkitVendors {
        None,
        Amd,
        Intel,
        Microsoft,
        Marvell,
        Plx,
    }
    #endregion


    namespace MS {
        #region enum

        /// <summary>
        /// Microsoft diskpart.exe usage tag.
        /// </summary>
        public enum DiskPartTypes {
            /// <summary>
            /// The member names match the object keywords of diskpart, so spelling and case matter
            /// when they are turned into text.
            /// </summary>
            None = 0,
            DISK,
            PARTITION,
            VOLUME

        }

        #endregion

    }
    namespace Marvell {
        #region enum

        /// <summary>
        /// Marvell  cli file name mode usage tag.
        /// </summary>
        public enum MnvCliTypes {
            /// <summary>
            /// Lower-case names are kept so that their text form can be used directly as command
            /// words.
            /// </summary>
            None = 0,
            info,
            smart,
            reset,
            help,
            adapter,

        }


        #endregion


    }
}
