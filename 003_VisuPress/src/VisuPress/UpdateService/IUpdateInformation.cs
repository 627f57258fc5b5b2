using System;

namespace VisuPress.UpdateService
{
  /// <summary>
  /// Describes one available update. The version string lists and the build hash lists let a client
  /// include or exclude specific versions and builds from this update.
  /// </summary>
  public interface IUpdateInformation
  {
    /// <summary>
    /// Gets the version of the format.
    /// </summary>
    Version FormatVersion { get; }

    /// <summary>
    /// Gets the name of the version information.
    /// </summary>
    string AvailableVersionName { get; }

    /// <summary>
    /// Gets the version of the check-in version.
    /// </summary>
    Version AvailableVersion { get; }

    /// <summary>
    /// Gets the hyper text link to the page that contains the software link.
    /// </summary>
    string PageLink { get; }

    /// <summary>
    /// Gets the hyper text link to the new software download location.
    /// </summary>
    string DownloadLink { get; }
    
    /// <summary>
    /// Gets the black list that contains updates that should not performed.
    /// </summary>
    string[] BlackList { get; }

    /// <summary>
    /// Gets the white list that contains updates that can be executed.
    /// </summary>
    string[] WhiteList { get; }

    /// <summary>
    /// Gets the build hash of the new available version.
    /// </summary>
    string AvailableVersionBuildHash { get; }

    /// <summary>
    /// This list contains build hashes of software version that should not be updated to.
    /// </summary>
    string[] BlackListBuildHash { get; }

    /// <summary>
    /// This list contains build hashes of software version that can be updated to.
    /// </summary>
    string[] WhiteListBuildHash { get; }
  }
}
