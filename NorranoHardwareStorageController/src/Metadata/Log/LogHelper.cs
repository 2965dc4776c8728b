using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Norrano.Hardware.Storage.Controller.RAID.Metadata.Log
{
    /// <summary>
    /// The logger's name is also the name of the log4net configuration file beside the program,
    /// which is read once before the first line is written.
    /// </summary>
    public class LogHelper
    {
        public static readonly ILog loginfo = LogManager.GetLogger(
            "log4net-SELTEVIAStorageManager.xml");

        static LogHelper()
        {
            XmlConfigurator.Configure(
                LogManager.GetRepository(typeof(LogHelper).Assembly),
                new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, loginfo.Logger.Name)));
        }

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
