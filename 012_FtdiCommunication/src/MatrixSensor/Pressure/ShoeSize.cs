/*
 * Shoe sizes encoded as integers, so one enum holds single sizes, two-size ranges and their w
 * variants, each with a Description giving its display text. Each value follows a fixed scheme:
 * the size number itself, plus 200 for a range keyed by its lower size, plus 1000 for a w variant.
 * [DataContract] with [EnumMember] lets the values pass through data-contract serialization, where
 * they travel by member name rather than by number.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    [DataContract]
    public enum ShoeSize
    {
        /// <summary>
        /// Single sizes 33 through 55 use the size itself as the value, so casting Size42 to int
        /// gives 42.
        /// </summary>
        [Description("33"), EnumMember] Size33 = 33,
        [Description("34"), EnumMember] Size34 = 34,
        [Description("35"), EnumMember] Size35 = 35,
        [Description("36"), EnumMember] Size36 = 36,
        [Description("37"), EnumMember] Size37 = 37,
        [Description("38"), EnumMember] Size38 = 38,
        [Description("39"), EnumMember] Size39 = 39,
        [Description("40"), EnumMember] Size40 = 40,
        [Description("41"), EnumMember] Size41 = 41,
        [Description("42"), EnumMember] Size42 = 42,
        [Description("43"), EnumMember] Size43 = 43,
        [Description("44"), EnumMember] Size44 = 44,
        [Description("45"), EnumMember] Size45 = 45,
        [Description("46"), EnumMember] Size46 = 46,
        [Description("47"), EnumMember] Size47 = 47,
        [Description("48"), EnumMember] Size48 = 48,
        [Description("49"), EnumMember] Size49 = 49,
        [Description("50"), EnumMember] Size50 = 50,
        [Description("51"), EnumMember] Size51 = 51,
        [Description("52"), EnumMember] Size52 = 52,
        [Description("53"), EnumMember] Size53 = 53,
        [Description("54"), EnumMember] Size54 = 54,
        [Description("55"), EnumMember] Size55 = 55,
        /// <summary>
        /// Two-size ranges take 200 plus the lower size, so 37-38 is 200 + 37 = 237. Only the five
        /// pairs from 37-38 to 45-46 exist, so the values 237 to 245 never collide with the single
        /// sizes, which stop at 55.
        /// </summary>
        [Description("37-38"), EnumMember] Size37_38 = 237,
        [Description("39-40"), EnumMember] Size39_40 = 239,
        [Description("41-42"), EnumMember] Size41_42 = 241,
        [Description("43-44"), EnumMember] Size43_44 = 243,
        [Description("45-46"), EnumMember] Size45_46 = 245,
        /// <summary>
        /// w variants add 1000 to the matching single size, so 39w is 1000 + 39 = 1039, covering
        /// the same 33 to 55 span.
        /// </summary>
        [Description("33w"), EnumMember] Size33w = 1033,
        [Description("34w"), EnumMember] Size34w = 1034,
        [Description("35w"), EnumMember] Size35w = 1035,
        [Description("36w"), EnumMember] Size36w = 1036,
        [Description("37w"), EnumMember] Size37w = 1037,
        [Description("38w"), EnumMember] Size38w = 1038,
        [Description("39w"), EnumMember] Size39w = 1039,
        [Description("40w"), EnumMember] Size40w = 1040,
        [Description("41w"), EnumMember] Size41w = 1041,
        [Description("42w"), EnumMember] Size42w = 1042,
        [Description("43w"), EnumMember] Size43w = 1043,
        [Description("44w"), EnumMember] Size44w = 1044,
        [Description("45w"), EnumMember] Size45w = 1045,
        [Description("46w"), EnumMember] Size46w = 1046,
        [Description("47w"), EnumMember] Size47w = 1047,
        [Description("48w"), EnumMember] Size48w = 1048,
        [Description("49w"), EnumMember] Size49w = 1049,
        [Description("50w"), EnumMember] Size50w = 1050,
        [Description("51w"), EnumMember] Size51w = 1051,
        [Description("52w"), EnumMember] Size52w = 1052,
        [Description("53w"), EnumMember] Size53w = 1053,
        [Description("54w"), EnumMember] Size54w = 1054,
        [Description("55w"), EnumMember] Size55w = 1055,
        /// <summary>
        /// w ranges combine both offsets, so 45-46w is 1000 + 200 + 45 = 1245.
        /// </summary>
        [Description("37-38w"), EnumMember] Size37_38w = 1237,
        [Description("39-40w"), EnumMember] Size39_40w = 1239,
        [Description("41-42w"), EnumMember] Size41_42w = 1241,
        [Description("43-44w"), EnumMember] Size43_44w = 1243,
        [Description("45-46w"), EnumMember] Size45_46w = 1245,
    }
}
