/*
 * Base for every MKVIII connection, built on UsbSelmetraConnection with start byte 'A' and end
 * byte 'X'. There are two command styles. Text commands are wrapped in XOn and XOff and sent
 * through MessageRequest; success means the reply contains the command letter. Binary commands are
 * 32-byte frames with the code at index 0, parameters after it, a checksum at 30 and the end byte
 * at 31, sent through DataRequest. Most binary methods call Purge first so that stale input is not
 * read as the reply. EEPROM writes take two requests: an address header, then the raw data through
 * WritePageToBuffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


using ZALVERO.ATE.UartConnection;

namespace ZALVERO.ATE.MKVIIIConnection
{
    public abstract class MKVIIIConnection : UsbSelmetraConnection
    {
        /// <summary>
        /// The start and end bytes go to the base, which uses them to frame replies.
        /// </summary>
        public MKVIIIConnection()
            : base(MessageStartByte, MessageEndByte)
        {
        }

        private const byte MessageStartByte = 0x41; // "A"
        private const byte MessageEndByte = 0x58;   // "X"

        public const char XOn = '\u0011';

        public const char XOff = '\u0013';

        /// <summary>
        /// The port settings come from the derived class's Connect(UsbDevice).
        /// </summary>
        public override async Task<bool> Connect(string serialNumber)
        {
            return await Connect(new UsbDevice() { SerialNumber = serialNumber });
        }

        public async Task<bool> RadioOn()
        {
            var result = await Request("C");
            // Any reply containing the letter counts as success, wherever it appears.
            return result.Contains("C");
        }

        public async Task<bool> RadioOff()
        {
            var result = await Request("X");
            return result.Contains("X");
        }

        public async Task<Series4000Data> SensorsOnData()
        {
            var dataRequested = await Request("D");

            // A reply without "Data" gives null; otherwise Series4000Data parses the channel
            // fields.
            if (dataRequested.Contains("Data"))
            {
                return new Series4000Data(dataRequested);
            }

            return null;
        }

        public async Task<bool> EnablePacketSend()
        {
            var result = await Request("P");
            return result.Contains("P");
        }

        public async Task<bool> SensorsOff()
        {
            var result = await Request("L");
            return result.Contains("L");
        }

        public async Task<bool> EnableModulePacketSend()
        {
            var result = await Request("M");
            return result.Contains("M");
        }

        public async Task<bool> DisableModulePacketSend()
        {
            var result = await Request("O");
            return result.Contains("O");
        }

        public async Task<bool> SendRadioSettings(byte f0, byte f1, byte f2, byte power)
        {
            // Bytes are sent as decimal text. For example, f0=12, f1=34, f2=56 and power=7 send
            // "R12,34,56,7" between XOn and XOff.
            var result = await Request("R" + f0 + "," + f1 + "," + f2 + "," + power);

            return result.Contains("R");
        }

        public async Task<bool> SaveRadioSettings(byte f0, byte f1, byte f2, byte power)
        {
            // Saving waits up to 65000 ms, against the 20000 ms default.
            var result = await Request("F" + f0 + "," + f1 + "," + f2 + "," + power, 65000);

            return result.Contains("F");
        }

        public async Task<bool> SetupDevice(byte activeChannels = 1, byte channel0 = 0, byte channel1 = 0, byte channel2 = 0, byte channel3 = 0, byte settle0 = 0, byte settle1 = 0, byte settle2 = 0, byte settle3 = 0, byte frequencyCode = 7)
        {
            // A fixed 0 field sits between settle3 and frequencyCode. With the defaults the
            // command is "S1,0,0,0,0,0,0,0,0,0,7".
            var result = await Request("S" + activeChannels + "," + channel0 + "," + channel1 + "," + channel2 + "," + channel3 + "," + settle0 + "," + settle1 + "," + settle2 + "," + settle3 + ",0," + frequencyCode);

            return result.Contains("S");
        }

        public async Task<List<byte>> GetRawCurrentValues()
        {
            Purge();
            byte[] result = await Request(101, 32, 20000);

            // Only the start and end bytes are checked; the frame is returned whole.
            if (result != null && result[0] == MessageStartByte && result[result.Length - 1] == MessageEndByte)
            {
                return result.ToList();
            }

            return null;
        }

        public async Task<List<int>> GetCurrentValues()
        {
            Purge();
            byte[] result = await Request(67, 32, 20000);

            if (result != null && result[0] == MessageStartByte && result[result.Length - 1] == MessageEndByte)
            {
                    var values = new List<int>();

                    // result[1] is treated as the last payload index, and each pair is read low
                    // byte first. For example, with result[1]=4 and bytes 0x10,0x02,0x05,0x00 from
                    // index 2, the loop runs for i=2 and i=4 and yields 528 and 5.
                    for (int i = 2; i <= result[1]; i += 2)
                    {
                        values.Add(result[i] + (result[i + 1] << 8));
                    }

                    return values;
            }

            return null;
        }

        public async Task<string> GetFirmwareVersion()
        {
            Purge();
            byte[] result = await Request(86, 32, 20000);

            // The firmware reply is checked for its checksum and stripped of framing by
            // CheckMk8Result.
            return CheckMk8Result(result);
        }

        public async Task<byte[]> GetFrequencyData()
        {
            Purge();
            byte[] result = await Request(84, 32, 20000);

            if (result != null && result[0] == MessageStartByte && result[result.Length - 1] == MessageEndByte)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Set the frequency data.
        /// </summary>
        /// <returns>True if the device acknowledges the frequency data, otherwise false.</returns>
        public async Task<bool> SetFrequencyData(byte[] args)
        {
            Purge();
            // Code 89 makes Request wait an extra second after the reply. Success needs only a
            // leading start byte.
            byte[] result = await Request(89, 32, 8000, args);

            if (result != null && result[0] == MessageStartByte)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PT100 Gain and offset parameters.
        /// </summary>
        /// <returns>Byte array containing the device's response.</returns>
        public async Task<byte[]> GetPT100Gain()
        {
            Purge();
            // The raw reply is returned without checks and may be null.
            byte[] result = await Request(100, 32, 20000);

            return result;
        }

        /// <summary>
        /// Set the gain for the PT100 Analog to digital conversion.
        /// </summary>
        /// <returns>True if the device acknowledges the gain values, otherwise false.</returns>
        public async Task<bool> SetPT100Gain(byte[] args)
        {
            Purge();
            byte[] result = await Request(99, 32, 8000, args);

            if (result != null && result[0] == MessageStartByte)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turn off the carrier signal.
        /// </summary>
        /// <returns>Returns true if device turns off carrier, otherwise returns false.</returns>
        public async Task<bool> TurnOffCarrier()
        {
            Purge();
            byte[] result = await Request(90, 32, 8000);

            // Any non-null reply counts as success, whatever its content.
            if (result != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turn on the carrier signal.
        /// </summary>
        /// <returns>Returns true if the device turns on the carrier, otherwise returns false.</returns>
        public async Task<bool> TurnOnCarrier()
        {
            Purge();
            byte[] result = await Request(88, 32, 8000);

            if (result != null)
            {
                return true;
            }

            return false;
        }

        public async Task<bool> StartLogging(byte[] args)
        {
            Purge();
            byte[] result = await Request(83, 32, 8000, args);

            if (result != null && result[0] == MessageStartByte)
            {
                return true;
            }

            return false;
        }

        public async Task<byte[]> GetCurrentClampConfig()
        {
            Purge();
            byte[] result = await Request(77, 32, 8000);

            return result;
        }

        public async Task<bool> SetCurrentClampConfig(byte[] args)
        {
            Purge();
            byte[] result = await Request(78, 32, 8000, args);

            if (result != null && result[0] == MessageStartByte)
            {
                return true;
            }

            return false;
        }

        public async Task<byte[]> DownloadLoggedData()
        {
            Purge();
            // The long 180000 ms timeout covers the full logged-data transfer. The reply is
            // returned unchanged, or null when there is none.
            byte[] result = await Request(68, 32, 180000);

            if (result != null)
            {
                return result;
            }

            return null;
        }

        public async Task<byte[]> GetLightIndicatorSetup()
        {
            Purge();
            byte[] result = await Request(102, 32, 8000);

            return result;
        }

        public async Task<bool> SetLightIndicatorSetup(byte[] args)
        {
            Purge();
            byte[] result = await Request(103, 32, 8000, args);

            if (result != null && result[0] == MessageStartByte)
            {
                return true;
            }

            return false;
        }

        public async Task<byte[]> ReadDataBlock(byte eeprom = 0x00, int startAddress = 0, int length = 0)
        {
            Purge();
            // Header layout is eeprom, then address low and high byte, then length low and high
            // byte, so only the lower 16 bits are sent. For example, startAddress 0x1234 gives
            // 0x34, 0x12.
            byte[] results = await Request(82, 32, 2000, new byte[] { eeprom, (byte)(startAddress & 0x00ff), (byte)((startAddress & 0xff00) >> 8), (byte)(length & 0x00ff), (byte)((length & 0xff00) >> 8) });

            // No reply gives null, a failed read.
            if (results == null)
            {
                return null;
            }

            // The caller receives its own copy of the reply bytes.
            var data = new byte[results.Length];
            for (int index = 0; index < results.Length; index++)
            {
                data[index] = results[index];
            }

            return data;
        }

        public async Task<bool> WriteData(byte eeprom = 0x00, int startAddress = 0, int length = 0, byte[] data = null)
        {
            Purge();
            // The reply to the header is discarded; the result depends only on the page write.
            await Request(87, 32, 8000, new byte[] { eeprom, (byte)(startAddress & 0x00ff), (byte)((startAddress & 0xff00) >> 8), (byte)(length & 0x00ff), (byte)((length & 0xff00) >> 8) });
            // As in WriteDataBlock the data follows the header; it is written once the device
            // acknowledges it with the start byte.
            var pageWriteResult = await WritePageToBuffer(data);
            return pageWriteResult != null && pageWriteResult[0] == MessageStartByte;
        }

        public async Task<byte[]> WriteDataBlock(byte eeprom = 0x00, int startAddress = 0, int length = 0, byte[] data = null)
        {
            Purge();
            await Request(87, 32, 8000, new byte[] { eeprom, (byte)(startAddress & 0x00ff), (byte)((startAddress & 0xff00) >> 8), (byte)(length & 0x00ff), (byte)((length & 0xff00) >> 8) });
            // Returns a copy of the page-write reply, or null when no reply arrives; the header
            // reply is ignored.
            var pageWriteResult = await WritePageToBuffer(data);
            if (pageWriteResult == null)
            {
                return null;
            }

            var return_data = new byte[pageWriteResult.Length];
            for (int index = 0; index < pageWriteResult.Length; index++)
            {
                return_data[index] = pageWriteResult[index];
            }

            return return_data;
        }

        public async Task<byte[]> WritePageToBuffer(byte[] data)
        {
            Purge();
            // The data is sent as given, without the 32-byte frame, checksum or end byte, and with
            // a 10000 ms timeout.
            byte[] results = await WriteToBuffer(data, 10000);
            if (results == null)
            {
                return null;
            }

            var return_data = new byte[results.Length];
            for (int index = 0; index < results.Length; index++)
            {
                return_data[index] = results[index];
            }

            return return_data;
        }

        public async Task<byte[]> TestChecksum()
        {
            // Uses the same code 67 as GetCurrentValues but skips Purge and returns the raw reply
            // copied.
            byte[] results = await Request(67, 32, 20000);
            if (results == null)
            {
                return null;
            }

            var return_data = new byte[results.Length];
            for (int index = 0; index < results.Length; index++)
            {
                return_data[index] = results[index];
            }

            return return_data;
        }

        protected async Task<string> Request(string command, int timeout = 20000)
        {
            return await this.MessageRequest(XOn + command + XOff, timeout);
        }

        protected async Task<byte[]> Request(byte command, int messageLength = 32, int timeout = 20000, byte[] parms = null)
        {
            // The buffer starts zeroed, so unused parameter slots are sent as 0. A messageLength
            // below 32 fails when index 30 is written. Parameters reach up to index parms.Length;
            // longer than 29 they collide with the checksum or end slots, and from messageLength
            // on they throw.
            byte[] data = new byte[messageLength];
            data[0] = command;

            if (parms != null)
            {
                for (int index = 1; index <= parms.Count(); index++)
                {
                    data[index] = parms[index - 1];
                }
            }

            // The sum runs before the checksum and end slots are set, so it covers only the code
            // and parameters. Only its low 8 bits are kept: command 67 alone gives 0x43, and a sum
            // of 300 gives 44.
            int checksum = data.Sum((byte b) => { return b; });
            data[30] = (byte)checksum;
            data[31] = MessageEndByte;

            var result = await this.DataRequest(data, timeout);

            // Only code 89 (SetFrequencyData) gets this one-second pause after its reply.
            if (command == 89)
            {
                await Task.Delay(1000);
            }

            return result;
        }

        protected async Task<byte[]> WriteToBuffer(byte[] message, int timeout = 20000)
        {
            return await this.DataRequest(message, timeout);
        }

        /// <summary>
        /// Reply layout is start byte, text, one more byte, checksum high byte, checksum low byte,
        /// then end byte. The sum covers index 1 up to Length-5, so it skips the start byte and the
        /// byte before the checksum. On a match the leading 'A' characters are trimmed and the
        /// first Length-5 characters are kept. For example, 'A','1','.','2',x,hi,lo,'X' yields
        /// "1.2". A lone start byte returns "A", and anything else returns an empty string.
        /// </summary>
        private string CheckMk8Result(byte[] data)
        {
            // A framed reply holds at least the start byte, the four closing bytes and no text.
            if (data != null && data.Length >= 5 && data[0] == MessageStartByte && data[data.Length - 1] == MessageEndByte)
            {
                int msgCheckSum_Msb = data[data.Length - 3] << 8;
                byte msgCheckSum_Lsb = data[data.Length - 2];
                int calCheckSum = 0;

                for (int i = 1; i < data.Length - 4; i++)
                {
                    calCheckSum += data[i];
                }

                if (calCheckSum == (msgCheckSum_Msb + msgCheckSum_Lsb))
                {
                    return Encoding.ASCII.GetString(data).TrimStart('A').Remove(data.Length - 5);
                }
            }
            else if (data != null && (data.Length == 1) && (data[0] == MessageStartByte))
            {
                return "A";
            }
            return "";
        }
    }
}
