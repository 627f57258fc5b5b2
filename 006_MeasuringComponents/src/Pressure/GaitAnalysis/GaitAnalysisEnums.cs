using System.ComponentModel;
using System.Runtime.Serialization;

namespace MeasuringComponents.Pressure.GaitAnalysis
{
  /// <summary>
  /// Represents a mapping of <see cref="AnalyseTarget"/>.
  /// </summary>
  [DataContract]
  public enum AnalyseTarget // https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-runtime-serialization-enumerations
  {
    /// <summary>
    /// None is 0, so it is the default of an uninitialised target; other values follow declaration
    /// order.
    /// </summary>
    [Description("None")]
    [EnumMember()]
    None,
      
    [Description("Stand")]
    [EnumMember()]
    Stand,

    [Description("Step")]
    [EnumMember()]
    Step,

    [Description("GeneralContact")]
    [EnumMember()]
    GeneralContact,

    [Description("Custom")]
    [EnumMember()]
    Custom,
  }

  /// <summary>
  /// Enumerates the possible positions of a and within a event's specific interval.
  /// </summary>
  [DataContract]
  public enum GaitAnalysisTimeBlockPosition // https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-runtime-serialization-enumerations
  {
    /// <summary>
    /// Values are explicit and not contiguous: NotContained is -1 and value 2 is unused, so code
    /// must not treat these as a dense range.
    /// </summary>
    [Description("NotContained")]
    [EnumMember()]
    NotContained = -1,
        
    [Description("Start")]
    [EnumMember()]
    Start = 0,
    
    [Description("Contained")]
    [EnumMember()]
    Contained = 1,
    
    [Description("End")]
    [EnumMember()]
    End = 3,
  }

}
