using System;
using VisuPress.CoreTypes;

namespace VisuPress
{
    /// <summary>
    /// The configuration of the connected device set as the measurement pages show it (label,
    /// colour, the clients' MAC addresses). The master data keeps the last used one as
    /// DeviceSetConfigCore's string dictionary (HumanPatientData.LastUsedDeviceSetConfiguration);
    /// IsDefaultConfig marks the stand-in used when none is stored or it can't be read.
    /// </summary>
    public class DeviceSetConfigContainer : DeviceSetConfigCore
    {
        public DeviceSetConfigContainer()
            : base()
        {
        }

        /// <summary>From the string dictionary the master data stores; throws when it is null.</summary>
        public DeviceSetConfigContainer(string stringDictionary)
            : base(stringDictionary ?? throw new ArgumentNullException(nameof(stringDictionary)))
        {
        }

        /// <summary>Copy (the MAC addresses are copied, not shared).</summary>
        public DeviceSetConfigContainer(DeviceSetConfigContainer other)
            : base(other)
        {
            IsDefaultConfig = other.IsDefaultConfig;
        }

        /// <summary>True for the page's default configuration (no stored one used).</summary>
        public bool IsDefaultConfig { get; set; } = false;
    }
}
