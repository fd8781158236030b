using System.Linq;
using System.Threading.Tasks;

using Xunit;

namespace ZALVERO.ATE.MKVIIIConnection.Tests
{
    /// <summary>
    /// Each command of the library, answered by a stand-in device.
    /// </summary>
    public class CommandTests : DeviceTest
    {
        [Fact]
        public async Task RadioControl()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            IRadioTuneable radio = await Connect<MKVIIIBoardConnection>(board);

            Assert.True(await radio.RadioOn());
            Assert.True(await radio.RadioOff());
            Assert.True(await radio.EnablePacketSend());
            Assert.True(await radio.SendRadioSettings(12, 34, 56, 7));
            Assert.True(await radio.SaveRadioSettings(12, 34, 56, 7));
            Assert.Equal(new[] { "C", "X", "P", "R12,34,56,7", "F12,34,56,7" }, board.Commands);
        }

        [Fact]
        public async Task Sensors()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            board.Channels = new[] { 512, -3, 1023, 7 };
            var connection = await Connect<MKVIIIBoardConnection>(board);

            Assert.True(await connection.SetupDevice(4, 1, 2, 3, 4));
            var data = await connection.SensorsOnData();
            Assert.True(await connection.SensorsOff());

            Assert.Equal(new double[] { 512, -3, 1023, 7 }, new[] { data.Channel0, data.Channel1, data.Channel2, data.Channel3 });
            Assert.Equal("S4,1,2,3,4,0,0,0,0,0,7", board.Commands[0]);
        }

        [Fact]
        public async Task ModuleAndSignalSourcePackets()
        {
            var module = await Connect<MKVIIIModuleConnection>(PlugIn(ModuleDescription, 115200));
            var source = await Connect<MKVIIISignalSourceConnection>(PlugIn(MKVIIISignalSourceConnection.DeviceTypeDescription, 115200));

            Assert.True(await module.EnableModulePacketSend());
            Assert.True(await module.DisableModulePacketSend());
            Assert.True(await source.SignalTestPacketSend());
        }

        [Fact]
        public async Task TestReceiverRssi()
        {
            var device = PlugIn(ModuleDescription, 115200);
            device.ReceivedStrength = 45;
            var module = await Connect<MKVIIIModuleConnection>(device);

            var pass = await module.TestReceiverRssi(1, 2, 3, 40);
            var fail = await module.TestReceiverRssi(1, 2, 3, 60);

            Assert.True(pass.HasPassed);
            Assert.Equal((45, 40, -5), (pass.Rssi, pass.Target, pass.Error));
            Assert.False(fail.HasPassed);
            Assert.Equal((45, 60, 15), (fail.Rssi, fail.Target, fail.Error));
            Assert.Equal("A1,2,3,60", device.Commands[1]);
        }

        [Fact]
        public async Task CurrentValues()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            board.CurrentValues = new ushort[] { 0x1234, 88, 700 };
            var connection = await Connect<MKVIIIBoardConnection>(board);
            var frame = new byte[] { 0x41, 7, 0x34, 0x12, 88, 0, 0xBC, 0x02, 0x58 };

            Assert.Equal(new[] { 0x1234, 88, 700 }, await connection.GetCurrentValues());
            Assert.Equal(frame, await connection.GetRawCurrentValues());
            Assert.Equal(frame, await connection.TestChecksum());
        }

        [Fact]
        public async Task GetFirmwareVersion()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            board.FirmwareVersion = "MK8 v2.14";

            Assert.Equal("MK8 v2.14", await (await Connect<MKVIIIBoardConnection>(board)).GetFirmwareVersion());
        }

        [Fact]
        public async Task SettingsAreStoredAndReadBack()
        {
            var connection = await Connect<MKVIIIBoardConnection>(PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500));

            Assert.True(await connection.SetFrequencyData(new byte[] { 3, 0x58, 200 }));
            Assert.True(await connection.SetPT100Gain(new byte[] { 4 }));
            Assert.True(await connection.SetCurrentClampConfig(new byte[] { 5 }));
            Assert.True(await connection.SetLightIndicatorSetup(new byte[] { 6 }));

            Assert.Equal(new byte[] { 0x41, 3, 0x58, 200, 0 }, (await connection.GetFrequencyData()).Take(5));
            Assert.Equal(new byte[] { 0x41, 4, 0 }, (await connection.GetPT100Gain()).Take(3));
            Assert.Equal(new byte[] { 0x41, 5, 0 }, (await connection.GetCurrentClampConfig()).Take(3));
            Assert.Equal(new byte[] { 0x41, 6, 0 }, (await connection.GetLightIndicatorSetup()).Take(3));
        }

        [Fact]
        public async Task CarrierAndLogging()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            board.LoggedData = new byte[] { 1, 0x58, 2 };
            var connection = await Connect<MKVIIIBoardConnection>(board);

            Assert.True(await connection.TurnOnCarrier());
            Assert.True(board.CarrierOn);
            Assert.True(await connection.TurnOffCarrier());
            Assert.False(board.CarrierOn);
            Assert.True(await connection.StartLogging(new byte[] { 1 }));
            Assert.Equal(new byte[] { 0x41, 1, 0x58, 2, 0x58 }, await connection.DownloadLoggedData());
        }

        [Fact]
        public async Task MemoryReadsBackWhatWasWritten()
        {
            var connection = await Connect<MKVIIIBoardConnection>(PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500));
            var page = new byte[] { 10, 0x58, 30, 40 };

            Assert.Equal(new byte[] { 0x41 }, await connection.WriteDataBlock(1, 0x1234, 4, page));
            Assert.True(await connection.WriteData(0, 0x20, 2, new byte[] { 7, 8 }));

            Assert.Equal(new byte[] { 0x41, 10, 0x58, 30, 40, 0x58 }, await connection.ReadDataBlock(1, 0x1234, 4));
            Assert.Equal(new byte[] { 0x41, 7, 8, 0x58 }, await connection.ReadDataBlock(0, 0x20, 2));
        }
    }
}
