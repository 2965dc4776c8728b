using System;
using log4net;

namespace Norrano.Hardware.Storage.Controller.RAID.Metadata.Log
{
    /// <summary>
    /// The logger is looked up by this name, so the log4net configuration must define a logger with
    /// the same name for any output to appear.
    /// </summary>
    public class LogHelper
    {
        public static readonly ILog loginfo = LogManager.GetLogger(
            "log4net-SELTEVIAStorageManager.xml");

        public static void WriteLog(
            string info)
        {
            if (loginfo.IsInfoEnabled == true)
            {
                loginfo.Info(info);
            }
        }

        /// <summary>
        /// Writes at error level along with the exception. The message is dropped when error
        /// logging is off.
        /// </summary>
        public static void WriteLog(
            string info,
            Exception ex)
        {
            if (loginfo.IsErrorEnabled == true)
            {
                loginfo.Error(info, ex);
            }
        }
    }
}
