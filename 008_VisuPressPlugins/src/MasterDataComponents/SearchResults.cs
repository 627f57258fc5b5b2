using System.ComponentModel;
using System.Windows.Media;

namespace MasterDataComponents
{
    /// <summary>
    /// One hit of a master data search: either a master data or a tag. The selection of a master
    /// data hit is the master data's own, so deselecting the collection deselects its hits.
    /// </summary>
    public class SearchResults<TMasterData, TTag> : INotifyPropertyChanged
        where TMasterData : MasterDataBase
        where TTag : class
    {
        private bool m_bIsTagSelected = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public SearchResults(TMasterData masterData, TTag masterDataTag)
        {
            MasterData = masterData;
            MasterDataTag = masterDataTag;
            if (MasterData != null)
            {
                MasterData.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(MasterDataBase.IsSelected))
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                    }
                };
            }
        }

        public TMasterData MasterData { get; }

        public TTag MasterDataTag { get; }

        public bool IsMasterData => MasterData != null;

        public bool IsMasterDataTag => MasterDataTag != null;

        /// <summary>
        /// The brush a selected hit is drawn with.
        /// </summary>
        public SolidColorBrush DefaultSelectedColorBrush { get; set; }

        public bool IsSelected
        {
            get { return IsMasterData ? MasterData.IsSelected : m_bIsTagSelected; }
            set
            {
                if (IsMasterData)
                {
                    MasterData.IsSelected = value;
                }
                else if (m_bIsTagSelected != value)
                {
                    m_bIsTagSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
    }
}
