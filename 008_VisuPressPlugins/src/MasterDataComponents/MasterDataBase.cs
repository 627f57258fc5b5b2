using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VisuPress.CoreTypes;

namespace MasterDataComponents
{
    /// <summary>
    /// Master data of one customer as the application works with it: its id, its data folder,
    /// whether it is selected in a list, which record is to be opened next, and saving through
    /// the collection that holds it.
    /// </summary>
    [DataContract]
    public class MasterDataBase : HumanPatientDataCore, INotifyPropertyChanged
    {
        private bool m_bIsSelected = false;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The id; the same value as Guid.
        /// </summary>
        public Guid Id
        {
            get { return Guid; }
            set { Guid = value; }
        }

        public bool IsSelected
        {
            get { return m_bIsSelected; }
            set
            {
                if (m_bIsSelected != value)
                {
                    m_bIsSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// The record a measurement page opens when it is shown next; null when none.
        /// </summary>
        public string RecordFileToOpen { get; set; } = null;

        /// <summary>
        /// The folder of this customer's files in the database folder.
        /// </summary>
        public string DataFolderPath => Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), DataFolderName);

        /// <summary>
        /// The first line of the remarks.
        /// </summary>
        public string RemarksShortString
        {
            get
            {
                if (string.IsNullOrEmpty(Remarks))
                    return "";
                return Remarks.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
        }

        /// <summary>
        /// The collection that loaded or added this master data and stores it.
        /// </summary>
        public MasterDataCollectionBase OwnerCollection { get; set; }

        public Task<bool> SaveMasterDataAsync()
        {
            return OwnerCollection.SaveDataAsync((HumanPatientData)this);
        }
    }
}
