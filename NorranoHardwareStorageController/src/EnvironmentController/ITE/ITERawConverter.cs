/*
 * Converts raw bytes from the environment controller into named sensor entries and a firmware
 * version number into display text. Byte position decides the meaning of each reply byte:
 * positions 1 to 8 and 9 to 11 are temperatures, and positions 12 and 13 together form the fan
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.ITE
{
    public static class ITERawConverter
    {
        /// <summary>
        /// Clears the destination and appends one RAIDSensorData for each recognized position,
        /// skipping index 0 and any index above 13.
        /// </summary>
        public static void To(List<byte> sourceRawDatas, ref List<RAIDSensorData> destinationDatas)
        {
            Int32 source_index = 0;
            byte fan_high_byte = 0;
            byte fan_low_byte = 0;

            if (destinationDatas == null)
            {
                return;
            }

            if (destinationDatas.Count > 0)
            {
                destinationDatas.Clear();
            }

            if (sourceRawDatas.Count == 0)
            {
                return;
            }

            foreach (var item in sourceRawDatas)
            {
                // Each raw byte is also written to the console as it is read.
                Console.WriteLine(item);
                RAIDSensorData new_data = new RAIDSensorData();

                if ((source_index > 0) && (source_index < 9))
                {
                    var new_title = String.Format("T{0}", source_index);
                    new_data.Title = new_title;
                    new_data.Type = RAIDSensorTypes.Temperature;
                    new_data.Value = item;
                }
                else if ((source_index >= 9) && (source_index < 12))
                {
                    // Indices 9, 10 and 11 are named SysTem1, SysTem2 and SysTem3.
                    var new_title = String.Format("SysTem{0}", source_index - 8);
                    new_data.Title = new_title;
                    new_data.Type = RAIDSensorTypes.Temperature;
                    new_data.Value = item;
                }
                else if (source_index == 12)
                {
                    // The high byte is only stored here; no entry is added until the low byte
                    // arrives at index 13.
                    fan_high_byte = item;
                }
                else if (source_index == 13)
                {
                    fan_low_byte = item;
                    new_data.Title = "FAN";
                    new_data.Type = RAIDSensorTypes.Fan;
                    // The two bytes form a big-endian value: high 0x05 and low 0xDC give 1500.
                    Int32 new_value = (fan_high_byte << 8) + fan_low_byte;
                    new_data.Value = new_value;
                }
                else
                {
                    new_data.Title = "";
                    new_data.Type = RAIDSensorTypes.None;

                    new_data.Value = 0;
                }


                // Positions that match no range are marked None and are dropped here.
                if (new_data.Type != RAIDSensorTypes.None)
                {
                    destinationDatas.Add(new_data);
                }

                source_index++;
            }
        }

        /// <summary>
        /// Formats a version value as three ASCII characters followed by two hex digits, leaving
        /// the text empty for 0.
        /// </summary>
        public static void ToFirmwareVersionText(UInt32 sourceFirmwareVersionValue, out String destinationFirmwareVersionText)
        {
            destinationFirmwareVersionText = String.Empty;

            if (sourceFirmwareVersionValue == 0)
            {
                return;
            }

            byte[] for_convert;
            for_convert = BitConverter.GetBytes(sourceFirmwareVersionValue);


            if (for_convert.Count() != 4)
            {
                return;
            }

            // Reversing on a little-endian machine puts the most significant byte first, so
            // 0x4142430A yields the text "ABC0A".
            Array.Reverse(for_convert);

            String firmware_header = String.Empty;
            ASCIIEncoding ascii = new ASCIIEncoding();
            firmware_header = ascii.GetString(for_convert, 0, 1);
            firmware_header += ascii.GetString(for_convert, 1, 1);
            firmware_header += ascii.GetString(for_convert, 2, 1);

            destinationFirmwareVersionText = String.Format("{0}{1:X2}", firmware_header, for_convert[3]);
        }
    }
}
