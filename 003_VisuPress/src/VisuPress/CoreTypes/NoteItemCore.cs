/*
 * Abstract base for note items that carry an id, a version, creation and change times, text, a
 * marker type and a tag, stored through DataContract under the name "NoteItemBase". Setters raise
 * PropertyChanged, and setting MarkerType also derives IsMarker and signals IsDiagnosis, so
 * bindings on derived values refresh. Derived classes supply FrameIndex and Label.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Threading;


namespace VisuPress.CoreTypes
{
    /// <summary>
    /// KnownType lets the DataContract serializer handle these types where a member is declared
    /// more generally, such as the object-typed Tag.
    /// </summary>
    [DataContract(Name = "NoteItemBase")]
    [KnownType(typeof(MarkerType))]
    [KnownType(typeof(ReferenceMarkerType))]
    [KnownType(typeof(ReferencePoint))]
    [KnownType(typeof(ReferenceMarkerData))]
    public abstract class NoteItemCore : INotifyPropertyChanged, IMarkerItem
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Members

        /// <summary>
        /// Only the fields marked DataMember are part of the contract. AccountNumber, an
        /// auto-property without DataMember, and the abstract FrameIndex and Label are not
        /// serialized by it.
        /// </summary>
        [DataMember(Name = "Version")]
        protected double m_Version;

        [DataMember(Name = "Id")]
        protected Guid m_guid;

        [DataMember(Name = "LastChangedDateTime")]
        protected System.DateTime m_LastChangedDateTime;

        [DataMember(Name = "CreationDateTime")]
        protected DateTime m_CreationDateTime;

        [DataMember(Name = "Text")]
        protected string m_Text;

        [DataMember(Name = "MarkerType")]
        protected MarkerType m_MarkerType;

        [DataMember(Name = "IsMarker")]
        protected bool m_bIsMarker;

        [DataMember(Name = "Tag")]
        protected System.Object m_oTag;
        #endregion

        public abstract Int32 FrameIndex
        {
            get;
            set;
        }


        public abstract String Label
        {
            get;
            set;
        }


        #region Constructors & Destructors

        /// <summary>
        /// The copy takes over the source's Id, so both objects represent the same item, and it
        /// shares the same Tag reference. MarkerType goes through its setter, so IsMarker is
        /// derived again rather than copied. The placeholder values set first are overwritten at
        /// once, and a null argument fails on the first member access.
        /// </summary>
        public NoteItemCore(NoteItemCore other)
        {
            m_LastChangedDateTime = (System.DateTime.MinValue).ToUniversalTime() + TimeSpan.FromSeconds(1);
            m_CreationDateTime = (System.DateTime.MinValue).ToUniversalTime() + TimeSpan.FromSeconds(1);
            m_Text = "";
            //=> **hack: for roundtrip since DateTime kind does not seem to be handeled by JSON

            AccountNumber = other.AccountNumber;
            m_guid = other.Id;
            this.m_Version = other.Version;
            this.m_CreationDateTime = other.CreationDateTime;
            this.m_LastChangedDateTime = other.LastChangedDateTime;
            this.m_Text = other.Text;
            this.MarkerType = other.MarkerType;
            this.Tag = other.Tag;
        }

        /// <summary>
        /// Gets a new Guid and the version from the application settings. Both dates stay at the
        /// MinValue-plus-one-second placeholder instead of the current time. MarkerType NoneMarker
        /// through the setter leaves IsMarker false.
        /// </summary>
        public NoteItemCore()
        {
            m_LastChangedDateTime = (System.DateTime.MinValue).ToUniversalTime() + TimeSpan.FromSeconds(1);
            m_CreationDateTime = (System.DateTime.MinValue).ToUniversalTime() + TimeSpan.FromSeconds(1);
            m_Text = "";

            m_guid = Guid.NewGuid();
            m_Version = VisuPressBaseComponents.Properties.Settings.Default.RemarkItemVersion;
            this.MarkerType = MarkerType.NoneMarker;
        }

        public NoteItemCore(string strText)
        {
            m_LastChangedDateTime = (System.DateTime.MinValue).ToUniversalTime() + TimeSpan.FromSeconds(1);
            m_CreationDateTime = (System.DateTime.MinValue).ToUniversalTime() + TimeSpan.FromSeconds(1);
            m_Text = "";
            //=> **hack: for roundtrip since DateTime kind does not seem to be handeled by JSON

            m_guid = Guid.NewGuid();
            m_Version = VisuPressBaseComponents.Properties.Settings.Default.RemarkItemVersion;
            this.Text = strText;
            // Both dates get the same UtcNow instant, so a new item counts as unchanged since
            // creation.
            this.CreationDateTime = System.DateTime.UtcNow;
            this.LastChangedDateTime = this.CreationDateTime;
            this.MarkerType = MarkerType.NoneMarker;
        }

        #endregion

        #region Properties

        /// <summary>
        /// There is no public setter. The value is set by the constructors and by RemarkItemCore
        /// through the protected field.
        /// </summary>
        public Double Version
        {
            get
            {
                return m_Version;
            }
        }

        public Guid Id
        {
            get
            {
                return m_guid;
            }
            set
            {
                this.m_guid = value;
            }
        }

        public virtual System.DateTime LastChangedDateTime
        {
            get
            {
                return m_LastChangedDateTime;
            }
            set
            {
                // LastChangedDateTimeString is derived from this value, so both names are
                // signalled to refresh bindings.
                this.m_LastChangedDateTime = value;
                NotifyPropertyChanged("LastChangedDateTime");
                NotifyPropertyChanged("LastChangedDateTimeString");
            }
        }

        public virtual String LastChangedDateTimeString
        {
            get
            {
                var format = "G";
                // ToLocalTime treats a value of kind Unspecified as UTC. The "G" pattern gives the
                // general date and long time in the current thread's culture.
                return this.m_LastChangedDateTime.ToLocalTime().ToString(format, Thread.CurrentThread.CurrentCulture);
            }
        }

        public virtual DateTime CreationDateTime
        {
            get
            {
                return this.m_CreationDateTime;
            }
            set
            {
                this.m_CreationDateTime = value;
                NotifyPropertyChanged("CreationDateTime");
                NotifyPropertyChanged("CreationDateTimeString");
            }
        }

        public virtual String CreationDateTimeString
        {
            get
            {
                var format = "G";
                return this.m_CreationDateTime.ToLocalTime().ToString(format, Thread.CurrentThread.CurrentCulture);
            }
        }

        public string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                this.m_Text = value;
                NotifyPropertyChanged("Text");
            }
        }

        public MarkerType MarkerType
        {
            get
            {
                return m_MarkerType;
            }
            set
            {
                m_MarkerType = value;
                // Any value ordered at or below NoneMarker counts as not a marker, so this depends
                // on the enum's order. IsDiagnosis is signalled because it is derived from
                // m_MarkerType.
                if(m_MarkerType <= MarkerType.NoneMarker)
                {
                    IsMarker = false;
                }
                else
                {
                    IsMarker = true;
                }
                NotifyPropertyChanged("MarkerType");
                NotifyPropertyChanged("IsDiagnosis");
                
            }
        }

        /// <summary>
        /// The public setter can make IsMarker disagree with MarkerType until the next MarkerType
        /// assignment overwrites it.
        /// </summary>
        public bool IsMarker
        {
            get
            {
                return m_bIsMarker;
            }
            set
            {
                m_bIsMarker = value;
                NotifyPropertyChanged("IsMarker");
            }
        }

        public bool IsDiagnosis
        {
            get
            {
                if(m_MarkerType == MarkerType.Diagnosis)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Used as the relation key that RemarkItemCore.CopyTo compares before copying.
        /// </summary>
        public virtual System.String AccountNumber
        {
            get;
            set;
        }

        public object Tag
        {
            get
            {
                return m_oTag;
            }
            set
            {
                m_oTag = value;
                NotifyPropertyChanged("Tag");
            }
        }

        #endregion

    }


}
