using System.Threading.Tasks;

using Xunit;

namespace ZALVERO.ATE.MKVIIIConnection.Tests
{
    /// <summary>
    /// How replies that are faulty, short or missing are read.
    /// </summary>
    public class RuleTests : DeviceTest
    {
        [Fact]
        public async Task FirmwareReplyIsCheckedByItsChecksum()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            var connection = await Connect<MKVIIIBoardConnection>(board);

            board.NextAnswer = new byte[] { 0x41, 0x31, 0x32, 0, 0, 0x64, 0x58 };
            Assert.Equal("", await connection.GetFirmwareVersion());
            board.NextAnswer = new byte[] { 0x41 };
            // A single byte is taken as text without a failing check, giving "A".
            Assert.Equal("A", await connection.GetFirmwareVersion());
            board.NextAnswer = new byte[] { 0x41, 0x58 };
            // Two bytes already fail, giving an empty string again.
            Assert.Equal("", await connection.GetFirmwareVersion());
        }

        [Fact]
        public async Task CurrentValuesNeedAReplyStartingWithA()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            var connection = await Connect<MKVIIIBoardConnection>(board);
            // The reply's first byte is not the one GetCurrentValues requires, so null comes back
            // instead of partial values.
            board.NextAnswer = new byte[] { 0x4E, 3, 1, 0, 0x58 };

            Assert.Null(await connection.GetCurrentValues());
        }

        [Fact]
        public async Task SilentDeviceGivesNoReply()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            var connection = await Connect<MKVIIIBoardConnection>(board);
            board.NextAnswer = new byte[0];

            Assert.False(await connection.TurnOnCarrier());
        }

        [Fact]
        public async Task UnpluggedBoardGivesNoResults()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            var connection = await Connect<MKVIIIBoardConnection>(board);
            // The connection was opened before the unplug, so each call below returns its failure
            // value: null for data, an empty string for text, and false for commands.
            board.Unplug();

            Assert.Null(await connection.GetRawCurrentValues());
            Assert.Null(await connection.GetCurrentValues());
            Assert.Null(await connection.TestChecksum());
            Assert.Equal("", await connection.GetFirmwareVersion());
            Assert.False(await connection.SetPT100Gain(new byte[] { 4 }));
            Assert.False(await connection.SetCurrentClampConfig(new byte[] { 5 }));
            Assert.False(await connection.SetLightIndicatorSetup(new byte[] { 6 }));
            Assert.False(await connection.StartLogging(new byte[] { 1 }));
            Assert.Null(await connection.ReadDataBlock(0, 0, 4));
            Assert.Null(await connection.WriteDataBlock(0, 0, 1, new byte[] { 9 }));
            Assert.False(await connection.WriteData(0, 0, 1, new byte[] { 9 }));
        }

        [Fact]
        public async Task UnequalHexFieldsGiveRssiZero()
        {
            var device = PlugIn(ModuleDescription, 115200);
            var module = await Connect<MKVIIIModuleConnection>(device);
            // The hex fields in this reply are unequal, so the test expects a pass with an Rssi of
            // zero.
            device.NextAnswer = System.Text.Encoding.ASCII.GetBytes("A,40,45,2D,2E\r\n");

            var result = await module.TestReceiverRssi(1, 2, 3, 40);

            Assert.True(result.HasPassed);
            Assert.Equal(0, result.Rssi);
        }

        [Fact]
        public async Task ChannelThatIsNotAnIntegerReadsZero()
        {
            var board = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            var connection = await Connect<MKVIIIBoardConnection>(board);
            // Only whole numbers count as channel values: "x" and "7.5" both read 0, so the
            // channels come out as 5, 0, 0 and 8.
            board.NextAnswer = System.Text.Encoding.ASCII.GetBytes("Data,5,x,7.5,8\r\n");

            var data = await connection.SensorsOnData();

            Assert.Equal(new double[] { 5, 0, 0, 8 }, new[] { data.Channel0, data.Channel1, data.Channel2, data.Channel3 });
        }
    }
}
