/*
 * Holds an ordered list of DistributionLink entries and picks the link whose supported versions
 * match a given version. GetLinkForCheckinVersion walks the list front to back and uses the first
 * entry with any matching version string. FormatVersion is kept as a serialized string the same
 * way as in DistributionLink.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using VisuPress.Extensions;
using System.ComponentModel.DataAnnotations;

namespace VisuPress.UpdateService
{
    [DataContract]
    [KnownType(typeof(DistributionLink))]
    public class UpdateDistributionMap : IUpdateDistributionMap
    {
        #region Data members

        [DataMember]
        public virtual DistributionLink[] CheckInVersionList { get; set; } = new DistributionLink[0];

        [DataMember(Name = nameof(FormatVersion))]
        private string m_strFormatVersion { get; set; } = "1.0.0.0";
        #endregion

        #region Constructor / Destructor
        public UpdateDistributionMap()
        {

        }

        /// <summary>
        /// The array itself is copied, but its DistributionLink objects are shared with the caller.
        /// </summary>
        public UpdateDistributionMap(DistributionLink[] checkInVersionList)
        {
            CheckInVersionList = new DistributionLink[checkInVersionList.Length];
            Array.Copy(checkInVersionList, CheckInVersionList, checkInVersionList.Length);
        }
        #endregion

        #region Property members
        [NotMapped]
        public Version FormatVersion
        {
            get
            {
                return new Version(m_strFormatVersion);
            }
            protected set
            {
                m_strFormatVersion = value.ToString();
            }
        }

        #endregion

        #region IUpdateDistributionMap implementation members

        /// <summary>
        /// Returns null when the list is null or any exception occurs, for example on a null entry
        /// in the list. Returns an empty string when no entry matches, and otherwise the matching
        /// entry's Link. The first matching entry wins: if a version matches strings in both the
        /// first and the third entry, the first entry's Link is returned.
        /// </summary>
        public virtual string GetLinkForCheckinVersion(Version version)
        {

            try
                {
                    if (CheckInVersionList == null)
                    {
                        return null;
                    }

                    DistributionLink locMatchingDistributionLink = null;
                    foreach (var distributionLink in CheckInVersionList)
                    {
                        bool bLocHasFoundMatch = false;
                        foreach (var supportedVersion in distributionLink.SupportedVersions)
                        {
                            // Which strings count as a match is decided by the
                            // ValidateVersionMatch extension.
                            if (version.ValidateVersionMatch(supportedVersion))
                            {
                                bLocHasFoundMatch = true;
                                break;
                            }
                        }

                        if (bLocHasFoundMatch)
                        {
                            locMatchingDistributionLink = distributionLink;
                            break;
                        }
                    }


                    if (locMatchingDistributionLink != null)
                    {
                        return locMatchingDistributionLink.Link;
                    }

                    return "";

                }
                catch
                {
                }

                return null;
        }

        #endregion
    }
}
