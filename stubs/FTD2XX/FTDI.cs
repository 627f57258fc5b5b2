// Stand-in for FTDI's D2XX .NET wrapper class FTD2XX_NET.FTDI (the FTD2XX_NET.dll assembly, which
// needs the Windows-only ftd2xx native driver). It serves the members the program calls and the
// byte read/write calls its transport needs, and talks to the devices plugged into the simulated
// USB bus (FTD2XX_NET.Simulation.UsbBus) instead of real hardware.
using System;
using FTD2XX_NET.Simulation;

namespace FTD2XX_NET
{
    public class FTDI
    {
        #region Types

        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INVALID_PARAMETER = 6,
            FT_OTHER_ERROR = 18
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_232R = 5,
            FT_DEVICE_232H = 8,
            FT_DEVICE_4222H_0 = 10,
            FT_DEVICE_UNKNOWN = 3
        }

        /// <summary>
        /// One row of the device list, as GetDeviceList fills it.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
            public IntPtr ftHandle;
        }

        public static class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        #endregion

        private UsbDevice m_device;

        protected UsbDevice OpenedDevice { get { return m_device; } }

        public bool IsOpen { get { return m_device != null; } }

        public FT_STATUS GetDriverVersion(ref uint driverVersion)
        {
            // A fixed number, not one read from the driver; unlike the real wrapper, this stub
            // needs no device to be open.
            driverVersion = 0x00021224;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetLibraryVersion(ref uint libraryVersion)
        {
            // A fixed number, not one read from the native library as the real wrapper does.
            libraryVersion = 0x00030216;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetNumberOfDevices(ref uint devCount)
        {
            devCount = (uint)UsbBus.Devices.Length;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills the given array with one node per plugged device; the array must be large enough.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            UsbDevice[] devices = UsbBus.Devices;
            if (devicelist == null || devicelist.Length < devices.Length)
                return FT_STATUS.FT_INVALID_PARAMETER;
            for (int i = 0; i < devices.Length; i++)
            {
                UsbDevice dev = devices[i];
                devicelist[i] = new FT_DEVICE_INFO_NODE
                {
                    Flags = dev.IsOpen ? 0x1u : 0x0u,
                    Type = dev.Type,
                    ID = dev.ID,
                    LocId = dev.LocId,
                    SerialNumber = dev.SerialNumber,
                    Description = dev.Description,
                    ftHandle = IntPtr.Zero
                };
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            UsbDevice[] devices = UsbBus.Devices;
            if (index >= devices.Length)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            return Open(devices[index]);
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            foreach (UsbDevice dev in UsbBus.Devices)
            {
                if (dev.SerialNumber == serialnumber)
                    return Open(dev);
            }
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        private FT_STATUS Open(UsbDevice dev)
        {
            if (m_device != null || !dev.TryOpen())
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            m_device = dev;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (m_device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            m_device.Close();
            m_device = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            if (m_device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            m_device.BaudRate = baudRate;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            // Both timeouts are ignored here, unlike the real wrapper, which passes them to the
            // driver; reads in this stub never wait.
            return m_device == null ? FT_STATUS.FT_INVALID_HANDLE : FT_STATUS.FT_OK;
        }

        public FT_STATUS Purge(uint purgemask)
        {
            if (m_device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            // Only the receive bit has an effect here; the FT_PURGE_TX bit is ignored, while the
            // real wrapper also clears the transmit buffer.
            if ((purgemask & FT_PURGE.FT_PURGE_RX) != 0)
                m_device.PurgeToHost();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            if (m_device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (!m_device.IsPlugged)
                return FT_STATUS.FT_IO_ERROR;
            rxQueue = (uint)m_device.BytesToHost;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Reads up to numBytesToRead of the bytes the device has sent; it does not block.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (m_device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (!m_device.IsPlugged)
                return FT_STATUS.FT_IO_ERROR;
            numBytesRead = (uint)m_device.ReadToHost(dataBuffer, (int)Math.Min(numBytesToRead, (uint)dataBuffer.Length));
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (m_device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (!m_device.IsPlugged)
                return FT_STATUS.FT_IO_ERROR;
            int count = Math.Min(numBytesToWrite, dataBuffer.Length);
            m_device.WriteFromHost(dataBuffer, count);
            numBytesWritten = (uint)count;
            return FT_STATUS.FT_OK;
        }
    }
}
