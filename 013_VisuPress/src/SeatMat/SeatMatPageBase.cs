using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using MasterDataComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// Base of the seat-mat measurement page: the seat-mat connection manager, the page's own
    /// settings, the main window's screens it opens and the list of files a download works through.
    /// </summary>
    public abstract class SeatMatPageBase : MeasurementPageBase
    {
        #region PRIVATE FIELDS
        private DownloadFileBusyStatus m_DownloadFileState = DownloadFileBusyStatus.Free;
        #endregion

        /// <summary>
        /// The page keeps its own visualizer for its one mat: the app-wide instance (GetInstance)
        /// holds the two insoles of the PlantaPress page.
        /// </summary>
        protected SeatMatPageBase() : base(new MatrixVisualizationViewSingleton(1))
        {
        }

        #region This page
        /// <summary>
        /// The page's own settings, read as ThisPage.X by the pieces.
        /// </summary>
        public SeatMatPageBase ThisPage => this;

        public ConnectionManagerType ConnectionManagerType => ConnectionManagerType.SeatMat;

        /// <summary>
        /// True when the connected mats keep several records (firmware 2.8.0 or newer, see
        /// DeviceSetInfo_SeatMat.CompareForClientCompatibility).
        /// </summary>
        public bool MultiFileRecordingAllowed => VisuPressApp.SeatMat_MultiFileRecordingAllowed;

        public bool TimerRecordingAllowed => VisuPressApp.SeatMat_TimerRecordingAllowed;

        /// <summary>
        /// A stopped record may be kept from the live stream instead of being downloaded.
        /// </summary>
        public bool FastSaveRecordAllowed => VPResX.Settings.Default.SeatMat_FastSaveRecordAllowed;

        /// <summary>
        /// Records are downloaded even when their header does not match the current master data.
        /// </summary>
        public bool IgnoreDownloadRestrictions => VPResX.Settings.Default.SeatMat_IgnoreDownloadRestrictions;

        /// <summary>
        /// File names of the records the mats write begin with this prefix.
        /// </summary>
        public string InternalRecordFileNamePrefix => VPResX.Settings.Default.SeatMat_InternalRecordFileNamePrefix;

        public SeatMat.ConnectionScreen MainWindowConnectionScreen => VisuPressMainWindow.SeatMat_ConnectionScreen;
        #endregion

        #region Connection
        /// <summary>
        /// The connection manager of the seat mats.
        /// </summary>
        public override IMatrixConnectionManager ConnectionManager => VisuPressApp.SeatMat_ConnectionManager;
        #endregion

        #region Screens of the main window
        protected Task<bool> ShowConnectionSelection(InitSelection onInitSelection, SelectionFinished onSelectionFinished)
        {
            return ((ISeatMatConnectionSelection)VisuPressMainWindow).ShowConnections(onInitSelection, onSelectionFinished);
        }

        protected void CloseConnectionSelection()
        {
            ((ISeatMatConnectionSelection)VisuPressMainWindow).CloseConnections();
        }

        protected Task<bool> ShowDownloadSelection(InitSelectionAsync onInitSelection, SelectionFinishedExtAsync onSelectionFinished)
        {
            return ((ISeatMatDownloadSelection)VisuPressMainWindow).ShowSelection(onInitSelection, onSelectionFinished);
        }

        protected void CloseDownloadSelection()
        {
            ((ISeatMatDownloadSelection)VisuPressMainWindow).CloseSelection();
        }

        #endregion

        #region Record download
        /// <summary>
        /// The files of the current download.
        /// </summary>
        public List<DeviceFileInfo> DownloadFileList => m_lstDownloadFiles;

        public DownloadFileBusyStatus DownloadFileState
        {
            get { return m_DownloadFileState; }
            set { m_DownloadFileState = value; NotifyPropertyChanged(); }
        }
        #endregion
    }

    /// <summary>
    /// Whether a file download is being prepared.
    /// </summary>
    public enum DownloadFileBusyStatus
    {
        Free = 0,
        Busy
    }
}
