/*
 * Kinds of export, numbered 0 to 2: unspecific, master data and record data. Each member is
 * serialized under its own name through EnumMember Value, and its Description repeats that name,
 * which is what EnumExt.Stringified returns.
 */
namespace VisuPress
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum VisuPressExportType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "VPExport_Unspecific")]
        [System.ComponentModel.DescriptionAttribute("VPExport_Unspecific")]
        VPExport_Unspecific = 0,

        [System.Runtime.Serialization.EnumMemberAttribute(Value = "VPExport_MasterData")]
        [System.ComponentModel.DescriptionAttribute("VPExport_MasterData")]
        VPExport_MasterData = 1,

        [System.Runtime.Serialization.EnumMemberAttribute(Value = "VPExport_RecordData")]
        [System.ComponentModel.DescriptionAttribute("VPExport_RecordData")]
        VPExport_RecordData = 2,
    }
}
