using System;

namespace VisuPress.UpdateService
{
  /// <summary>
  /// A distribution link applies only to the check-in versions named in SupportedVersions.
  /// </summary>
  public interface IDistributionLink
  {
    /// <summary>
    /// Gets the version of the format.
    /// </summary>
    Version FormatVersion { get; }

    /// <summary>
    /// Gets the supported check-in versions.
    /// </summary>
    string[] SupportedVersions { get; }

    /// <summary>
    /// Gets the full version of the software distribution.
    /// </summary>
    string Link { get; }
  }
}
