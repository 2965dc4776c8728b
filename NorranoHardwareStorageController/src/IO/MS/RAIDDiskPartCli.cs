using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Norrano.Hardware.Storage.Controller.RAID.IO.MS
{
    /// <summary>
    /// Builds striped volumes over whole disks with diskpart (NORRANO_DISKPART names another
    /// program).
    /// </summary>
    public class RAIDDiskPartCli : RAIDCliBase
    {
        private readonly string m_toolPath = ToolPath(
            "NORRANO_DISKPART",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "diskpart.exe"));

        public override bool IsSupported => File.Exists(m_toolPath);

        /// <summary>
        /// Only a stripe is built; negative numbers are empty positions and are left out. With
        /// cleanDisks each disk is wiped before it becomes dynamic.
        /// </summary>
        public override bool Create(RAIDLevels newLevel, List<int> physicalDiskIndex, out RAIDProcessExitInfo pProcessExitInfo, bool cleanDisks)
        {
            List<int> disks = physicalDiskIndex.Where(d => d >= 0).ToList();
            StringBuilder script = new StringBuilder();

            pProcessExitInfo = null;
            if (newLevel != RAIDLevels.Stripe || disks.Count == 0)
            {
                return false;
            }

            foreach (int disk in disks)
            {
                script.AppendLine(string.Format("select {0} {1}", DiskPartTypes.DISK, disk));
                if (cleanDisks)
                {
                    script.AppendLine("clean");
                }

                script.AppendLine("convert dynamic");
            }

            script.AppendLine(string.Format("create {0} stripe disk={1}", DiskPartTypes.VOLUME, string.Join(",", disks)));

            return RunScript(script.ToString(), out pProcessExitInfo);
        }

        /// <summary>
        /// Wipes the disk, which removes the volume that it belongs to.
        /// </summary>
        public override bool Delete(int physicalDiskIndex, out RAIDProcessExitInfo pProcessExitInfo)
        {
            string script = string.Format("select {0} {1}{2}clean{2}", DiskPartTypes.DISK, physicalDiskIndex, Environment.NewLine);

            return RunScript(script, out pProcessExitInfo);
        }

        private bool RunScript(string script, out RAIDProcessExitInfo pProcessExitInfo)
        {
            string scriptPath = Path.GetTempFileName();

            try
            {
                File.WriteAllText(scriptPath, script);
                return Run(m_toolPath, string.Format("/s \"{0}\"", scriptPath), out pProcessExitInfo);
            }
            finally
            {
                File.Delete(scriptPath);
            }
        }
    }
}
