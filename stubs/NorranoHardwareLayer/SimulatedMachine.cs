// Stand-in for the maker's hardware layer (no such library is to be had here): the one simulated
// machine that every class of this folder reads and drives. It is built from a description file,
// machine.xml beside this assembly unless the environment variable NORRANO_MACHINE names another.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Norrano.Simulation
{
    public class SimulatedMachine
    {
        private static SimulatedMachine m_current;

        public SimulatedMachine(XElement root)
        {
            Cpu = (string)root.Attribute("cpu") ?? string.Empty;
            Signature = (uint)Number(root, "signature");
            Group = Number(root, "group");
            SMBusPort = (uint)Number(root, "smbusPort");
            SMBusVendor = (uint)Number(root, "smbusVendor");
            I2CControllers = root.Elements("i2c").ToDictionary(e => (string)e.Attribute("location"), e => (string)e.Attribute("driver"));
            Slots = root.Elements("slot").Select(e => new SimulatedSlot(e)).ToList();
            Devices = root.Elements("device").Select(e => new SimulatedDevice(e)).ToList();
            Drives = root.Elements("drive").Select(e => new SimulatedDrive(e)).ToList();
            Hbas = root.Elements("hba").Select(e => new SimulatedHba(e)).ToList();
            SelectedSlot = string.Empty;
        }

        public static SimulatedMachine Current
        {
            get
            {
                return m_current ?? (m_current = Read(Environment.GetEnvironmentVariable("NORRANO_MACHINE") ??
                    Path.Combine(AppContext.BaseDirectory, "machine.xml")));
            }
            set
            {
                m_current = value;
            }
        }

        public string Cpu { get; }
        public uint Signature { get; }
        public ulong Group { get; }
        public uint SMBusPort { get; }
        public uint SMBusVendor { get; }
        public Dictionary<string, string> I2CControllers { get; }
        public List<SimulatedSlot> Slots { get; }
        public List<SimulatedDevice> Devices { get; }
        public List<SimulatedDrive> Drives { get; }
        public List<SimulatedHba> Hbas { get; }

        /// <summary>
        /// The slot that the I2C slot switch connects; cards in slots behind the switch answer only
        /// while their slot is selected.
        /// </summary>
        public string SelectedSlot { get; set; }

        public static SimulatedMachine Read(string path)
        {
            return new SimulatedMachine(XDocument.Load(path).Root);
        }

        /// <summary>
        /// The device that answers at this address of the bus ("SMBus" or an I2C controller
        /// location) right now, or null.
        /// </summary>
        public SimulatedDevice Find(string bus, uint address)
        {
            return Devices.FirstOrDefault(d => d.Bus == bus && d.Address == address && IsReachable(d));
        }

        public SimulatedDrive FindDrive(int number)
        {
            return Drives.FirstOrDefault(d => d.Number == number);
        }

        private bool IsReachable(SimulatedDevice device)
        {
            SimulatedSlot slot = Slots.FirstOrDefault(s => s.Id == device.Slot);
            if (slot != null && slot.BehindSwitch && slot.Id != SelectedSlot)
            {
                return false;
            }

            // A device behind a bus switch is reached only while the switch selects its channel.
            SimulatedDevice busSwitch = Devices.FirstOrDefault(d => d.Bus == device.Bus && d.Kind == "switch");
            return device.Channel == 0 || (busSwitch != null && (busSwitch.Registers[2] & device.Channel) != 0);
        }

        internal static ulong Number(XElement element, string name)
        {
            string text = (string)element.Attribute(name);
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : ulong.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class SimulatedSlot
    {
        public SimulatedSlot(XElement e)
        {
            Id = (string)e.Attribute("id");
            Title = (string)e.Attribute("title") ?? string.Empty;
            Bus = (uint)SimulatedMachine.Number(e, "bus");
            EcAddress = (uint)SimulatedMachine.Number(e, "ec");
            BehindSwitch = (bool?)e.Attribute("switch") ?? false;
            I2CLocation = (string)e.Attribute("i2c") ?? string.Empty;
            Ports = ((string)e.Attribute("ports") ?? string.Empty)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => Convert.ToUInt32(p, 16)).ToList();
        }

        public string Id { get; }
        public string Title { get; }
        public uint Bus { get; }
        public uint EcAddress { get; }
        public bool BehindSwitch { get; }
        public string I2CLocation { get; }

        /// <summary>
        /// The bus numbers of the card's downstream ports, one for each M.2 position; none when
        /// the slot is empty.
        /// </summary>
        public List<uint> Ports { get; }
    }

    /// <summary>
    /// A device on a bus: an ITE environment controller ("ite") or a bus switch ("switch").
    /// </summary>
    public class SimulatedDevice
    {
        public SimulatedDevice(XElement e)
        {
            Kind = (string)e.Attribute("kind");
            Bus = (string)e.Attribute("bus");
            Address = (uint)SimulatedMachine.Number(e, "address");
            Slot = (string)e.Attribute("slot");
            Channel = (byte)SimulatedMachine.Number(e, "channel");
            Registers = new byte[256];

            // The firmware text is three letters and a hexadecimal revision, e.g. "PAA01"; a shorter
            // text is answered as its characters alone.
            string firmware = (string)e.Attribute("firmware") ?? string.Empty;
            Firmware = (firmware.Length < 4) ? firmware.Select(c => (byte)c).ToArray() : firmware.Substring(0, 3).Select(c => (byte)c)
                .Concat(new[] { Convert.ToByte(firmware.Substring(3), 16) }).ToArray();
            ChipID = (ushort)SimulatedMachine.Number(e, "chip");
            Temperatures = ((string)e.Attribute("temperatures") ?? string.Empty)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse).ToArray();
            MaxRpm = (int)SimulatedMachine.Number(e, "maxRpm");
            FanProfile = (byte)SimulatedMachine.Number(e, "fanProfile");
        }

        public string Kind { get; }
        public string Bus { get; }
        public uint Address { get; }
        public string Slot { get; }
        public byte Channel { get; }
        public byte[] Registers { get; }
        public byte[] Firmware { get; }
        public ushort ChipID { get; }
        public byte[] Temperatures { get; }
        public int MaxRpm { get; }
        public byte FanProfile { get; private set; }
        public byte FanDebugDuty { get; private set; }

        /// <summary>
        /// The fan turns at the debug duty when one is set, else at the share of its top speed
        /// that the profile (None, Silent, Balanced, Performance) gives.
        /// </summary>
        public int FanRpm
        {
            get
            {
                int percent = (FanDebugDuty != 0) ? FanDebugDuty : new[] { 60, 40, 70, 100 }[FanProfile];
                return MaxRpm * percent / 100;
            }
        }

        /// <summary>
        /// Answers a read of a command (a register for a switch); a negative size asks for the
        /// whole answer, as an SMBus block read does. Null means no acknowledge.
        /// </summary>
        public byte[] Read(uint command, int size)
        {
            byte[] answer = null;

            if (Kind == "switch")
            {
                answer = Registers.Skip((int)command).Take(Math.Max(size, 1)).ToArray();
            }
            else
            {
                switch (command)
                {
                    case 13:
                        answer = Firmware;
                        break;
                    case 15:
                        answer = new[] { (byte)(ChipID >> 8), (byte)ChipID };
                        break;
                    case 17:
                        answer = new byte[14];
                        Array.Copy(Temperatures, 0, answer, 1, Math.Min(Temperatures.Length, 11));
                        answer[12] = (byte)(FanRpm >> 8);
                        answer[13] = (byte)FanRpm;
                        break;
                    case 45:
                        answer = new[] { FanProfile };
                        break;
                }
            }

            if (answer != null && size >= 0)
            {
                answer = answer.Take(size).ToArray();
            }

            return answer;
        }

        /// <summary>
        /// Takes a write of a command; false means no acknowledge.
        /// </summary>
        public bool Write(uint command, byte[] data)
        {
            if (data.Length == 0)
            {
                return false;
            }

            if (Kind == "switch")
            {
                Registers[command] = data[0];
                return true;
            }

            switch (command)
            {
                case 43:
                    FanDebugDuty = data[0];
                    return data[0] <= 100;
                case 47:
                    if (data[0] > 3)
                    {
                        return false;
                    }

                    FanProfile = data[0];
                    return true;
            }

            return false;
        }
    }

    public class SimulatedDrive
    {
        public SimulatedDrive(XElement e)
        {
            Number = (int)SimulatedMachine.Number(e, "number");
            Port = (uint)SimulatedMachine.Number(e, "port");
            Model = (string)e.Attribute("model") ?? string.Empty;
            Size = SimulatedMachine.Number(e, "size");
            Temperature = (double?)e.Attribute("temperature") ?? 0;
            IsSystemDisk = (bool?)e.Attribute("system") ?? false;
            PnPDeviceID = (string)e.Attribute("pnp") ?? string.Empty;
            ParentDeviceID = (string)e.Attribute("parent") ?? string.Empty;
        }

        public int Number { get; }

        /// <summary>
        /// The bus number of the port the drive sits on.
        /// </summary>
        public uint Port { get; }
        public string Model { get; }
        public ulong Size { get; }
        public double Temperature { get; }
        public bool IsSystemDisk { get; }
        public string PnPDeviceID { get; }
        public string ParentDeviceID { get; }
    }

    /// <summary>
    /// A Marvell NVMe host adapter and the physical disks on its ports.
    /// </summary>
    public class SimulatedHba
    {
        public SimulatedHba(XElement e)
        {
            Id = (int)SimulatedMachine.Number(e, "id");
            Device = (string)e.Attribute("device") ?? string.Empty;
            Disks = e.Elements("pd").Select(p => new SimulatedDrive(p)).ToList();
        }

        public int Id { get; }
        public string Device { get; }

        /// <summary>
        /// Each disk's Number is its port on the card (0 to 3).
        /// </summary>
        public List<SimulatedDrive> Disks { get; }
    }
}
