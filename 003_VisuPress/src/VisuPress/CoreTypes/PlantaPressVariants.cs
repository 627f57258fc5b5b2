/*
 * Enumerates the size variants as integer codes whose digits carry their structure: the last two
 * digits hold a size from 25 to 56, a hundreds digit of 2 marks a two-size pair named by its lower
 * size, and a thousands digit of 1 or 2 selects the w or s series. For example, Size31_32w is 1000
 * + 200 + 31 = 1231, and Size44s is 2000 + 44 = 2044. Each member carries a Description with its
 * display text and an EnumMember attribute without an explicit Value, so data contract
 * serialization writes the member name. Renaming a member therefore changes the serialized form,
 * while changing a number changes only the stored integer.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace VisuPress.CoreTypes
{
  /// <summary>
  /// Supported size variants.
  /// </summary>
  [DataContract]
  public enum PlantaPressVariants : int
  {
    /// <summary>
    /// Unknown is -1, below every size code, so it cannot collide with any code built from the
    /// digit scheme; its Description is the word rather than a number.
    /// </summary>
    [EnumMember]
    [Description("Unknown")]
    Unknown = -1,

    /// <summary>
    /// Plain sizes use their own number as the value, so casting the integer 25 gives Size25, and
    /// the codes run without gaps from 25 to 56.
    /// </summary>
    [EnumMember]
    [Description("25")]
    Size25 = 25,

    [EnumMember]
    [Description("26")]
    Size26 = 26,

    [EnumMember]
    [Description("27")]
    Size27 = 27,

    [EnumMember]
    [Description("28")]
    Size28 = 28,

    [EnumMember]
    [Description("29")]
    Size29 = 29,

    [EnumMember]
    [Description("30")]
    Size30 = 30,

    [EnumMember]
    [Description("31")]
    Size31 = 31,

    [EnumMember]
    [Description("32")]
    Size32 = 32,

    [EnumMember]
    [Description("33")]
    Size33 = 33,

    [EnumMember]
    [Description("34")]
    Size34 = 34,

    [EnumMember]
    [Description("35")]
    Size35 = 35,

    [EnumMember]
    [Description("36")]
    Size36 = 36,

    [EnumMember]
    [Description("37")]
    Size37 = 37,

    [EnumMember]
    [Description("38")]
    Size38 = 38,

    [EnumMember]
    [Description("39")]
    Size39 = 39,

    [EnumMember]
    [Description("40")]
    Size40 = 40,

    [EnumMember]
    [Description("41")]
    Size41 = 41,

    [EnumMember]
    [Description("42")]
    Size42 = 42,

    /// <summary>
    /// Descriptions of plain sizes are the number as text, so parsing the Description of Size43
    /// yields 43, equal to its value.
    /// </summary>
    [EnumMember]
    [Description("43")]
    Size43 = 43,

    [EnumMember]
    [Description("44")]
    Size44 = 44,

    [EnumMember]
    [Description("45")]
    Size45 = 45,

    [EnumMember]
    [Description("46")]
    Size46 = 46,

    [EnumMember]
    [Description("47")]
    Size47 = 47,

    [EnumMember]
    [Description("48")]
    Size48 = 48,

    [EnumMember]
    [Description("49")]
    Size49 = 49,

    [EnumMember]
    [Description("50")]
    Size50 = 50,

    [EnumMember]
    [Description("51")]
    Size51 = 51,

    [EnumMember]
    [Description("52")]
    Size52 = 52,

    [EnumMember]
    [Description("53")]
    Size53 = 53,

    [EnumMember]
    [Description("54")]
    Size54 = 54,

    [EnumMember]
    [Description("55")]
    Size55 = 55,

    [EnumMember]
    [Description("56")]
    Size56 = 56,

    /// <summary>
    /// Pairs are 200 plus the lower size, stepping by two: 25-26 is 225, 27-28 is 227, up to 55-56
    /// at 255; only odd codes are used, so 226 or 228 match no member.
    /// </summary>
    [EnumMember]
    [Description("25-26")]
    Size25_26 = 225,

    [EnumMember]
    [Description("27-28")]
    Size27_28 = 227,

    [EnumMember]
    [Description("29-30")]
    Size29_30 = 229,

    [EnumMember]
    [Description("31-32")]
    Size31_32 = 231,

    [EnumMember]
    [Description("33-34")]
    Size33_34 = 233,

    [EnumMember]
    [Description("35-36")]
    Size35_36 = 235,

    [EnumMember]
    [Description("37-38")]
    Size37_38 = 237,

    [EnumMember]
    [Description("39-40")]
    Size39_40 = 239,

    [EnumMember]
    [Description("41-42")]
    Size41_42 = 241,

    [EnumMember]
    [Description("43-44")]
    Size43_44 = 243,

    [EnumMember]
    [Description("45-46")]
    Size45_46 = 245,

    [EnumMember]
    [Description("47-48")]
    Size47_48 = 247,

    [EnumMember]
    [Description("49-50")]
    Size49_50 = 249,

    [EnumMember]
    [Description("51-52")]
    Size51_52 = 251,

    [EnumMember]
    [Description("53-54")]
    Size53_54 = 253,

    /// <summary>
    /// Size55_56 at 255 is the last pair; the pair block spans 225 to 255 and stays below 1000, so
    /// it never overlaps the w series.
    /// </summary>
    [EnumMember]
    [Description("55-56")]
    Size55_56 = 255,

    /// <summary>
    /// The w series adds 1000 to the plain size, so Size25w is 1025, and subtracting 1000 gives
    /// back the matching plain member, here Size25.
    /// </summary>
    [EnumMember]
    [Description("25w")]
    Size25w = 1025,

    [EnumMember]
    [Description("26w")]
    Size26w = 1026,

    [EnumMember]
    [Description("27w")]
    Size27w = 1027,

    [EnumMember]
    [Description("28w")]
    Size28w = 1028,

    [EnumMember]
    [Description("29w")]
    Size29w = 1029,

    [EnumMember]
    [Description("30w")]
    Size30w = 1030,

    [EnumMember]
    [Description("31w")]
    Size31w = 1031,

    [EnumMember]
    [Description("32w")]
    Size32w = 1032,

    [EnumMember]
    [Description("33w")]
    Size33w = 1033,

    [EnumMember]
    [Description("34w")]
    Size34w = 1034,

    [EnumMember]
    [Description("35w")]
    Size35w = 1035,

    [EnumMember]
    [Description("36w")]
    Size36w = 1036,

    [EnumMember]
    [Description("37w")]
    Size37w = 1037,

    [EnumMember]
    [Description("38w")]
    Size38w = 1038,

    [EnumMember]
    [Description("39w")]
    Size39w = 1039,

    [EnumMember]
    [Description("40w")]
    Size40w = 1040,

    [EnumMember]
    [Description("41w")]
    Size41w = 1041,

    [EnumMember]
    [Description("42w")]
    Size42w = 1042,

    [EnumMember]
    [Description("43w")]
    Size43w = 1043,

    [EnumMember]
    [Description("44w")]
    Size44w = 1044,

    [EnumMember]
    [Description("45w")]
    Size45w = 1045,

    [EnumMember]
    [Description("46w")]
    Size46w = 1046,

    [EnumMember]
    [Description("47w")]
    Size47w = 1047,

    [EnumMember]
    [Description("48w")]
    Size48w = 1048,

    [EnumMember]
    [Description("49w")]
    Size49w = 1049,

    [EnumMember]
    [Description("50w")]
    Size50w = 1050,

    [EnumMember]
    [Description("51w")]
    Size51w = 1051,

    [EnumMember]
    [Description("52w")]
    Size52w = 1052,

    [EnumMember]
    [Description("53w")]
    Size53w = 1053,

    [EnumMember]
    [Description("54w")]
    Size54w = 1054,

    [EnumMember]
    [Description("55w")]
    Size55w = 1055,
    [EnumMember]
    [Description("56w")]
    Size56w = 1056,
    /// <summary>
    /// Paired w sizes add 1000 to the plain pair code: 25-26 is 225 plain, so Size25_26w is 1225,
    /// and subtracting 1000 maps any w code back to its plain counterpart.
    /// </summary>
    [EnumMember]
    [Description("25-26w")]
    Size25_26w = 1225,
    [EnumMember]
    [Description("27-28w")]
    Size27_28w = 1227,
    [EnumMember]
    [Description("29-30w")]
    Size29_30w = 1229,
    [EnumMember]
    [Description("31-32w")]
    Size31_32w = 1231,
    [EnumMember]
    [Description("33-34w")]
    Size33_34w = 1233,
    [EnumMember]
    [Description("35-36w")]
    Size35_36w = 1235,
    [EnumMember]
    [Description("37-38w")]
    Size37_38w = 1237,
    [EnumMember]
    [Description("39-40w")]
    Size39_40w = 1239,
    [EnumMember]
    [Description("41-42w")]
    Size41_42w = 1241,
    [EnumMember]
    [Description("43-44w")]
    Size43_44w = 1243,
    [EnumMember]
    [Description("45-46w")]
    Size45_46w = 1245,
    [EnumMember]
    [Description("47-48w")]
    Size47_48w = 1247,
    [EnumMember]
    [Description("49-50w")]
    Size49_50w = 1249,
    [EnumMember]
    [Description("51-52w")]
    Size51_52w = 1251,
    [EnumMember]
    [Description("53-54w")]
    Size53_54w = 1253,
    /// <summary>
    /// Size55_56w at 1255 is the highest w code; the w block stays between 1025 and 1255, under
    /// 2000, where the s series starts.
    /// </summary>
    [EnumMember]
    [Description("55-56w")]
    Size55_56w = 1255,

    /// <summary>
    /// The s series adds 2000 to the plain size, so Size25s is 2025, and the thousands digit alone
    /// separates s codes (2) from w codes (1) and plain ones (0).
    /// </summary>
    [EnumMember]
    [Description("25s")]
    Size25s = 2025,

    [EnumMember]
    [Description("26s")]
    Size26s = 2026,

    [EnumMember]
    [Description("27s")]
    Size27s = 2027,

    [EnumMember]
    [Description("28s")]
    Size28s = 2028,

    [EnumMember]
    [Description("29s")]
    Size29s = 2029,

    [EnumMember]
    [Description("30s")]
    Size30s = 2030,

    [EnumMember]
    [Description("31s")]
    Size31s = 2031,

    [EnumMember]
    [Description("32s")]
    Size32s = 2032,

    [EnumMember]
    [Description("33s")]
    Size33s = 2033,

    [EnumMember]
    [Description("34s")]
    Size34s = 2034,

    [EnumMember]
    [Description("35s")]
    Size35s = 2035,

    [EnumMember]
    [Description("36s")]
    Size36s = 2036,

    [EnumMember]
    [Description("37s")]
    Size37s = 2037,

    [EnumMember]
    [Description("38s")]
    Size38s = 2038,

    [EnumMember]
    [Description("39s")]
    Size39s = 2039,

    [EnumMember]
    [Description("40s")]
    Size40s = 2040,

    [EnumMember]
    [Description("41s")]
    Size41s = 2041,

    [EnumMember]
    [Description("42s")]
    Size42s = 2042,

    [EnumMember]
    [Description("43s")]
    Size43s = 2043,

    [EnumMember]
    [Description("44s")]
    Size44s = 2044,

    [EnumMember]
    [Description("45s")]
    Size45s = 2045,

    [EnumMember]
    [Description("46s")]
    Size46s = 2046,

    [EnumMember]
    [Description("47s")]
    Size47s = 2047,

    [EnumMember]
    [Description("48s")]
    Size48s = 2048,

    [EnumMember]
    [Description("49s")]
    Size49s = 2049,

    [EnumMember]
    [Description("50s")]
    Size50s = 2050,

    [EnumMember]
    [Description("51s")]
    Size51s = 2051,

    [EnumMember]
    [Description("52s")]
    Size52s = 2052,

    [EnumMember]
    [Description("53s")]
    Size53s = 2053,

    [EnumMember]
    [Description("54s")]
    Size54s = 2054,

    [EnumMember]
    [Description("55s")]
    Size55s = 2055,
    [EnumMember]
    [Description("56s")]
    Size56s = 2056,
    /// <summary>
    /// Paired s sizes follow the same rule with 2000 added: Size25_26s is 2000 + 225 = 2225, and
    /// 2226 names no member.
    /// </summary>
    [EnumMember]
    [Description("25-26s")]
    Size25_26s = 2225,
    [EnumMember]
    [Description("27-28s")]
    Size27_28s = 2227,
    [EnumMember]
    [Description("29-30s")]
    Size29_30s = 2229,
    [EnumMember]
    [Description("31-32s")]
    Size31_32s = 2231,
    [EnumMember]
    [Description("33-34s")]
    Size33_34s = 2233,
    [EnumMember]
    [Description("35-36s")]
    Size35_36s = 2235,
    [EnumMember]
    [Description("37-38s")]
    Size37_38s = 2237,
    [EnumMember]
    [Description("39-40s")]
    Size39_40s = 2239,
    [EnumMember]
    [Description("41-42s")]
    Size41_42s = 2241,
    [EnumMember]
    [Description("43-44s")]
    Size43_44s = 2243,
    [EnumMember]
    [Description("45-46s")]
    Size45_46s = 2245,
    [EnumMember]
    [Description("47-48s")]
    Size47_48s = 2247,
    [EnumMember]
    [Description("49-50s")]
    Size49_50s = 2249,
    [EnumMember]
    [Description("51-52s")]
    Size51_52s = 2251,
    [EnumMember]
    [Description("53-54s")]
    Size53_54s = 2253,
    /// <summary>
    /// Size55_56s at 2255 is the largest value in the enum; an integer outside the listed codes
    /// still casts to this type but matches no member, and Enum.IsDefined returns false for it.
    /// </summary>
    [EnumMember]
    [Description("55-56s")]
    Size55_56s = 2255,

  }
}
