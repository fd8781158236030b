namespace ZALVERO.ATE.UartConnection
{
    /// <summary>
    /// An FTDI USB-serial adapter, known by its serial number.
    /// </summary>
    public class UsbDevice
    {
        public string SerialNumber { get; set; }
    }
}
