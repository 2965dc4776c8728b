/*
 * Groups CPU identifiers, part-number strings and PCI bridge records; the constructor creates each
 * list empty so callers can Add without a null check.
 */
using System.Collections.Generic;

namespace Norrano.Hardware.Storage.Controller.RAID.Metadata.Hardware
{
    public class RAIDCardGroup
    {
        public RAIDCardGroup()
        {
            this.CPUIDs = new List<ulong>();
            this.PartNumbers = new List<string>();
            this.PciBridgeInfos = new List<PciBridgeInfo>();
        }

        public List<ulong> CPUIDs { get; set; }

        public List<string> PartNumbers { get; set; }

        public List<PciBridgeInfo> PciBridgeInfos { get; set; }
    }
}
