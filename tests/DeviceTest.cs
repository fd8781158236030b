using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Stubs;
using Xunit;

// The stand-in's device list is shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVERO.ATE.MKVIIIConnection.Tests
{
    /// <summary>
    /// Plugs in stand-in devices as an operator would, and unplugs them after each test.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        public const string ModuleDescription = "Radio Module Interface";

        private readonly List<StandInDevice> plugged = new List<StandInDevice>();

        protected StandInDevice PlugIn(string description, int baudRate, byte[] userArea = null)
        {
            var device = new StandInDevice(Guid.NewGuid().ToString("N").Substring(0, 8), description, baudRate, userArea);
            device.PlugIn();
            plugged.Add(device);
            return device;
        }

        /// <summary>
        /// Connects to a plugged in device by serial number, as a test program does.
        /// </summary>
        protected async Task<T> Connect<T>(StandInDevice device)
            where T : MKVIIIConnection, new()
        {
            var connection = new T();
            Assert.True(await connection.Connect(device.SerialNumber));
            return connection;
        }

        public void Dispose()
        {
            plugged.ForEach(d => d.Unplug());
        }
    }
}
