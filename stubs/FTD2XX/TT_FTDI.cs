// Stand-in for the company wrapper TT_FTD2XX_NET.TT_FTDI, an FTDI subclass that adds the FT4222
// library calls and a COM port query. Only the members the program calls are served.
using FTD2XX_NET;

namespace TT_FTD2XX_NET
{
    public class TT_FTDI : FTDI
    {
        public enum FT4222_STATUS
        {
            FT4222_OK = 0,
            FT4222_DEVICE_NOT_SUPPORTED = 1000,
            FT4222_FUNCTION_NOT_SUPPORTED = 1004
        }

        public struct FT4222_Version
        {
            public uint chipVersion;
            public uint dllVersion;
        }

        public TT_FTDI()
        {
        }

        /// <summary>
        /// The chip version is only known for an opened FT4222H; the library version always is.
        /// </summary>
        public FT4222_STATUS FT4222_GetVersion(ref FT4222_Version version)
        {
            if (OpenedDevice == null || OpenedDevice.Type != FT_DEVICE.FT_DEVICE_4222H_0)
                return FT4222_STATUS.FT4222_FUNCTION_NOT_SUPPORTED;
            version.chipVersion = 0x42220300;
            version.dllVersion = 0x01040004;
            return FT4222_STATUS.FT4222_OK;
        }

        /// <summary>
        /// Gives the COM port name of the opened device, or an empty string when it has none.
        /// </summary>
        public FT_STATUS GetCOMPort(ref string comPortName)
        {
            if (OpenedDevice == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            comPortName = OpenedDevice.ComPort ?? "";
            return FT_STATUS.FT_OK;
        }
    }
}
