/*
 * Represents one bindable option entry with an id, label, tooltip, value, on/off state and
 * visibility. The private fields carry the data-contract names, so serialization reads and writes
 * the fields directly and skips the property setters and their change notifications. Each public
 * setter raises PropertyChanged with its own property name on every assignment, even when the
 * value does not change.
 */
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;

namespace Helpers
{
    [DataContract(Name = "OptionItem")]
    public class OptionItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name only when no argument is given; the setters
        /// below pass their names explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The serialized contract uses the DataMember names, not the field names, so renaming a
        /// field leaves the stored format unchanged.
        /// </summary>
        [DataMember(Name = "OptionId")]
        private string m_strOptionId = "";

        [DataMember(Name = "OptionLabel")]
        private string m_strOptionLabel = "";

        [DataMember(Name = "OptionTooltip")]
        private string m_strOptionTooltip = "";

        [DataMember(Name = "OptionValue")]
        private string m_strOptionValue = "";

        [DataMember(Name = "OptionState")]
        private bool m_bOptionState = false;

        [DataMember(Name = "Visibility")]
        private Visibility m_Visibility = Visibility.Visible;

        // Constructors
        public OptionItem() { }

        /// <summary>
        /// The label defaults to the id, and tooltip and value start empty, so an item built this
        /// way shows its id as text.
        /// </summary>
        public OptionItem(string optionId, bool optionState, Visibility visibility = Visibility.Visible)
        {
            this.m_strOptionId = optionId;
            this.m_strOptionLabel = this.m_strOptionId;
            this.m_strOptionTooltip = "";
            this.m_strOptionValue = "";
            this.m_bOptionState = optionState;
            this.m_Visibility = visibility;
        }

        public OptionItem(string optionId, string optionLabel, bool optionState, Visibility visibility = Visibility.Visible)
        {
            this.m_strOptionId = optionId;
            this.m_strOptionLabel = optionLabel;
            this.m_strOptionTooltip = "";
            this.m_strOptionValue = "";
            this.m_bOptionState = optionState;
            this.m_Visibility = visibility;
        }

        public string OptionId
        {
            get { return m_strOptionId; }
            // The string passed must equal the property name exactly, or bound views will not
            // refresh for this property.
            set { m_strOptionId = value; NotifyPropertyChanged("OptionId"); }
        }

        public string OptionLabel
        {
            get { return m_strOptionLabel; }
            set { m_strOptionLabel = value; NotifyPropertyChanged("OptionLabel"); }
        }

        public string OptionTooltip
        {
            get { return m_strOptionTooltip; }
            set { m_strOptionTooltip = value; NotifyPropertyChanged("OptionTooltip"); }
        }

        public string OptionValue
        {
            get { return m_strOptionValue; }
            set { m_strOptionValue = value; NotifyPropertyChanged("OptionValue"); }
        }

        public bool OptionState
        {
            get { return m_bOptionState; }
            set { m_bOptionState = value; NotifyPropertyChanged("OptionState"); }
        }

        public Visibility Visibility
        {
            get { return m_Visibility; }
            set { m_Visibility = value; NotifyPropertyChanged("Visibility"); }
        }
    }
}
