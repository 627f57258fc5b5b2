// Stand-in for the USB bus behind FTDI's D2XX driver: instead of real adapters, simulated devices
// are plugged in here and the FTDI stand-in enumerates, opens, reads and writes them.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET.Simulation
{
    public static class UsbBus
    {
        private static readonly object s_lock = new object();
        private static readonly List<UsbDevice> s_devices = new List<UsbDevice>();

        internal static UsbDevice[] Devices
        {
            get { lock (s_lock) { return s_devices.ToArray(); } }
        }

        public static void Plug(UsbDevice device)
        {
            lock (s_lock)
            {
                if (!s_devices.Contains(device))
                    s_devices.Add(device);
            }
            device.IsPlugged = true;
        }

        public static void Unplug(UsbDevice device)
        {
            lock (s_lock) { s_devices.Remove(device); }
            device.IsPlugged = false;
        }

        public static void UnplugAll()
        {
            foreach (UsbDevice device in Devices)
                Unplug(device);
        }
    }

    /// <summary>
    /// A device with an FTDI USB bridge: the host writes bytes into it and reads the bytes it sends.
    /// </summary>
    public abstract class UsbDevice
    {
        private readonly object m_lock = new object();
        private readonly Queue<byte> m_toHost = new Queue<byte>();
        private bool m_isOpen;

        public FTDI.FT_DEVICE Type { get; protected set; } = FTDI.FT_DEVICE.FT_DEVICE_232H;
        /// <summary>Vendor id in the high word, product id in the low word.</summary>
        public uint ID { get; protected set; } = 0x04036014;
        public uint LocId { get; protected set; }
        public string SerialNumber { get; protected set; }
        public string Description { get; protected set; }
        public string ComPort { get; protected set; }
        public uint BaudRate { get; internal set; }
        public bool IsPlugged { get; internal set; }

        public bool IsOpen { get { lock (m_lock) { return m_isOpen; } } }

        internal bool TryOpen()
        {
            lock (m_lock)
            {
                if (m_isOpen || !IsPlugged)
                    return false;
                m_isOpen = true;
                m_toHost.Clear();
            }
            return true;
        }

        internal void Close()
        {
            lock (m_lock) { m_isOpen = false; }
            OnClosed();
        }

        internal int BytesToHost { get { lock (m_lock) { return m_toHost.Count; } } }

        internal int ReadToHost(byte[] buffer, int count)
        {
            lock (m_lock)
            {
                int n = Math.Min(count, m_toHost.Count);
                for (int i = 0; i < n; i++)
                    buffer[i] = m_toHost.Dequeue();
                return n;
            }
        }

        internal void PurgeToHost()
        {
            lock (m_lock) { m_toHost.Clear(); }
        }

        internal void WriteFromHost(byte[] data, int count)
        {
            byte[] copy = new byte[count];
            Buffer.BlockCopy(data, 0, copy, 0, count);
            OnDataFromHost(copy);
        }

        /// <summary>
        /// Queues bytes for the host; they are dropped while nobody has the device open.
        /// </summary>
        protected void SendToHost(byte[] data)
        {
            lock (m_lock)
            {
                if (!m_isOpen)
                    return;
                foreach (byte b in data)
                    m_toHost.Enqueue(b);
            }
        }

        protected virtual void OnClosed() { }
        protected abstract void OnDataFromHost(byte[] data);
    }
}
