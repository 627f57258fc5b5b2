using System;

namespace VisuPress.UpdateService
{
  /// <summary>
  /// Top-level map of distribution links. Each link is to be checked in array order, so order sets
  /// precedence.
  /// </summary>
  public interface IUpdateDistributionMap
  {
    /// <summary>
    /// Gets the version of the format.
    /// </summary>
    Version FormatVersion { get; }

    /// <summary>
    /// Gets a list of distribution full version links that should be checked (in order).
    /// </summary>
    DistributionLink[] CheckInVersionList { get; }
  }
}
