/*
 * Connects to the MKVIII board over a USB serial link, using the text and framed-byte commands of
 * MKVIIIConnection. WaitForConnection polls USB detection with the accepted description list, and
 * VerifyUsbDeviceDescription uses the same list to accept a port. Connect fixes the link at 187500
 * baud, 8 data bits, one stop bit, no parity. CheckBaud chooses the rate from the FTDI user area.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ZALVERO.ATE.UartConnection;
using System.Threading;

namespace ZALVERO.ATE.MKVIIIConnection
{
    public class MKVIIIBoardConnection : MKVIIIConnection, IRadioTuneable
    {
        /// <summary>
        /// A description is accepted when it contains any of these entries.
        /// </summary>
        public static readonly string[] DeviceDescriptions = { "Unprogrammed Device", "Selmetra USB", "USB <-> Serial", "0107-04095" };

        public static async Task<bool> WaitForConnection(CancellationToken token)
        {
            if (await UsbDeviceDetection.WaitForConnection<MKVIIIBoardConnection>("", token, true, DeviceDescriptions, 6000, 500))
            {
                return true;
            }

            return false;
        }

        public const string ProgrammedDiscription = "Selmetra USB";

        protected override async Task<BaudRate> CheckBaud(BaudRate baud)
        {
            var userArea = await ReadFtdiUserArea();

            if (userArea.Length > 32)
            {
                // The passed baud is ignored. A user area longer than 32 bytes with byte 8 equal
                // to zero selects 187500, and any other value selects 57600. A shorter or empty
                // area falls back to 187500.
                return userArea[8] == 0x00 ? BaudRate.BaudRate187500_UsbCable : BaudRate.BaudRate57600;
            }

            return BaudRate.BaudRate187500_UsbCable;
        }

        public override async Task<bool> Connect(UsbDevice usb)
        {
            return await base.Connect(
                    usb,
                    BaudRate.BaudRate187500_UsbCable,
                    DataBits.Data8bits,
                    StopBits.StopBitsOne,
                    Parity.ParityNone,
                    FlowControl.FlowNoGroup);
        }

        protected override bool VerifyUsbDeviceDescription(string description)
        {
            // A null or empty description is accepted, so a device that reports no description
            // still passes.
            return string.IsNullOrEmpty(description) || DeviceDescriptions.Any(d => description.Contains(d)) || description.Contains(ProgrammedDiscription);
        }

        protected override Task<bool> VerifyDeviceConnection()
        {
            // No command is exchanged here; the check only reports the open state.
            return Task.FromResult(IsConnected);
        }
    }
}
