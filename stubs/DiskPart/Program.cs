// Stand-in for Windows' diskpart: runs a script given as "/s file" against the disks of the
// simulated machine. It knows "select disk N", "clean", "convert dynamic" and
// "create volume stripe disk=N,N,...", prints what it did, and ends with exit code 1 at the first
// bad command or disk. It keeps no state between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norrano.Simulation;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 2 || !string.Equals(args[0], "/s", StringComparison.OrdinalIgnoreCase) || !File.Exists(args[1]))
        {
            return Fail("Usage: diskpart /s script");
        }

        SimulatedMachine machine = SimulatedMachine.Current;
        SimulatedDrive selected = null;
        HashSet<int> dynamicDisks = new HashSet<int>();

        foreach (string line in File.ReadAllLines(args[1]).Select(l => l.Trim().ToLowerInvariant()).Where(l => l.Length > 0))
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (words.Length == 3 && words[0] == "select" && words[1] == "disk")
            {
                selected = int.TryParse(words[2], out int number) ? machine.FindDrive(number) : null;
                if (selected == null)
                {
                    return Fail("The disk you specified is not valid.");
                }

                Console.WriteLine("Disk {0} is now the selected disk.", selected.Number);
            }
            else if (line == "clean" || line == "convert dynamic")
            {
                if (selected == null)
                {
                    return Fail("There is no disk selected.");
                }

                if (line == "clean" && selected.IsSystemDisk)
                {
                    return Fail("Clean is not allowed on the disk containing the current boot or system volume.");
                }

                if (line == "convert dynamic")
                {
                    dynamicDisks.Add(selected.Number);
                }

                // Nothing on the drive changes, unlike diskpart, which erases the disk on clean
                // and rewrites its layout on convert dynamic.
                Console.WriteLine(line == "clean" ? "DiskPart succeeded in cleaning the disk." : "DiskPart successfully converted the selected disk to dynamic format.");
            }
            else if (words.Length == 4 && words[0] == "create" && words[1] == "volume" && words[2] == "stripe" && words[3].StartsWith("disk="))
            {
                List<string> disks = words[3].Substring(5).Split(',').ToList();
                if (disks.Count < 2 || disks.Any(d => !int.TryParse(d, out int number) || !dynamicDisks.Contains(number)))
                {
                    return Fail("A stripe needs two or more dynamic disks.");
                }

                Console.WriteLine("DiskPart successfully created the volume.");
            }
            else
            {
                return Fail("The arguments specified for this command are not valid: " + line);
            }
        }

        return 0;
    }

    private static int Fail(string message)
    {
        Console.WriteLine("DiskPart has encountered an error: " + message);
        return 1;
    }
}
