/*
 * A concrete note item that adds a symbol string and fixes FrameIndex at -1 and Label at empty. At
 * construction and after deserialization it normalizes the marker type: a marker becomes
 * LiveMarker unless it is AnalyseMarker or ReferenceMarker, and a non-marker becomes NoneMarker
 * unless it is Diagnosis. CopyTo overwrites another instance only when both share account number
 * and id.
 */
using System;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    [DataContract(Name = "RemarkItem")]
    [KnownType(typeof(MarkerType))]
    [KnownType(typeof(ReferenceMarkerType))]
    public class RemarkItemCore : NoteItemCore
    {

        #region Members
        /// <summary>
        /// Default symbol string. OnDeserialized restores it when deserialization leaves it null.
        /// </summary>
        [DataMember(Name = "SymbolText")]
        protected String m_SymbolText = "\xE932";
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// base(other) has already copied most values. This writes MarkerType and IsMarker straight
        /// into the fields, so IsMarker is taken from the source as is instead of derived, and it
        /// adds SymbolText.
        /// </summary>
        public RemarkItemCore(RemarkItemCore other) : base(other)
        {
            AccountNumber = other.AccountNumber;
            m_guid = other.Id;
            this.m_Version = other.Version;
            this.m_CreationDateTime = other.CreationDateTime;
            this.m_LastChangedDateTime = other.LastChangedDateTime;
            this.m_bIsMarker = other.IsMarker;
            this.m_MarkerType = other.MarkerType;
            this.m_SymbolText = other.SymbolText;
            this.m_Text = other.Text;
            this.Tag = other.Tag;

        }

        /// <summary>
        /// The base constructor has already set NoneMarker, so IsMarker is false and the else
        /// branch keeps NoneMarker. A default instance therefore always starts as a non-marker.
        /// </summary>
        public RemarkItemCore() : base()
        {
            //we never want a MarkerType 0, thats the NoteBase class
            if (this.IsMarker)
            {
                if (this.MarkerType != MarkerType.AnalyseMarker && this.MarkerType != MarkerType.ReferenceMarker)
                {
                    this.MarkerType = MarkerType.LiveMarker;
                }                
            }
            else
            {
                if (m_MarkerType != MarkerType.Diagnosis)
                {
                    m_MarkerType = MarkerType.NoneMarker;
                }
            }

        }

        /// <summary>
        /// Runs the same normalization as the default constructor, after the base constructor has
        /// set the text and both dates.
        /// </summary>
        public RemarkItemCore(string strText) : base(strText)
        {
            //we never want a MarkerType 0, thats the NoteBase class
            if (this.IsMarker)
            {
                if (this.MarkerType != MarkerType.AnalyseMarker && this.MarkerType != MarkerType.ReferenceMarker)
                {
                    this.MarkerType = MarkerType.LiveMarker;
                }
            }
            else
            {
                if (m_MarkerType != MarkerType.Diagnosis)
                {
                    m_MarkerType = MarkerType.NoneMarker;
                }
            }

        }

        /// <summary>
        /// Throws unless account number and id both match, so this only synchronizes two copies of
        /// the same record. Fields are written directly, without PropertyChanged on the target,
        /// except Tag, which goes through its setter.
        /// </summary>
        public void CopyTo(RemarkItemCore other)
        {

            if (other.AccountNumber != this.AccountNumber)
            {
                throw new Exception("Relation key 'Accountnumber' does not match!"); //always check
            }

            if (other.Id != this.Id)
            {
                throw new Exception("Primary key 'RemarkId' does not match!"); //always check
            }

            //we skip the PK ID in this case but proof equality
            other.m_guid = this.Id;
            other.AccountNumber = this.AccountNumber;
            other.m_Version = this.Version;
            other.m_CreationDateTime = this.CreationDateTime;
            other.m_LastChangedDateTime = this.LastChangedDateTime;
            other.m_bIsMarker = this.IsMarker;
            other.m_MarkerType = this.MarkerType;
            other.m_SymbolText = this.SymbolText;
            other.m_Text = this.Text;
            other.Tag = this.Tag;

        }

        #endregion

        #region Properties

        public String SymbolText
        {
            get
            {
                return m_SymbolText;
            }
            set
            {
                this.m_SymbolText = value;
                NotifyPropertyChanged("SymbolText");
            }
        }

        public override Int32 FrameIndex
        {
            get
            {
                // Always -1, and assignments are ignored.
                return -1;
            }
            set
            {
            }
        }

        public override String Label
        {
            get
            {
                // Always empty, and assignments are ignored.
                return "";
            }
            set
            {
            }
        }


        #endregion

        #region UtilityMethods

        [OnSerializing]
        protected void OnSerializing(StreamingContext context)
        {
        }

        /// <summary>
        /// DataContract deserialization runs neither constructors nor field initializers, so a
        /// symbol missing from the data would stay null. That is why it is reset here. The marker
        /// rule matches the constructors but writes the field directly, so no change notifications
        /// are raised.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserialized(StreamingContext sc)
        {
            //we never want null strings
            if (m_SymbolText == null || m_SymbolText == null)
            {
                m_SymbolText = "\xE932";
            }


            //we never want a MarkerType 0, thats the NoteBase class
            if (this.IsMarker)
            {
                if (this.MarkerType != MarkerType.AnalyseMarker && this.MarkerType != MarkerType.ReferenceMarker)
                {
                    m_MarkerType = MarkerType.LiveMarker;
                }
            }
            else
            {
                if (m_MarkerType != MarkerType.Diagnosis)
                {
                    m_MarkerType = MarkerType.NoneMarker;
                }
            }
        }
        #endregion
    }
}
