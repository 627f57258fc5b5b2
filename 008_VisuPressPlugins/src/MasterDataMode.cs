/*
 * Master-data page modes, used as keys in MasterDataDetailsPageIntegrationDefinition. EnumMember
 * makes data-contract serialization write member names rather than numbers. None, being 0, is the
 * value of an unset field.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace VisuPressPlugins
{
    [DataContractAttribute]
    public enum MasterDataMode
    {
        [DescriptionAttribute("None")]
        [EnumMemberAttribute()] None = 0,

        [DescriptionAttribute("View")]
        [EnumMemberAttribute()] View = 1,

        [DescriptionAttribute("Create")]
        [EnumMemberAttribute()] Create = 2,

        [DescriptionAttribute("Edit")]
        [EnumMemberAttribute()] Edit = 3,
    }
}
