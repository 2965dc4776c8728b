namespace Norrano.Hardware.Storage.Controller.RAID.IO
{
    /// <summary>
    /// What a toolkit process reported when it ended: its exit code and the text it printed.
    /// </summary>
    public class RAIDProcessExitInfo
    {
        public int ExitCode { get; set; }

        public string Message { get; set; }
    }
}
