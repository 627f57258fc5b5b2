/*
 * Describes one distribution link: a link string plus the version strings it serves, with a format
 * version, all written through the data contract serializer.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace VisuPress.UpdateService
{
    [DataContract]
    public class DistributionLink : IDistributionLink
    {
        #region Data members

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

        /// <summary>
        /// The format version is stored as a string under the JSON name FormatVersion, and the
        /// FormatVersion property parses it with new Version on each read.
        /// </summary>
        [DataMember(Name = nameof(FormatVersion))]
        private string m_strFormatVersion { get; set; } = "1.0.0.0";


        [DataMember]
        public virtual string[] SupportedVersions { get; protected set; } = new string[0];
        #endregion

        #region Constructor / Destructor
        public DistributionLink()
        {

        }

        /// <summary>
        /// Copies the array so later changes to the caller's array do not reach this instance; a
        /// null array throws.
        /// </summary>
        public DistributionLink(string[] arrSupportedVersions, string link)
        {
            SupportedVersions = new string[arrSupportedVersions.Length];
            Array.Copy(arrSupportedVersions, SupportedVersions, arrSupportedVersions.Length);
            Link = link;
        }
        #endregion

        #region Property members

        [DataMember]
        public virtual string Link { get; protected set; }

        #endregion
    }


}
