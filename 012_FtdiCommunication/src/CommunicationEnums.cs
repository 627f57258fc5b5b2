using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtdiCommunication
{
    /// <summary>
    /// The kind of device a handshake state or info refers to.
    /// </summary>
    [DataContract]
    public enum DeviceType
    {
        [EnumMember, Description("Master")]
        Master,
        [EnumMember, Description("Client")]
        Client,
        [EnumMember, Description("Sensor")]
        Sensor
    }

    [DataContract]
    public enum HandshakeState
    {
        [EnumMember, Description("FoundCompatibleDevice")]
        FoundCompatibleDevice,
        [EnumMember, Description("FoundIncompatibleDevice")]
        FoundIncompatibleDevice,
        [EnumMember, Description("LostDevice")]
        LostDevice
    }

    [DataContract]
    public enum CommunicationInterruptionType
    {
        [EnumMember, Description("NoDisturbance")]
        NoDisturbance,
        [EnumMember, Description("ClientDisconnected")]
        ClientDisconnected,
        [EnumMember, Description("SensorDisconnected")]
        SensorDisconnected
    }

    /// <summary>
    /// Which events the get events command returns.
    /// </summary>
    public enum EGetEventsFilter : byte
    {
        GET_SUBSCRIBED_EVENTS = 0,
        GET_UNACKNOWLEDGED_EVENTS = 1
    }

    /// <summary>
    /// Amplifier gain of the sensor scan head; InvalidValue when the head has no gain modes.
    /// </summary>
    public enum GainMode : byte
    {
        Low = 0,
        High = 1,
        InvalidValue = 0xFF
    }

    /// <summary>
    /// Sensor property ids that are no single property value.
    /// </summary>
    public enum ESensorProperty : ushort
    {
        /// <summary>16-byte header of the flash storage record file.</summary>
        RecFileheader = 0xFEF0,
        /// <summary>All sensor properties in one reply, as consecutive property records.</summary>
        AllDevProps = 0xFFFF
    }

    public enum EInternalClientAddresses : ushort
    {
        /// <summary>The USB hub (master) itself.</summary>
        HubDevAddrZero = 0
    }
}
