using System;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Interface for LastMofified
    /// </summary>
    public interface ILastModified
    {
        /// <summary>
        /// Get - Retrieve last modified
        /// </summary>
        DateTimeOffset LastModified { get; set; }
    }
}
