using System;
using System.Threading;
using System.Threading.Tasks;

using Stubs;
using ZALVERO.ATE.MKVIIIConnection;

namespace Example
{
    /// <summary>
    /// Plugs in a stand-in board, radio module and signal source, connects to each by serial
    /// number and prints what each command gives. On the bench the hardware is plugged in instead.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var board = new StandInDevice("BOARD001", MKVIIIBoardConnection.ProgrammedDiscription, 187500)
            {
                Channels = new[] { 512, 498, 1023, 7 },
                CurrentValues = new ushort[] { 1200, 1185 },
                FirmwareVersion = "MK8 v2.14"
            };
            var module = new StandInDevice("MODULE01", "Radio Module Interface", 115200) { ReceivedStrength = 45 };
            var source = new StandInDevice("SOURCE01", MKVIIISignalSourceConnection.DeviceTypeDescription, 115200);
            module.PlugIn();
            source.PlugIn();

            var waiting = MKVIIIBoardConnection.WaitForConnection(CancellationToken.None);
            board.PlugIn();
            Console.WriteLine("Board attached: " + await waiting);

            var boardConnection = new MKVIIIBoardConnection();
            Console.WriteLine("Board connected: " + await boardConnection.Connect(board.SerialNumber));
            Console.WriteLine("Radio on: " + await boardConnection.RadioOn());
            Console.WriteLine("Radio settings sent: " + await boardConnection.SendRadioSettings(12, 34, 56, 7));
            Console.WriteLine("Sensors set up: " + await boardConnection.SetupDevice(4));
            var data = await boardConnection.SensorsOnData();
            Console.WriteLine("Sensor data: " + string.Join(", ", data.Channel0, data.Channel1, data.Channel2, data.Channel3));
            Console.WriteLine("Firmware: " + await boardConnection.GetFirmwareVersion());
            Console.WriteLine("Current values: " + string.Join(", ", await boardConnection.GetCurrentValues()));
            Console.WriteLine("Frequency data set: " + await boardConnection.SetFrequencyData(new byte[] { 12, 34, 56 }));
            Console.WriteLine("Frequency data: " + BitConverter.ToString(await boardConnection.GetFrequencyData(), 0, 5));
            await boardConnection.WriteDataBlock(0, 0x0100, 4, new byte[] { 1, 2, 3, 4 });
            Console.WriteLine("Memory at 0x0100: " + BitConverter.ToString(await boardConnection.ReadDataBlock(0, 0x0100, 4)));

            var moduleConnection = new MKVIIIModuleConnection();
            var moduleSerial = await moduleConnection.GetModuleSerial();
            Console.WriteLine("Module " + moduleSerial + " connected: " + await moduleConnection.Connect(moduleSerial));
            Console.WriteLine("Receiver test: " + await moduleConnection.TestReceiverRssi(12, 34, 56, 60));

            var sourceConnection = new MKVIIISignalSourceConnection();
            Console.WriteLine("Signal source connected: " + await sourceConnection.Connect(source.SerialNumber));
            Console.WriteLine("Test packet sent: " + await sourceConnection.SignalTestPacketSend());
        }
    }
}
