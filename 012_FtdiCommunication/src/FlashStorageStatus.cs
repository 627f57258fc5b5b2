using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtdiCommunication
{
    /// <summary>
    /// State of a client's flash storage (SD card). Values 0 to 8 are the status byte the firmware
    /// writes at the start of the record file header; callers also receive them offset by 11 as
    /// start-record results. The remaining values are states the host derives.
    /// </summary>
    [DataContract]
    public enum FlashStorageStatus
    {
        [EnumMember, Description("Ready")] Ready = 0,
        [EnumMember, Description("Recording")] Recording = 1,
        [EnumMember, Description("Volume_Full")] Volume_Full = 2,
        [EnumMember, Description("Timeout_Error")] Timeout_Error = 3,
        [EnumMember, Description("Restarted_Status")] Restarted_Status = 4,
        [EnumMember, Description("LOGGING_NOSPACE")] LOGGING_NOSPACE = 5,
        [EnumMember, Description("LOGGING_FAILURE")] LOGGING_FAILURE = 6,
        [EnumMember, Description("FAILURE")] FAILURE = 7,
        [EnumMember, Description("ERROR")] ERROR = 8,
        [EnumMember, Description("NoOrNotSupportedSDCard")] NoOrNotSupportedSDCard = 9,
        [EnumMember, Description("NoSpaceLeft")] NoSpaceLeft = 10,
        [EnumMember, Description("NotPresentOrInvalid")] NotPresentOrInvalid = 11,
        [EnumMember, Description("FileCorrupted")] FileCorrupted = 12,
        [EnumMember, Description("Unknown")] Unknown = 0xFF
    }
}
