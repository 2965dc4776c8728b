// Stand-in for Marvell's mnv_cli: prints the host adapters of the simulated machine
// ("info -o hba"), the physical disks of one adapter ("info -o pd -i ID") and a disk's temperature
// ("smart -p PD -i ID"), as "Name: value" lines with a blank line after each record. Anything else,
// or an adapter or disk that is not there, ends with exit code 1.
using System;
using System.Linq;
using Norrano.Simulation;

internal static class Program
{
    private static int Main(string[] args)
    {
        SimulatedMachine machine = SimulatedMachine.Current;
        string verb = args.FirstOrDefault();
        string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? string.Empty;
        SimulatedHba hba = machine.Hbas.FirstOrDefault(h => h.Id.ToString() == Option("-i"));
        SimulatedDrive pd = hba?.Disks.FirstOrDefault(d => d.Number.ToString() == Option("-p"));

        if (verb == "info" && Option("-o") == "hba")
        {
            foreach (SimulatedHba item in machine.Hbas)
            {
                Console.WriteLine("Adapter ID:         {0}\nDevice:             {1}\nNVMe Controller ID: {0}\n", item.Id, item.Device);
            }
        }
        else if (verb == "info" && Option("-o") == "pd" && hba != null)
        {
            foreach (SimulatedDrive disk in hba.Disks)
            {
                Console.WriteLine("PD ID:  {0}\nPort:   {1}\nModel:  {2}\nSize:   {3}\n", disk.Number, disk.Port, disk.Model, disk.Size);
            }
        }
        else if (verb == "smart" && pd != null)
        {
            Console.WriteLine("Temperature: {0} C\n", pd.Temperature);
        }
        else
        {
            Console.WriteLine("Usage: mnv_cli info -o hba | info -o pd -i ID | smart -p PD -i ID");
            return 1;
        }

        return 0;
    }
}
