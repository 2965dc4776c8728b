/*
 * Gives the program access to an I2C-connected environment controller, reading its temperature and
 * fan sensors, reading and writing its fan profile, and setting a fan duty cycle. The constructor
 * detects the CPU vendor, builds an Intel or AMD I2C controller for the bus found by
 * EnvironmentControllerDetector, and then reads the firmware version. Each public operation is
 * gated by IsSupported and a non-zero IoPort, and sends one command ID from ITECommandIDs with a
 * fixed data length to the slave address kept in IoPort. When MutexName has text, a named system
 * mutex is held around the transfer so other users of that name are serialized, and failures come
 * back as false rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C.Amd;
using Norrano.ComputerSystemHardware.PCI.BusProtocol.I2C.Intel;
using Norrano.Processor;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE
{
    /// <summary>
    /// Each instance talks to one slave address, and every transfer goes through m_i2cManager,
    /// which stays null when no I2C controller could be built.
    /// </summary>
    public class ITEEnvironmentControllerViaI2C : EnvironmentControllerBase
    {
        /// <summary>
        /// This is an instance for i2c helper function. It will provide to help readfn/writefn functions.
        /// </summary>
        private II2cController m_i2cManager = null;
        /// <summary>
        /// Constructor. It may perform some i2c helper function to discovery device vendor and some information base on device vendor.
        /// </summary>
        /// <param name="deviceSlaveAddress">slave address for i2c communication</param>
        public ITEEnvironmentControllerViaI2C(UInt32 deviceSlaveAddress)
        {
            UInt32 currentFirmwareVersion = 0;
            ProcessorVendors cpuVendor = ProcessorVendors.None;
            this.m_i2cManager = null;
            // The mutex name starts empty, so the transfer methods take no mutex unless MutexName
            // is given text later.
            this.MutexName = String.Empty;

            // A zero address returns at once, before IoPort, Vendor and FirmwareVersion are
            // assigned and without building an I2C controller, so IsSupported keeps whatever value
            // it already has.
            if (deviceSlaveAddress == 0)
            {
                return;
            }

            this.IoPort = deviceSlaveAddress;
            this.Vendor = EnvironmentControllerVendors.None;
            this.FirmwareVersion = 0;

            // The CPU vendor decides which I2C controller class InitObject builds; when it is
            // None, m_i2cManager stays null.
            EnvironmentControllerDetector.GetCPUVendor(out cpuVendor);
            this.InitObject(cpuVendor, out this.m_i2cManager);

            if (this.m_i2cManager != null)
            {
                // IsSupported must be set before RetrieveFirmwareVersion runs, because that method
                // returns false at once when the object is not supported.
                this.IsSupported = true;
                this.Vendor = EnvironmentControllerVendors.ITE;
                // On a failed read the out value is 0, so FirmwareVersion stays 0.
                this.RetrieveFirmwareVersion(out currentFirmwareVersion);
                this.FirmwareVersion = currentFirmwareVersion;
            }
        }


        #region overrides
        /// <summary>
        /// Reads 14 bytes with the HardwareMonitor command and turns them into sensor entries
        /// through ITERawConverter.To. Returns true only when the transfer succeeds and at least
        /// one entry is produced.
        /// </summary>
        public override bool ReadHardwareMonitor(ref List<RAIDSensorData> pCurrentRAIDSensorDatas)
        {
            bool result = false;
            UInt32 source_cmd_id = 0;
            I2CBulkDataParameter source_cmd_param = null;
            List<byte> raw_data = null;
            bool controller_object_initial_own = false;
            Mutex controller_object = null;
            

            if (pCurrentRAIDSensorDatas == null)
            {
                return result;
            }

            // The caller's list is emptied before the support checks, so every failed call leaves
            // it empty rather than holding stale readings.
            if (pCurrentRAIDSensorDatas.Count > 0)
            {
                pCurrentRAIDSensorDatas.Clear();
            }

            if (!this.IsSupported)
            {
                return result;
            }

            if (this.IoPort == 0)
            {
                return result;
            }


           
            try
            {
                // A named mutex is used only when MutexName has text.
                if (!String.IsNullOrEmpty(this.MutexName) || !String.IsNullOrWhiteSpace(this.MutexName))
                {
                    // With initiallyOwned true, the calling thread owns the mutex only if the out
                    // flag reports it was newly created; if the named mutex already existed, the
                    // thread must wait for it.
                    controller_object = new Mutex(true, this.MutexName, out controller_object_initial_own);
                    if (!controller_object_initial_own)
                    {
                        controller_object.WaitOne();
                    }
                }


                source_cmd_id = (UInt32)ITECommandIDs.HardwareMonitor;

                // The request asks for 14 data bytes; ITERawConverter.To uses indices 1 to 13 of
                // the reply.
                I2CBulkDataParameter.ToParameter(this.IoPort, source_cmd_id, 14, out source_cmd_param);
                raw_data = new List<byte>();
                result = (this.m_i2cManager.Read(source_cmd_param, ref raw_data) == I2CTransferStatus.Ok);
                if (result)
                {
                    ITERawConverter.To(raw_data, ref pCurrentRAIDSensorDatas);
                    // A reply that yields no temperature or fan entries counts as a failure.
                    result = (pCurrentRAIDSensorDatas.Count > 0);

                }

            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                // Releasing and disposing in finally frees the mutex after both success and
                // exception paths.
                if (controller_object != null)
                {
                    controller_object.ReleaseMutex();
                    controller_object.Dispose();
                }
            }

            return result;
        }


        /// <summary>
        /// Reads a single byte with the FanReadMode command and maps it onto RAIDFanProfileTypes.
        /// </summary>
        public override bool ReadFanProfile(out RAIDFanProfileTypes pCurrentRAIDFanProfileType)
        {
            bool result = false;
            byte raw_data_fan_profile = 0;
            UInt32 source_cmd_id = 0;
            I2CBulkDataParameter source_cmd_param = null;
            List<byte> raw_data = null;
            bool controller_object_initial_own = false;
            Mutex controller_object = null;

            // The out value is set to None first, so any early return or failure reports None.
            pCurrentRAIDFanProfileType = RAIDFanProfileTypes.None;

            if (!this.IsSupported)
            {
                return result;
            }

            if (this.IoPort == 0)
            {
                return result;
            }


            try
            {
                if (!String.IsNullOrEmpty(this.MutexName) || !String.IsNullOrWhiteSpace(this.MutexName))
                {
                    controller_object = new Mutex(true, this.MutexName, out controller_object_initial_own);
                    if (!controller_object_initial_own)
                    {
                        controller_object.WaitOne();
                    }
                }


                source_cmd_id = (UInt32)ITECommandIDs.FanReadMode;

                I2CBulkDataParameter.ToParameter(this.IoPort, source_cmd_id, 1, out source_cmd_param);
                raw_data = new List<byte>();

                if (this.m_i2cManager.Read(source_cmd_param, ref raw_data) == I2CTransferStatus.Ok)
                {
                    if (raw_data.Count > 0)
                    {
                        result = true;
                        raw_data_fan_profile = raw_data[0];
                        // The byte is cast directly: for example, a reply of 2 becomes Balanced
                        // and 3 becomes Performance.
                        pCurrentRAIDFanProfileType = (RAIDFanProfileTypes)raw_data_fan_profile;
                    }
                }

            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                if (controller_object != null)
                {
                    controller_object.ReleaseMutex();
                    controller_object.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one data byte with the FanWriteMode command and returns whether the transfer
        /// reported Ok.
        /// </summary>
        public override bool WriteFanProfile(RAIDFanProfileTypes newRAIDFanProfileType)
        {
            bool result = false;
            byte raw_data_fan_profile = 0;
            UInt32 source_cmd_id = 0;
            I2CBulkDataParameter source_cmd_param = null;
            List<byte> raw_data = null;
            bool controller_object_initial_own = false;
            Mutex controller_object = null;


            if (!this.IsSupported)
            {
                return result;
            }

            if (this.IoPort == 0)
            {
                return result;
            }


            try
            {
                if (!String.IsNullOrEmpty(this.MutexName) || !String.IsNullOrWhiteSpace(this.MutexName))
                {
                    controller_object = new Mutex(true, this.MutexName, out controller_object_initial_own);
                    if (!controller_object_initial_own)
                    {
                        controller_object.WaitOne();
                    }
                }



                // The enum value becomes the data byte: Silent is sent as 1, Performance as 3.
                raw_data_fan_profile = (byte)newRAIDFanProfileType;
                source_cmd_id = (UInt32)ITECommandIDs.FanWriteMode;

                I2CBulkDataParameter.ToParameter(this.IoPort, source_cmd_id, 1, out source_cmd_param);
                raw_data = new List<byte>();
                raw_data.Add(raw_data_fan_profile);


                result = (this.m_i2cManager.Write(source_cmd_param, raw_data) == I2CTransferStatus.Ok);

            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                if (controller_object != null)
                {
                    controller_object.ReleaseMutex();
                    controller_object.Dispose();
                }
            }

            return result;
        }


        /// <summary>
        /// Sends one data byte with the FanDebugDutyCycle command.
        /// </summary>
        public override bool WriteFanDebugDuty(byte newFanDebugDuty)
        {
            bool result = false;
            UInt32 source_cmd_id = 0;
            I2CBulkDataParameter source_cmd_param = null;
            List<byte> raw_data = null;
            bool controller_object_initial_own = false;
            Mutex controller_object = null;

            if (!this.IsSupported)
            {
                return result;
            }

            if (this.IoPort == 0)
            {
                return result;
            }


            try
            {
                if (!String.IsNullOrEmpty(this.MutexName) || !String.IsNullOrWhiteSpace(this.MutexName))
                {
                    controller_object = new Mutex(true, this.MutexName, out controller_object_initial_own);
                    if (!controller_object_initial_own)
                    {
                        controller_object.WaitOne();
                    }
                }


                source_cmd_id = (UInt32)ITECommandIDs.FanDebugDutyCycle;

                I2CBulkDataParameter.ToParameter(this.IoPort, source_cmd_id, 1, out source_cmd_param);
                raw_data = new List<byte>();
                // The duty value is passed through unchanged, with no scaling or range check here.
                raw_data.Add(newFanDebugDuty);


                result = (this.m_i2cManager.Write(source_cmd_param, raw_data) == I2CTransferStatus.Ok);

            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                if (controller_object != null)
                {
                    controller_object.ReleaseMutex();
                    controller_object.Dispose();
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Reads two bytes with the ChipID command. Unlike the other transfers, it takes no mutex
        /// and has no try block, so an exception from the controller reaches the caller.
        /// </summary>
        protected bool RetrieveChipId(out UInt16 chipID)
        {
            bool result = false;
            UInt32 source_cmd_id = 0;
            I2CBulkDataParameter source_cmd_param = null;
            List<byte> raw_data = null;


            chipID = 0;


            if (!this.IsSupported)
            {
                return result;
            }

            if (this.IoPort == 0)
            {
                return result;
            }



            source_cmd_id = (UInt32)ITECommandIDs.ChipID;



            I2CBulkDataParameter.ToParameter(this.IoPort, source_cmd_id, 2, out source_cmd_param);
            raw_data = new List<byte>();
            result = (this.m_i2cManager.Read(source_cmd_param, ref raw_data) == I2CTransferStatus.Ok);

            byte[] for_convert;
            for_convert = raw_data.ToArray();
            // The reply is treated as most significant byte first: on a little-endian machine,
            // received bytes 0x12, 0x34 are reversed to 0x34, 0x12, and BitConverter then yields
            // 0x1234.
            Array.Reverse(for_convert);
            if (for_convert.Length >= 2)
            {
                // With fewer than two bytes chipID stays 0, while result still reflects only the
                // transfer status.
                chipID = BitConverter.ToUInt16(for_convert, 0);
            }

            return result;
        }

        /// <summary>
        /// Reads the firmware version as a 4-byte value with the FirmwareVersion command and
        /// returns it as a UInt32 through the out parameter.
        /// </summary>
        protected bool RetrieveFirmwareVersion(out UInt32 pCurrentFirmwareVersion)
        {
            bool result = false;
            UInt32 source_cmd_id = 0;
            UInt32 data_size = 0;
            I2CBulkDataParameter source_cmd_param = null;
            List<byte> raw_data = null;
            bool controller_object_initial_own = false;
            Mutex controller_object = null;

            pCurrentFirmwareVersion = 0;

            if (!this.IsSupported)
            {
                return result;
            }

            if (this.IoPort == 0)
            {
                return result;
            }


            try
            {
                if (!String.IsNullOrEmpty(this.MutexName) || !String.IsNullOrWhiteSpace(this.MutexName))
                {
                    controller_object = new Mutex(true, this.MutexName, out controller_object_initial_own);
                    if (!controller_object_initial_own)
                    {
                        controller_object.WaitOne();
                    }
                }

                source_cmd_id = (UInt32)ITECommandIDs.FirmwareVersion;
                // Four bytes are requested, which matches the four bytes later packed into the
                // UInt32.
                data_size = 4;

                I2CBulkDataParameter.ToParameter(this.IoPort, source_cmd_id, data_size, out source_cmd_param);
                raw_data = new List<byte>();
                result = (this.m_i2cManager.Read(source_cmd_param, ref raw_data) == I2CTransferStatus.Ok);

            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                if (controller_object != null)
                {
                    controller_object.ReleaseMutex();
                    controller_object.Dispose();
                }
            }
            
            // This runs after the mutex is released. A failed transfer, or a reply shorter than 4
            // bytes or longer than 16, is rejected.
            if (!result || raw_data == null || raw_data.Count > 16 || raw_data.Count < 4)
            {
                result = false;
                return result;
            }
            
            byte[] for_convert;
            // Only the first four bytes received form the value, however long the reply.
            for_convert = raw_data.GetRange(0, 4).ToArray();
            // Reversing makes the first byte received the most significant: on a little-endian
            // machine, bytes 0x01, 0x02, 0x03, 0x04 give 0x01020304.
            Array.Reverse(for_convert);
            pCurrentFirmwareVersion = BitConverter.ToUInt32(for_convert, 0);
            result = true;

            return result;
        }


        #region InitObjects function
        /// <summary>
        /// Initial instance for i2c functions. This function may use a singleton object to detect i2c controller information.
        /// </summary>
        /// <param name="cpuVendor">cpu vendor</param>
        /// <param name="destinationObject">instance of i2c functions. It may be null when initial failed.</param>
        private void InitObject(ProcessorVendors cpuVendor, out II2cController destinationObject)
        {

            // The controller location is looked up from the detector singleton before the vendor
            // switch and passed to both vendor-specific builders.
            I2CControllerLocation current_controller_location = I2CControllerLocation.None;
            destinationObject = null;
            EnvironmentControllerDetector detect_controller = EnvironmentControllerDetector.Instance;



            // An unknown CPU vendor leaves destinationObject null, so the constructor does not
            // mark the object supported.
            if (cpuVendor == ProcessorVendors.None)
            {
                return;
            }

            current_controller_location = detect_controller.GetI2CControllerLocationEx(cpuVendor);

            // Only Intel and Amd are handled; any other vendor value leaves destinationObject
            // null.
            switch (cpuVendor)
            {
                case ProcessorVendors.Intel:
                    this.InitIntelObject(current_controller_location, out destinationObject);
                    break;

                case ProcessorVendors.Amd:
                    this.InitAmdObject(current_controller_location, out destinationObject);
                    break;

            }
        }



        /// <summary>
        /// Initial instance for i2c functions for Intel.
        /// </summary>
        /// <param name="sourceI2cLocation">the i2c controller location</param>
        /// <param name="destinationObject">instance of i2c functions. It may be null when initial failed.</param>
        private void InitIntelObject(I2CControllerLocation sourceI2cLocation, out II2cController destinationObject)
        {
            I2CPnPDeviceFinder current_i2c_device = null;
            I2CPnPDeviceSummary controller_summary = null;
            I2CControlSettings control_param = null;

            destinationObject = null;

            // Both builders use the PnP finder singleton to confirm that a device exists at the
            // detected location.
            current_i2c_device = I2CPnPDeviceFinder.Instance;


            if (current_i2c_device == null)
            {
                return;
            }

            current_i2c_device.Read(sourceI2cLocation, out controller_summary);

            // No device summary means no controller at that location, and destinationObject stays
            // null.
            if (controller_summary == null)
            {
                return;
            }


            // Both vendors are set up for 7-bit addressing at standard bus speed. The Intel
            // controller also receives the signed driver location taken from the device summary.
            control_param = new I2CControlSettings()
            {
                AddressingMode = I2CBitAddressingModes._7,
                BusSpeed = I2CBusSpeed.Standard
            };
            //for intel new driver
            destinationObject = new IntelI2cController(sourceI2cLocation, controller_summary.SignedDriver.Location, control_param);
        }

        /// <summary>
        /// Initial instance for i2c functions for Amd.
        /// </summary>
        /// <param name="sourceI2cLocation">the i2c controller location</param>
        /// <param name="destinationObject">instance of i2c functions. It may be null when initial failed.</param>
        private void InitAmdObject(I2CControllerLocation sourceI2cLocation, out II2cController destinationObject)
        {
            I2CPnPDeviceFinder current_i2c_device = null;
            I2CPnPDeviceSummary controller_summary = null;
            I2CControlSettings control_param = null;

            destinationObject = null;

            current_i2c_device = I2CPnPDeviceFinder.Instance;


            if (current_i2c_device == null)
            {
                return;
            }

            current_i2c_device.Read(sourceI2cLocation, out controller_summary);

            if (controller_summary == null)
            {
                return;
            }


            // Here the summary serves only as a presence check; the AMD controller receives just
            // the location and the settings.
            control_param = new I2CControlSettings()
            {
                AddressingMode = I2CBitAddressingModes._7,
                BusSpeed = I2CBusSpeed.Standard
            };

            //for amd  new driver
            destinationObject = new AmdI2cController(sourceI2cLocation, control_param);
        }

        #endregion
    }
}
