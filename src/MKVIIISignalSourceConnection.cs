/*
 * Connects to the MK8 signal source at 115200 baud, 8 data bits, one stop bit, no parity.
 * WaitForConnection and VerifyUsbDeviceDescription both match on the single device description.
 * Beyond the shared MKVIII commands, it adds the "T" text command for test packets. The connection
 * check only reports the open state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ZALVERO.ATE.UartConnection;
using System.Threading;

namespace ZALVERO.ATE.MKVIIIConnection
{
    public class MKVIIISignalSourceConnection : MKVIIIConnection, IRadioTuneable  
    {
        public const string DeviceTypeDescription = "MK8 Signal Source";

        protected override Task<bool> VerifyDeviceConnection()
        {
            return Task.FromResult(IsConnected);
        }

        public static async Task<bool> WaitForConnection(CancellationToken token)
        {
            // The only accepted description, so other MKVIII devices are not picked up here.
            var descriptions = new string[] { DeviceTypeDescription };
            if (await UsbDeviceDetection.WaitForConnection<MKVIIISignalSourceConnection>("", token, true, descriptions, 6000, 500))
            {
                return true;
            }

            return false;
        }

        public async Task<bool> SignalTestPacketSend()
        {
            var result = await Request("T");
            // Any reply containing "T" counts as success.
            return result.Contains("T");
        }

        public override async Task<bool> Connect(UsbDevice usb)
        {
            return await base.Connect(
                    usb,
                    BaudRate.BaudRate115200,
                    DataBits.Data8bits,
                    StopBits.StopBitsOne,
                    Parity.ParityNone,
                    FlowControl.FlowNoGroup);
        }

        protected override bool VerifyUsbDeviceDescription(string description)
        {
            return description.Contains(DeviceTypeDescription);
        }
    }
}
