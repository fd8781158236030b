/*
 * Talks to a radio module interface at 115200 baud with no flow control. A port is accepted only
 * if its description contains the module interface text. TestReceiverRssi sends an "A" text
 * command with three frequency bytes and a target, then parses the reply into an RssiResult.
 * RssiResult derives Error from Target and Rssi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ZALVERO.ATE.UartConnection;

namespace ZALVERO.ATE.MKVIIIConnection
{
    /// <summary>
    /// A receiver signal-strength reading with its target, filled in by
    /// MKVIIIModuleConnection.TestReceiverRssi.
    /// </summary>
    public class RssiResult
    {
        public bool HasPassed { get; set; }

        public int Error
        {
            get
            {
                // Positive when the reading is below target; for example, target 60 and Rssi 52
                // give 8.
                return Target - Rssi;
            }
        }

        public byte Rssi { get; set; }

        public int Target { get; set; }

        public override string ToString()
        {
            return string.Format("Offset: {0}, Rssi: {1}, Target: {2}", Error, Rssi, Target);
        }
    }

    public class MKVIIIModuleConnection : MKVIIIConnection, IRadioTuneable
    {
        private const string DeviceTypeDescription = "Radio Module Interface";

        public async Task<string> GetModuleSerial()
        {
            // Uses the first device listed.
            var devices = await ListDevices();
            var device = devices.FirstOrDefault();

            // No listed devices gives null.
            if (device != null)
            {
                return device.SerialNumber;
            }

            return null;
        }

        public override async Task<bool> Connect(UsbDevice usb)
        {
            return await base.Connect(
                    usb,
                    BaudRate.BaudRate115200,
                    DataBits.Data8bits,
                    StopBits.StopBitsOne,
                    Parity.ParityNone,
                    FlowControl.FlowNone);
        }

        public async Task<RssiResult> TestReceiverRssi(byte f0, byte f1, byte f2, int target)
        {
            var rssiResult = new RssiResult();
            // The target is cast to byte, so only its low 8 bits are sent (300 becomes 44); the
            // recorded Target keeps the full int.
            var result = await Request("A" + f0 + "," + f1 + "," + f2 + "," + ((byte)target), 10000);
            
            result = result.Trim();

            // A reply starting with 'N' is still parsed but marked failed. Any other reply leaves
            // Rssi and Target at 0.
            rssiResult.HasPassed = result.StartsWith("A");

            if (rssiResult.HasPassed || result.StartsWith("N"))
            {
                // The lead letter is dropped and the rest split on commas. Fields 2 and 3 must be
                // equal hex text: "A12,34,3F,3F" gives Rssi 63. Fewer than four fields throws.
                string[] sections = result.Substring(1).Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                rssiResult.Rssi = ParseHexPair(sections[2], sections[3]);
                rssiResult.Target = target;
            }

            return rssiResult;
        }

        private byte ParseHexPair(string hex1, string hex2)
        {
            // Unequal fields give 0, and the comparison is case-sensitive, so "3f" and "3F" give
            // 0. Non-hex text makes the parse throw.
            if(hex1 != hex2)
            {
                return 0;
            }
            return byte.Parse(hex1, System.Globalization.NumberStyles.HexNumber);
        }

        protected override Task<bool> VerifyDeviceConnection()
        {
            return Task.FromResult(IsConnected);
        }

        protected override bool VerifyUsbDeviceDescription(string description)
        {
            // Unlike the board, an empty description is rejected.
            return description.Contains(DeviceTypeDescription);
        }
    }
}
