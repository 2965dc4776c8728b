/*
 * Writes one line through LogHelper and finds it in logs/StorageManager.log beside the test
 * assembly; the GUID keeps lines from earlier runs from matching.
 */
using System;
using System.IO;
using Norrano.Hardware.Storage.Controller.RAID.Metadata.Log;
using Xunit;

namespace NorranoRaid.Tests
{
    public class LogTests
    {
        [Fact]
        public void ALineWrittenThroughLogHelperReachesTheLogFile()
        {
            string line = "scan started " + Guid.NewGuid();

            LogHelper.WriteLog(line);

            Assert.Contains(line, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs", "StorageManager.log")));
        }
    }
}
