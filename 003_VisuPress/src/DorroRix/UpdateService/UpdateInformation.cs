/*
 * Carries the data about an available update as data contract members. These are its version and
 * name, its page, download and change log links, black and white lists with matching build-hash
 * lists, and a format version. Version values are kept as strings for serialization and parsed by
 * the Version properties.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace VisuPress.UpdateService
{
    [DataContract]
    public class UpdateInformation : IUpdateInformation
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
        /// Starts null, so reading AvailableVersion before a value is set or deserialized throws,
        /// because new Version(null) raises ArgumentNullException.
        /// </summary>
        [DataMember(Name = nameof(AvailableVersion))]
        private string m_strAvailableVersion { get; set; } = null;

        [DataMember(Name = nameof(FormatVersion))]
        private string m_strFormatVersion { get; set; } = "1.0.0.0";
        #endregion

        #region Constructor / Destructor
        public UpdateInformation()
        {

        }
        #endregion

        #region IUpdateInformation implementation

        [DataMember]
        public virtual string AvailableVersionName { get; set; } = null;

        /// <summary>
        /// Each read parses a new Version from the stored string; setting null throws because
        /// value.ToString() is called.
        /// </summary>
        [NotMapped]
        public virtual Version AvailableVersion
        {
            get
            {
                return new Version(m_strAvailableVersion);
            }
            set
            {
                m_strAvailableVersion = value.ToString();
            }
        }

        [DataMember]
        public virtual string PageLink { get; set; } = null;

        [DataMember]
        public virtual string DownloadLink { get; set; } = null;

        [DataMember]
        public virtual string ChangeLogLink { get; set; } = null;

        /// <summary>
        /// All list members start null rather than empty, so callers must check for null before
        /// iterating.
        /// </summary>
        [DataMember]
        public virtual string[] BlackList { get; set; } = null;
        [DataMember]
        public virtual string[] WhiteList { get; set; } = null;

        [DataMember]
        public virtual string AvailableVersionBuildHash { get; set; } = null;
        [DataMember]
        public virtual string[] BlackListBuildHash { get; set; } = null;
        [DataMember]
        public virtual string[] WhiteListBuildHash { get; set; } = null;

        #endregion
    }
}
