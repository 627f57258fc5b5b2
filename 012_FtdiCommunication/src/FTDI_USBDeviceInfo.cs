using FTD2XX_NET;

namespace FtdiCommunication
{
    /// <summary>
    /// A USB adapter with an FTDI chip as found by GetFTDIUSBDevices.
    /// </summary>
    public class FTDI_USBDeviceInfo
    {
        public FTDI_USBDeviceInfo(string description, FTDI.FT_DEVICE_INFO_NODE node, string comPort, bool isOpen)
        {
            Description = description;
            Node = node;
            ComPort = comPort;
            IsOpen = isOpen;
            HwDev = new HardwareDeviceInfo();
        }

        public string Description { get; private set; }
        public FTDI.FT_DEVICE_INFO_NODE Node { get; private set; }
        public string ComPort { get; private set; }
        /// <summary>The adapter was already opened by another handle when it was listed.</summary>
        public bool IsOpen { get; private set; }

        public string SerialNumber { get { return Node == null ? "" : Node.SerialNumber; } }

        /// <summary>
        /// Identifies the adapter: vendor and product id plus serial number, e.g. "VID_0403+PID_6014+FT12AB34".
        /// </summary>
        public string PnPDeviceId
        {
            get
            {
                if (Node == null)
                    return "";
                return string.Format("VID_{0:X4}+PID_{1:X4}+{2}", Node.ID >> 16, Node.ID & 0xFFFF, Node.SerialNumber);
            }
        }

        /// <summary>An FT4222H in chip mode 0 (two interfaces).</summary>
        public bool IsFT4222H0_Device
        {
            get { return Node != null && Node.Type == FTDI.FT_DEVICE.FT_DEVICE_4222H_0; }
        }

        /// <summary>Interface A of an FT4222H in mode 0, the SPI/I2C one; interface B is GPIO only.</summary>
        public bool IsFT4222H0_SPI_Device
        {
            get { return IsFT4222H0_Device && Description != null && Description.EndsWith(" A"); }
        }

        /// <summary>What the hub behind the adapter reported about itself in the master handshake.</summary>
        public HardwareDeviceInfo HwDev { get; private set; }

        public override string ToString()
        {
            return Description + (string.IsNullOrEmpty(ComPort) ? "" : " (" + ComPort + ")");
        }
    }

    public class HardwareDeviceInfo
    {
        /// <summary>Device type property of the hub (PROP_DEVICE_TYPE).</summary>
        public ushort HwDevType { get; set; }
    }
}
