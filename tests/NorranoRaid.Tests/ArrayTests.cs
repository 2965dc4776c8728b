using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.IO;
using Norrano.Hardware.Storage.Controller.RAID.Workers;
using Xunit;

namespace NorranoRaid.Tests
{
    public class ArrayTests
    {
        /// <summary>
        /// Returns the completion arguments rather than the result, so a caller can check Error
        /// first; reading Result while Error is set would throw.
        /// </summary>
        private static RunWorkerCompletedEventArgs Create(RAIDCardBase card, RAIDLevels level, IEnumerable<int> disks)
        {
            var worker = new CreateArrayBackgroundWorker() { Level = level };
            worker.PhysicalDriveNumbers.AddRange(disks);
            return Machine.Run(worker, card);
        }

        [Fact]
        public void Raid0IsBuiltOnTheSoftwareCardThroughDiskpartAndDeletedAgain()
        {
            Machine.Use("machine.xml");
            RAIDCardBase card = Machine.Scan()[0];

            // Stripes every drive the card reports, then deletes volume 1 again.
            RunWorkerCompletedEventArgs completed = Create(card, RAIDLevels.Stripe, card.PhysicalDriveNumbers);

            Assert.Null(completed.Error);
            var exitInfo = Assert.IsType<RAIDProcessExitInfo>(completed.Result);
            Assert.Equal(0, exitInfo.ExitCode);
            Assert.Contains("successfully created the volume", exitInfo.Message);
            Assert.True(card.Delete(1, out exitInfo));
            Assert.Equal(0, exitInfo.ExitCode);
        }

        [Fact]
        public void DiskpartErrorsComeBackInTheExitInfo()
        {
            Machine.Use("machine.xml");
            RAIDCardBase card = Machine.Scan()[0];

            Assert.False(card.Delete(0, out RAIDProcessExitInfo exitInfo));
            Assert.Equal(1, exitInfo.ExitCode);
            Assert.Contains("not allowed", exitInfo.Message);

            Assert.False(card.Create(RAIDLevels.Stripe, new List<int> { 1, 9 }, out exitInfo));
            Assert.Contains("not valid", exitInfo.Message);

            Environment.SetEnvironmentVariable("NORRANO_DISKPART", "/nonexistent/diskpart.exe");
            Assert.False(Machine.Scan()[0].Create(RAIDLevels.Stripe, new List<int> { 1, 2 }, out exitInfo));
            Assert.Null(exitInfo);
        }

        [Fact]
        public void TheWorkerRefusesOtherLevelsNoCardAndNoDisksAndTheHardwareCardBuildsNothing()
        {
            Machine.Use("machine.xml");
            List<RAIDCardBase> cards = Machine.Scan();

            Assert.IsType<NotSupportedException>(Create(cards[0], RAIDLevels.Mirror, cards[0].PhysicalDriveNumbers).Error);
            Assert.IsType<ArgumentNullException>(Create(null, RAIDLevels.Stripe, new[] { 1 }).Error);
            Assert.IsType<ArgumentNullException>(Create(cards[0], RAIDLevels.Stripe, new int[0]).Error);

            // On the hardware card the worker ends with no error and a null result, which is how
            // building nothing shows.
            RunWorkerCompletedEventArgs hr = Create(cards[1], RAIDLevels.Stripe, cards[1].PhysicalDriveNumbers);
            Assert.Null(hr.Error);
            Assert.Null(hr.Result);
        }
    }
}
