// Stand-in for FTDI's managed D2XX driver (FTD2XX_NET.dll), which this machine lacks. It holds only
// the members that ZALVERO.ATE.UartConnection calls, in the driver's signatures, so that the real
// FTD2XX_NET.dll can take its place on the bench. Its devices are the plugged in StandInDevices.
using System.Collections.Generic;
using System.Linq;

using Stubs;

namespace FTD2XX_NET
{
    /// <summary>
    /// Lists the plugged in stand-in devices, opens one by serial number and passes bytes to and
    /// from it.
    /// </summary>
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        public class FT_DATA_BITS
        {
            public const byte FT_BITS_8 = 0x08;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0x00;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0x00;
        }

        public class FT_FLOW_CONTROL
        {
            public const ushort FT_FLOW_NONE = 0x0000;
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        private readonly Queue<byte> received = new Queue<byte>();
        private StandInDevice device;
        private uint baudRate;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)StandInDevice.Attached().Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            var attached = StandInDevice.Attached();
            for (int index = 0; index < devicelist.Length && index < attached.Length; index++)
            {
                devicelist[index] = new FT_DEVICE_INFO_NODE() { SerialNumber = attached[index].SerialNumber, Description = attached[index].Description };
            }

            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            var found = StandInDevice.Attached().FirstOrDefault(d => d.SerialNumber == serialnumber);
            if (found == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }

            // A device is opened by one handle at a time.
            if (found.IsOpen)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }

            found.IsOpen = true;
            device = found;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (device == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }

            device.IsOpen = false;
            device = null;
            received.Clear();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            baudRate = BaudRate;
            return Status();
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            return Status();
        }

        public FT_STATUS SetFlowControl(ushort FlowControl, byte Xon, byte Xoff)
        {
            return Status();
        }

        public FT_STATUS Purge(uint purgemask)
        {
            // Written bytes reach the device at once, so only the receive queue can hold any.
            if ((purgemask & FT_PURGE.FT_PURGE_RX) != 0)
            {
                received.Clear();
            }

            return Status();
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (device == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }

            // An adapter unplugged while open takes no more bytes.
            if (!StandInDevice.Attached().Contains(device))
            {
                return FT_STATUS.FT_IO_ERROR;
            }

            numBytesWritten = (uint)numBytesToWrite;

            // A UART at another rate garbles the bytes both ways, so nothing gets through.
            if (baudRate == device.BaudRate)
            {
                foreach (var b in device.Answer(dataBuffer.Take(numBytesToWrite).ToArray()))
                {
                    received.Enqueue(b);
                }
            }

            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            RxQueue = (uint)received.Count;
            return Status();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            while (numBytesRead < numBytesToRead && received.Count > 0)
            {
                dataBuffer[numBytesRead++] = received.Dequeue();
            }

            return Status();
        }

        public FT_STATUS EEUserAreaSize(ref uint UASize)
        {
            UASize = device == null ? 0 : (uint)device.UserArea.Length;
            return Status();
        }

        public FT_STATUS EEReadUserArea(byte[] UserAreaDataBuffer, ref uint numBytesRead)
        {
            if (device == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }

            numBytesRead = (uint)System.Math.Min(UserAreaDataBuffer.Length, device.UserArea.Length);
            System.Array.Copy(device.UserArea, UserAreaDataBuffer, numBytesRead);
            return FT_STATUS.FT_OK;
        }

        private FT_STATUS Status()
        {
            return device == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }
    }
}
