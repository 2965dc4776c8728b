// Scans the RAID cards of the machine (the simulated one of stubs/ here) and prints each card;
// "fan CARD PROFILE" writes a fan profile first, "create CARD" builds a RAID0 on the card's drives.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.IO;
using Norrano.Hardware.Storage.Controller.RAID.Workers;

internal static class Program
{
    private static int Main(string[] args)
    {
        // The stand-in tools are built beside this program; a setting already made wins.
        foreach ((string variable, string tool) in new[] { ("NORRANO_DISKPART", "diskpart"), ("NORRANO_MNVCLI", "mnv_cli") })
        {
            Environment.SetEnvironmentVariable(variable, Environment.GetEnvironmentVariable(variable) ?? Path.Combine(AppContext.BaseDirectory, tool));
        }

        // Result throws when the scan ended with an error, and the cast expects the worker to
        // return the card list.
        List<RAIDCardBase> cards = (List<RAIDCardBase>)Run(new ScanRAIDCardBackgroundWorker(), null).Result;
        // CARD is the index, counted from 0, in scan order. A non-number throws here, and an index
        // out of range throws at the first cards[cardIndex].
        int cardIndex = (args.Length >= 2) ? int.Parse(args[1]) : -1;

        if (args.Length == 3 && args[0] == "fan")
        {
            // With no return after this, "fan" goes on to print every card, so the new profile
            // shows in the output.
            Console.WriteLine("fan profile written: {0}", cards[cardIndex].WriteFanProfile(Enum.Parse<RAIDFanProfileTypes>(args[2])));
        }
        else if (args.Length == 2 && args[0] == "create")
        {
            CreateArrayBackgroundWorker worker = new CreateArrayBackgroundWorker();
            worker.PhysicalDriveNumbers.AddRange(cards[cardIndex].PhysicalDriveNumbers);
            RunWorkerCompletedEventArgs completed = Run(worker, cards[cardIndex]);
            // Result is read only when Error is null, because reading it would throw otherwise. A
            // result of any other type counts as no array built.
            RAIDProcessExitInfo exitInfo = (completed.Error == null) ? completed.Result as RAIDProcessExitInfo : null;
            Console.WriteLine(completed.Error?.Message ?? ((exitInfo == null) ? "the card builds no array" : string.Format("exit code {0}\n{1}", exitInfo.ExitCode, exitInfo.Message)));
            return 0;
        }
        else if (args.Length != 0)
        {
            Console.WriteLine("usage: RaidExample [fan CARD None|Silent|Balanced|Performance | create CARD]");
            return 2;
        }

        Console.WriteLine("{0} card(s), address conflict: {1}", cards.Count, RAIDCardAnalysis.IsEnvironmentControllerAddressConflict(cards));
        for (int i = 0; i < cards.Count; i++)
        {
            Print(i, cards[i]);
        }

        return 0;
    }

    private static void Print(int index, RAIDCardBase card)
    {
        List<RAIDInternalPhysicalDiskSummary> disks = new List<RAIDInternalPhysicalDiskSummary>();
        List<RAIDSensorData> sensors = new List<RAIDSensorData>();

        Console.WriteLine("card {0}: {1} in \"{2}\", controller 0x{3:X2}, firmware {4}",
            index, card.GetType().Name, card.PCIeInfo.Title, card.EnvironmentControllerInfo.SlaveAddress, card.EnvironmentControllerInfo.FirmwareVersion);

        card.ReadPhysicalDiskInfo(ref disks);
        for (int slot = 0; slot < disks.Count; slot++)
        {
            Console.WriteLine("  slot {0}: {1}", slot + 1, disks[slot].Exists ? string.Format("{0}, {1} bytes", disks[slot].Model, disks[slot].Capacity) : "empty");
        }

        card.ReadHardwareMonitor(ref sensors);
        foreach (RAIDSensorData sensor in sensors)
        {
            Console.WriteLine("  {0} ({1}): {2}", sensor.Title, sensor.Type, sensor.Value);
        }

        card.ReadFanProfile(out RAIDFanProfileTypes profile);
        Console.WriteLine("  fan profile: {0}", profile);
    }

    /// <summary>
    /// Runs a worker and waits for its completion.
    /// </summary>
    private static RunWorkerCompletedEventArgs Run(BackgroundWorker worker, object argument)
    {
        RunWorkerCompletedEventArgs completed = null;
        // Waiting here works because a console thread has no synchronization context, so
        // RunWorkerCompleted is raised on a pool thread. On a UI thread this Wait would never end.
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            worker.RunWorkerCompleted += (sender, e) => { completed = e; done.Set(); };
            worker.RunWorkerAsync(argument);
            done.Wait();
        }

        // completed is set before done.Set, so it is not null once Wait returns.
        return completed;
    }
}
