using FTD2XX_NET;

namespace ZALVERO.ATE.UartConnection
{
    /// <summary>
    /// Bit rates of the serial port; each value is the rate itself.
    /// </summary>
    public enum BaudRate
    {
        BaudRate57600 = 57600,
        BaudRate115200 = 115200,
        BaudRate187500_UsbCable = 187500
    }

    /// <summary>
    /// Data bits per character, as the FTDI driver's setting.
    /// </summary>
    public enum DataBits : byte
    {
        Data8bits = FTDI.FT_DATA_BITS.FT_BITS_8
    }

    /// <summary>
    /// Stop bits, as the FTDI driver's setting.
    /// </summary>
    public enum StopBits : byte
    {
        StopBitsOne = FTDI.FT_STOP_BITS.FT_STOP_BITS_1
    }

    /// <summary>
    /// Parity, as the FTDI driver's setting.
    /// </summary>
    public enum Parity : byte
    {
        ParityNone = FTDI.FT_PARITY.FT_PARITY_NONE
    }

    /// <summary>
    /// Flow control, as the FTDI driver's setting. XOn and XOff are data bytes of the text
    /// protocol, so neither value switches on XOn/XOff flow control.
    /// </summary>
    public enum FlowControl : ushort
    {
        FlowNone = FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE,
        FlowNoGroup = FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE
    }
}
