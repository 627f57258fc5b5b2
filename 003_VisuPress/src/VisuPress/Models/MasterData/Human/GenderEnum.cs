/*
 * Three gender choices with display text; the values are implicit, so Male is 0, Female 1 and
 * Other 2, and reordering the members changes them.
 */
using System.ComponentModel;
using System.Resources;
using System.Runtime.Serialization;

namespace VisuPress.Models.MasterData.Human
{
  #region enum Gender

  [DataContract]
  public enum GenderEnum
  {
    [EnumMember]
    [Description("Male")]
    Male,

    [EnumMember]
    [Description("Female")]
    Female,

    [EnumMember]
    [Description("Other")]
    Other
  }

  #endregion

}
