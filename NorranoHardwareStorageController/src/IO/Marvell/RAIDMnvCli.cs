using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Norrano.Hardware.Storage.Controller.RAID.IO.Marvell
{
    /// <summary>
    /// A host adapter that mnv_cli reports: its PCI vendor and device ("1b4b:2241") and the ID of
    /// its NVMe controller.
    /// </summary>
    public class InfoHbaItem
    {
        public string Device { get; set; }

        public uint NVMe_Controller_ID { get; set; }
    }

    public class InfoPhysicalDisk
    {
        public string PD_ID { get; set; }

        public string Model { get; set; }

        public ulong Size { get; set; }

        /// <summary>
        /// The M.2 position on the card, counted from 0.
        /// </summary>
        public int Port { get; set; }
    }

    public class InfoPdSummary
    {
        public InfoPdSummary()
        {
            infoPD = new List<InfoPhysicalDisk>();
        }

        public List<InfoPhysicalDisk> infoPD { get; set; }

        /// <summary>
        /// Copies every disk record, so changing the copy leaves the original alone.
        /// </summary>
        public object Clone()
        {
            return new InfoPdSummary()
            {
                infoPD = infoPD.Select(pd => new InfoPhysicalDisk() { PD_ID = pd.PD_ID, Model = pd.Model, Size = pd.Size, Port = pd.Port }).ToList()
            };
        }
    }

    /// <summary>
    /// Runs the Marvell command-line tool, mnv_cli beside the program unless NORRANO_MNVCLI names
    /// another, and reads what it prints: records of "Name: value" lines split by blank lines.
    /// </summary>
    public class RAIDMnvCli
    {
        private static RAIDMnvCli m_instance;

        private readonly string m_toolPath = RAIDCliBase.ToolPath(
            "NORRANO_MNVCLI",
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mnv_cli.exe"));

        public static RAIDMnvCli Instance => m_instance ?? (m_instance = new RAIDMnvCli());

        public bool IsSupported => File.Exists(m_toolPath);

        public int GetNVMeControllerAmount()
        {
            return Query(string.Format("{0} -o hba", MnvCliTypes.info)).Count;
        }

        /// <summary>
        /// Clears the list first and takes at most nvmeControllerAmount records. A record with no
        /// parsable "NVMe Controller ID" throws FormatException. Returns false when nothing was
        /// read.
        /// </summary>
        public bool GetNvmeHbaInfo(int nvmeControllerAmount, ref List<InfoHbaItem> pHbaInfo)
        {
            pHbaInfo.Clear();
            foreach (Dictionary<string, string> record in Query(string.Format("{0} -o hba", MnvCliTypes.info)).Take(nvmeControllerAmount))
            {
                pHbaInfo.Add(new InfoHbaItem()
                {
                    Device = Field(record, "Device"),
                    NVMe_Controller_ID = uint.Parse(Field(record, "NVMe Controller ID"), CultureInfo.InvariantCulture)
                });
            }

            return pHbaInfo.Count > 0;
        }

        /// <summary>
        /// Each record is one disk. A missing or unparsable Size or Port throws FormatException.
        /// pPdSummary is never null, only empty when the tool fails or prints nothing.
        /// </summary>
        public bool GetNvmeInfo(int nvmeControllerID, out InfoPdSummary pPdSummary)
        {
            List<Dictionary<string, string>> records = Query(string.Format("{0} -o pd -i {1}", MnvCliTypes.info, nvmeControllerID));

            pPdSummary = new InfoPdSummary();
            foreach (Dictionary<string, string> record in records)
            {
                pPdSummary.infoPD.Add(new InfoPhysicalDisk()
                {
                    PD_ID = Field(record, "PD ID"),
                    Model = Field(record, "Model"),
                    Size = ulong.Parse(Field(record, "Size"), CultureInfo.InvariantCulture),
                    Port = int.Parse(Field(record, "Port"), CultureInfo.InvariantCulture)
                });
            }

            return records.Count > 0;
        }

        /// <summary>
        /// The temperature in degrees Celsius from the drive's SMART page; 0 when it cannot be
        /// read.
        /// </summary>
        public bool GetNvmeTemp(int nvmeControllerID, int physicalDiskID, out int pTemperature)
        {
            List<Dictionary<string, string>> records = Query(string.Format("{0} -p {1} -i {2}", MnvCliTypes.smart, physicalDiskID, nvmeControllerID));

            pTemperature = 0;
            // Only the first record is read, and only the first word of its value: "38 C" gives
            // 38. A failed TryParse leaves pTemperature at 0.
            return records.Count > 0 &&
                int.TryParse(Field(records[0], "Temperature").Split(' ')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out pTemperature);
        }

        /// <summary>
        /// "1b4b:2241" becomes "PCI\VEN_1b4b&amp;DEV_2241", the hardware ID of the adapter.
        /// </summary>
        public static string ToPciString(string device)
        {
            // Null counts as empty. Anything without exactly one colon gives an empty string.
            string[] ids = (device ?? string.Empty).Split(':');

            return (ids.Length == 2) ? string.Format("PCI\\VEN_{0}&DEV_{1}", ids[0], ids[1]) : string.Empty;
        }

        /// <summary>
        /// One entry a position on the card: the index of the disk on that position, or -1.
        /// </summary>
        public static void GenerateP2LTable(int positionCount, List<InfoPhysicalDisk> physicalDisks, ref List<int> pTable)
        {
            pTable.Clear();
            for (int position = 0; position < positionCount; position++)
            {
                // With positionCount 4 and disks on ports 2 and 0, in that order, the table is [1,
                // -1, 0, -1]. When two disks share a port, the first one wins.
                pTable.Add(physicalDisks.FindIndex(pd => pd.Port == position));
            }
        }

        private static string Field(Dictionary<string, string> record, string name)
        {
            // An absent field gives an empty string, which the Parse calls reject.
            return record.TryGetValue(name, out string value) ? value : string.Empty;
        }

        private List<Dictionary<string, string>> Query(string arguments)
        {
            List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
            Dictionary<string, string> record = null;

            RAIDCliBase.Run(m_toolPath, arguments, out RAIDProcessExitInfo exitInfo);
            // A non-zero exit yields no records at all, never part of the output.
            if (exitInfo.ExitCode != 0)
            {
                return records;
            }

            // Trim also removes the '\r' that CRLF output leaves after splitting on '\n'.
            foreach (string line in exitInfo.Message.Split('\n').Select(l => l.Trim()))
            {
                // Any line without a colon, a blank one or a heading alike, ends the current
                // record, and the next field line starts a new one.
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    record = null;
                    continue;
                }

                if (record == null)
                {
                    record = new Dictionary<string, string>();
                    records.Add(record);
                }

                // Split at the first colon only, so "Device: 1b4b:2241" keeps "1b4b:2241" whole. A
                // name repeated within one record keeps its last value.
                record[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            return records;
        }
    }
}
