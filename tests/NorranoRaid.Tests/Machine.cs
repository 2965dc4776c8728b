/*
 * Gives every test the same entry points. Use loads a machine file into SimulatedMachine.Current
 * and the environment, Scan lists cards as the program does, and Run waits for a BackgroundWorker
 * to finish. Parallel test runs are turned off because all tests share that static machine and the
 * process environment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Norrano.ComputerSystemHardware.Logic.BusSwitch.ITE;
using Norrano.ComputerSystemHardware.Logic.BusSwitch.Nuvoton;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.IO.Marvell;
using Norrano.Hardware.Storage.Controller.RAID.Workers;
using Norrano.Simulation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorranoRaid.Tests
{
    /// <summary>
    /// Puts a simulated machine in place, for this process and for the tools it starts, and drops
    /// the singletons that keep the machine they first met.
    /// </summary>
    internal static class Machine
    {
        public static void Use(string file, Action<XElement> change = null)
        {
            XElement root = XElement.Load(Path.Combine(AppContext.BaseDirectory, file));
            // Every call writes the same temp file, so one test's changes last only until the next
            // Use.
            string path = Path.Combine(Path.GetTempPath(), "norrano-test-machine.xml");

            change?.Invoke(root);
            root.Save(path);
            Environment.SetEnvironmentVariable("NORRANO_MACHINE", path);
            Environment.SetEnvironmentVariable("NORRANO_DISKPART", Path.Combine(AppContext.BaseDirectory, "diskpart"));
            Environment.SetEnvironmentVariable("NORRANO_MNVCLI", Path.Combine(AppContext.BaseDirectory, "mnv_cli"));
            // Setting Current directly replaces a machine cached by an earlier test.
            SimulatedMachine.Current = SimulatedMachine.Read(path);

            Type library = typeof(RAIDMnvCli);
            // Two of these types are found by name. A renamed type, or a field not called
            // m_instance, makes GetType or GetField return null, and then this loop throws.
            foreach (Type type in new[] { library, typeof(NuI2CBusSwitch), typeof(IteI2CBusSwitch),
                library.Assembly.GetType("Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.EnvironmentControllerDetector"),
                library.Assembly.GetType("Norrano.Hardware.Storage.Controller.RAID.EnvironmentController.SerialBusPick") })
            {
                type.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>
        /// Scans as the program does, through ScanRAIDCardBackgroundWorker.
        /// </summary>
        public static List<RAIDCardBase> Scan()
        {
            // Reading Result throws when the scan worker set Error.
            return (List<RAIDCardBase>)Run(new ScanRAIDCardBackgroundWorker(), null).Result;
        }

        public static RunWorkerCompletedEventArgs Run(BackgroundWorker worker, object argument)
        {
            RunWorkerCompletedEventArgs completed = null;
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                // The handler is attached before the start so the completion cannot be missed;
                // Wait then blocks until it has run.
                worker.RunWorkerCompleted += (sender, e) => { completed = e; done.Set(); };
                worker.RunWorkerAsync(argument);
                done.Wait();
            }

            return completed;
        }
    }
}
