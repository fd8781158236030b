using System.Threading;
using System.Threading.Tasks;

using Xunit;

namespace ZALVERO.ATE.MKVIIIConnection.Tests
{
    /// <summary>
    /// Finding and opening devices through ZALVERO.ATE.UartConnection.
    /// </summary>
    public class ConnectionTests : DeviceTest
    {
        [Fact]
        public async Task WaitForConnectionSeesABoardPluggedInWhileItWaits()
        {
            var waiting = MKVIIIBoardConnection.WaitForConnection(CancellationToken.None);
            await Task.Delay(700);
            Assert.False(waiting.IsCompleted);

            PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            Assert.True(await waiting);
        }

        [Fact]
        public async Task WaitForConnectionGivesFalseWhenCancelled()
        {
            PlugIn(ModuleDescription, 115200);
            var cancel = new CancellationTokenSource(300);

            Assert.False(await MKVIIIBoardConnection.WaitForConnection(cancel.Token));
        }

        [Fact]
        public async Task ConnectRefusesAnotherFamilyAndAnUnknownSerialNumber()
        {
            var source = PlugIn(MKVIIISignalSourceConnection.DeviceTypeDescription, 115200);

            Assert.False(await new MKVIIIBoardConnection().Connect(source.SerialNumber));
            Assert.False(await new MKVIIIBoardConnection().Connect("UNKNOWN"));
            Assert.True(await new MKVIIISignalSourceConnection().Connect(source.SerialNumber));
        }

        [Fact]
        public async Task GetModuleSerialGivesTheFirstModuleOrNull()
        {
            var connection = new MKVIIIModuleConnection();
            Assert.Null(await connection.GetModuleSerial());

            PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500);
            var module = PlugIn(ModuleDescription, 115200);
            PlugIn(ModuleDescription, 115200);

            Assert.Equal(module.SerialNumber, await connection.GetModuleSerial());
        }

        [Fact]
        public async Task BoardBaudRateFollowsItsUserArea()
        {
            var userArea = new byte[40];
            userArea[8] = 1;
            var fast = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 57600, userArea);
            var cable = PlugIn(MKVIIIBoardConnection.ProgrammedDiscription, 187500, new byte[8]);

            Assert.True(await (await Connect<MKVIIIBoardConnection>(fast)).RadioOn());
            Assert.True(await (await Connect<MKVIIIBoardConnection>(cable)).RadioOn());
        }
    }
}
