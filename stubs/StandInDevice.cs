// Stand-in for an MKVIII board, radio module or signal source behind its FTDI adapter, which this
// machine lacks; its description says which. A test or the example plugs it in, and the FTDI
// driver stand-in hands it each message written and takes back its answer. It answers the MKVIII
// protocol as ZALVERO.ATE.MKVIIIConnection speaks it, from the values it holds.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Stubs
{
    /// <summary>
    /// One device with its adapter's serial number, description, user area and UART bit rate.
    /// </summary>
    public class StandInDevice
    {
        private const byte StartByte = 0x41; // "A"
        private const byte EndByte = 0x58;   // "X"
        private const byte XOn = 0x11;
        private const byte XOff = 0x13;

        private static readonly List<StandInDevice> attached = new List<StandInDevice>();

        // Each get command answers with what its set command stored.
        private static readonly Dictionary<byte, byte> setCommandOfGet = new Dictionary<byte, byte>() { { 84, 89 }, { 100, 99 }, { 77, 78 }, { 102, 103 } };

        private readonly Dictionary<byte, byte[]> settings = new Dictionary<byte, byte[]>();
        private readonly Dictionary<byte, byte[]> memory = new Dictionary<byte, byte[]>();

        // Eeprom and address of an announced page write, until the page arrives.
        private (byte Eeprom, int Address)? pendingWrite;

        public StandInDevice(string serialNumber, string description, int baudRate, byte[] userArea = null)
        {
            SerialNumber = serialNumber;
            Description = description;
            BaudRate = baudRate;
            UserArea = userArea ?? new byte[0];
        }

        public string SerialNumber { get; }

        public string Description { get; }

        public int BaudRate { get; }

        public byte[] UserArea { get; }

        public int[] Channels { get; set; } = { 0, 0, 0, 0 };

        public byte ReceivedStrength { get; set; }

        public ushort[] CurrentValues { get; set; } = new ushort[0];

        public string FirmwareVersion { get; set; } = "";

        public byte[] LoggedData { get; set; } = new byte[0];

        public bool CarrierOn { get; private set; }

        /// <summary>
        /// Each text command received, in order.
        /// </summary>
        public List<string> Commands { get; } = new List<string>();

        /// <summary>
        /// When set, the next message is answered with these bytes instead, as a faulty device would.
        /// </summary>
        public byte[] NextAnswer { get; set; }

        internal bool IsOpen { get; set; }

        public void PlugIn()
        {
            lock (attached)
            {
                attached.Add(this);
            }
        }

        public void Unplug()
        {
            lock (attached)
            {
                attached.Remove(this);
            }
        }

        internal static StandInDevice[] Attached()
        {
            lock (attached)
            {
                return attached.ToArray();
            }
        }

        internal byte[] Answer(byte[] message)
        {
            var answer = Reply(message) ?? new byte[0];
            if (NextAnswer != null)
            {
                answer = NextAnswer;
                NextAnswer = null;
            }

            return answer;
        }

        private byte[] Reply(byte[] message)
        {
            if (pendingWrite != null)
            {
                message.CopyTo(Memory(pendingWrite.Value.Eeprom), pendingWrite.Value.Address);
                pendingWrite = null;
                return new[] { StartByte };
            }

            if (message.Length > 1 && message[0] == XOn && message[message.Length - 1] == XOff)
            {
                return Encoding.ASCII.GetBytes(ReplyText(Encoding.ASCII.GetString(message, 1, message.Length - 2)) + "\r\n");
            }

            // A frame with a wrong checksum gets no answer.
            if (message.Length != 32 || message[31] != EndByte || message[30] != (byte)message.Take(30).Sum(b => b))
            {
                return null;
            }

            var command = message[0];
            var parameters = message.Skip(1).Take(29).ToArray();
            var address = parameters[1] + (parameters[2] << 8);
            if (setCommandOfGet.ContainsValue(command))
            {
                settings[command] = parameters;
                return new[] { StartByte };
            }

            if (setCommandOfGet.TryGetValue(command, out var setCommand))
            {
                return Frame(settings.GetValueOrDefault(setCommand, new byte[0]));
            }

            switch (command)
            {
                case 67:
                case 101:
                    var values = CurrentValues.SelectMany(v => new[] { (byte)v, (byte)(v >> 8) }).ToArray();
                    return Frame(new[] { (byte)(values.Length + 1) }.Concat(values));
                case 86:
                    var text = Encoding.ASCII.GetBytes(FirmwareVersion);
                    var sum = text.Sum(b => b);
                    return new[] { StartByte }.Concat(text).Concat(new byte[] { 0, (byte)(sum >> 8), (byte)sum, EndByte }).ToArray();
                case 83:
                    return new[] { StartByte };
                case 68:
                    return Frame(LoggedData);
                case 88:
                case 90:
                    CarrierOn = command == 88;
                    return new[] { StartByte };
                case 82:
                    return Frame(Memory(parameters[0]).Skip(address).Take(parameters[3] + (parameters[4] << 8)));
                case 87:
                    pendingWrite = (parameters[0], address);
                    return new[] { StartByte };
            }

            return null;
        }

        private string ReplyText(string command)
        {
            Commands.Add(command);
            if (command == "D")
            {
                return "Data," + string.Join(",", Channels);
            }

            if (command.StartsWith("A"))
            {
                // Receiver test: pass or fail against the target, the strength twice in hex.
                var target = int.Parse(command.Split(',').Last());
                var hex = ReceivedStrength.ToString("X2");
                return (ReceivedStrength >= target ? "A" : "N") + "," + target + "," + ReceivedStrength + "," + hex + "," + hex;
            }

            return command;
        }

        private byte[] Memory(byte eeprom)
        {
            if (!memory.ContainsKey(eeprom))
            {
                memory[eeprom] = new byte[0x10000];
            }

            return memory[eeprom];
        }

        private static byte[] Frame(IEnumerable<byte> data)
        {
            return new[] { StartByte }.Concat(data).Concat(new[] { EndByte }).ToArray();
        }
    }
}
