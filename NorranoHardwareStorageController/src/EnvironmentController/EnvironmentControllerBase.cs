using System.Collections.Generic;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    /// <summary>
    /// An environment controller on a RAID card, reached at one bus address (IoPort).
    /// </summary>
    public abstract class EnvironmentControllerBase
    {
        public virtual EnvironmentControllerVendors Vendor { get; set; }

        public virtual bool IsSupported { get; protected set; }

        /// <summary>
        /// Four bytes, the first byte received the most significant.
        /// </summary>
        public virtual uint FirmwareVersion { get; protected set; }

        public virtual uint IoPort { get; set; }

        /// <summary>
        /// Name of the system-wide mutex that serialises the bus transfers; empty for none.
        /// </summary>
        public virtual string MutexName { get; set; }

        public abstract bool ReadHardwareMonitor(ref List<RAIDSensorData> pCurrentRAIDSensorDatas);

        public abstract bool ReadFanProfile(out RAIDFanProfileTypes pCurrentRAIDFanProfileType);

        public abstract bool WriteFanProfile(RAIDFanProfileTypes newRAIDFanProfileType);

        public abstract bool WriteFanDebugDuty(byte newFanDebugDuty);
    }
}
