using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FTD2XX_NET;

namespace ZALVERO.ATE.UartConnection
{
    /// <summary>
    /// Waits for a device to be attached, by polling the FTDI device list.
    /// </summary>
    public static class UsbDeviceDetection
    {
        public static async Task<bool> WaitForConnection<T>(string serialNumber, CancellationToken token, bool partialMatch, string[] descriptions, int timeout, int pollInterval)
            where T : UsbSelmetraConnection
        {
            var clock = Stopwatch.StartNew();
            var ftdi = new FTDI();

            while (!token.IsCancellationRequested && clock.ElapsedMilliseconds < timeout)
            {
                // An empty serial number matches any device.
                if (ListFtdiDevices(ftdi).Any(d => (serialNumber == "" || d.SerialNumber == serialNumber)
                    && descriptions.Any(description => partialMatch ? d.Description.Contains(description) : d.Description == description)))
                {
                    return true;
                }

                await Task.Delay(pollInterval, token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }

            return false;
        }

        internal static FTDI.FT_DEVICE_INFO_NODE[] ListFtdiDevices(FTDI ftdi)
        {
            uint count = 0;
            ftdi.GetNumberOfDevices(ref count);
            var devices = new FTDI.FT_DEVICE_INFO_NODE[count];
            if (count > 0)
            {
                ftdi.GetDeviceList(devices);
            }

            // A device unplugged between the two calls leaves its place empty.
            return devices.Where(d => d != null).ToArray();
        }
    }
}
