/*
 * Pairs a slave address with the RAID card model found there, with copying and member-wise
 * equality.
 */
using System;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    /// <summary>
    /// Environment controller port information
    /// </summary>
    internal class EnvironmentControllerPortInfo : IEquatable<EnvironmentControllerPortInfo>
    {
        /// <summary>
        /// Defaults to address 0 and model None.
        /// </summary>
        public EnvironmentControllerPortInfo()
            : this(0, RAIDCardModels.None)
        {
        }

        public EnvironmentControllerPortInfo(UInt32 smbusSlaveAddress,
                                             RAIDCardModels raidCardModel)
        {
            SlaveAddress = smbusSlaveAddress;
            Model = raidCardModel;
        }

        public UInt32 SlaveAddress { get; set; }

        public RAIDCardModels Model { get; set; }

        /// <summary>
        /// Returns a new instance with the same address and model, typed as object.
        /// </summary>
        public object Clone()
        {
            return new EnvironmentControllerPortInfo()
            {
                SlaveAddress = this.SlaveAddress,
                Model = this.Model,
            };
        }

        /// <summary>
        /// Two instances are equal only when both address and model match. The other instance must
        /// be non-null, since its properties are read directly.
        /// </summary>
        public bool Equals(EnvironmentControllerPortInfo other)
        {
            bool bRet = false;

            // SlaveAddress
            if (this.SlaveAddress != other.SlaveAddress)
            {
                return bRet;
            }

            // Model
            if (this.Model != other.Model)
            {
                return bRet;
            }

            bRet = true;

            return bRet;
        }
    }
}
