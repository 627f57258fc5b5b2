
namespace MeasuringComponents
{
  /// <summary>
  /// Represents modes for <see cref="Zone"/> drawing.
  /// </summary>
  public enum ZoneDraw
  {
    /// <summary>
    /// None is 0 and so is the default mode.
    /// </summary>
    None,
    SelectedOnly,
    All
  }
}
