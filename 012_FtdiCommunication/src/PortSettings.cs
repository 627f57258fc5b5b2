namespace FtdiCommunication
{
    /// <summary>
    /// Serial settings for a UART FTDI adapter.
    /// </summary>
    public class PortSettings
    {
        public uint BaudRate { get; set; } = 921600;
        public uint ReadTimeoutInMs { get; set; } = 100;
        public uint WriteTimeoutInMs { get; set; } = 100;
    }

    /// <summary>
    /// Settings for an FT4222H adapter used as SPI slave.
    /// </summary>
    public class FT4222Settings
    {
        public uint ReadTimeoutInMs { get; set; } = 100;
        public uint WriteTimeoutInMs { get; set; } = 100;
    }
}
