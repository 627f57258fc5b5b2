/*
 * Holds the page's bound state. Each settable property stores into its backing field through
 * SetAndNotify, which raises a change notification for that property. A few properties are
 * computed on every read: from settings, from other fields, or from the tara thresholds of the
 * shown mats in IsTaraSet. Two setters also notify a dependent computed property: IsPlaying
 * notifies PlayPauseButtonText, and PressureUnitTextDevice notifies PressureUnitText. The methods
 * in the page's other partial files drive the mode, visibility and enabled flags declared here,
 * for example StartPlayMode and StartNoneMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers.Space3D;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The page's bound properties: what is shown, what may be clicked, the texts and values of
    /// the current record and the live data.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        /// <summary>
        /// Assigns and then always notifies, even when the new value equals the old one, so
        /// bindings refresh on every set. CallerMemberName fills in the calling property's name, so
        /// CurrentFrame's setter raises "CurrentFrame". A call from outside a property setter must
        /// pass the name explicitly.
        /// </summary>
        private void SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            field = value;
            NotifyPropertyChanged(propertyName);
        }

        #region Current record
        public SeatMatDataRecord CurrentDataRecord
        {
            get { return m_CurrentDataRecord; }
            set { SetAndNotify(ref m_CurrentDataRecord, value); }
        }

        /// <summary>
        /// These overrides give the base class the record and device set this page shows, so
        /// base-class code that reads ShownDataRecord sees CurrentDataRecord and null when no
        /// record is loaded.
        /// </summary>
        protected override MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase ShownDataRecord => CurrentDataRecord;
        protected override FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo ShownDeviceSetInfo => CurrentDeviceSetInfo;

        /// <summary>
        /// The record that is filled from the live stream while the mats record.
        /// </summary>
        public SeatMatDataRecord CurrentFastDataRecord
        {
            get { return m_CurrentFastDataRecord; }
            set { SetAndNotify(ref m_CurrentFastDataRecord, value); }
        }

        /// <summary>
        /// This setter does not clamp the index. SetPlayerToFrameCore clamps it into 0..frame
        /// count−1, so with 500 frames a request for 600 shows frame 499 and a request for −3 shows
        /// frame 0.
        /// </summary>
        private int m_nCurrentFrame = 0;
        /// <summary>
        /// Index of the frame of the current record that is shown.
        /// </summary>
        public int CurrentFrame
        {
            get { return m_nCurrentFrame; }
            set { SetAndNotify(ref m_nCurrentFrame, value); }
        }

        /// <summary>
        /// LoadRecordFileAsync fills this from the loaded record's description. On a fast save,
        /// ChooseRecordHandlingFinishedAsync copies it back into the new record.
        /// </summary>
        private string m_strCurrentLoadedRecordDescription = "";
        public string CurrentLoadedRecordDescription
        {
            get { return m_strCurrentLoadedRecordDescription; }
            set { SetAndNotify(ref m_strCurrentLoadedRecordDescription, value); }
        }

        /// <summary>
        /// PlayFramesAsync sets this to the stopwatch time elapsed since playing started, once for
        /// each frame it shows.
        /// </summary>
        private TimeSpan m_RealPlayTime = TimeSpan.Zero;
        public TimeSpan RealPlayTime
        {
            get { return m_RealPlayTime; }
            set { SetAndNotify(ref m_RealPlayTime, value); }
        }

        /// <summary>
        /// The list is only ever replaced as a whole through the private setter. Adding to or
        /// removing from the existing list raises no notification.
        /// </summary>
        private List<RemarkItem> m_lstRemarkList = new List<RemarkItem>();
        /// <summary>The remarks and markers of the current record.</summary>
        public List<RemarkItem> RemarkList { get { return m_lstRemarkList; } private set { SetAndNotify(ref m_lstRemarkList, value); } }

        /// <summary>
        /// These are plain auto-properties without notification. PlayFramesAsync increments the
        /// played-frames counter once for each frame it shows.
        /// </summary>
        public int PlaySyncPlayedFrames { get; set; } = 0;
        public int PlaySyncDroppedFrames { get; set; } = 0;
        #endregion

        #region Mode
        /// <summary>
        /// These are the flags for the mode switches that are starting or running. Each one
        /// notifies through SetAndNotify. IsPlaying's setter also notifies PlayPauseButtonText.
        /// </summary>
        private bool m_bStartingLiveMode, m_bStartingPlayMode, m_bStartingNoneMode, m_bChangingCurrentMode, m_bIsPlaying;
        public bool StartingLiveMode { get { return m_bStartingLiveMode; } set { SetAndNotify(ref m_bStartingLiveMode, value); } }
        public bool StartingPlayMode { get { return m_bStartingPlayMode; } set { SetAndNotify(ref m_bStartingPlayMode, value); } }
        public bool StartingNoneMode { get { return m_bStartingNoneMode; } set { SetAndNotify(ref m_bStartingNoneMode, value); } }
        public bool ChangingCurrentMode { get { return m_bChangingCurrentMode; } set { SetAndNotify(ref m_bChangingCurrentMode, value); } }

        /// <summary>
        /// True while a record plays, false while it is paused or stopped.
        /// </summary>
        public bool IsPlaying { get { return m_bIsPlaying; } set { SetAndNotify(ref m_bIsPlaying, value); NotifyPropertyChanged(nameof(PlayPauseButtonText)); } }

        /// <summary>
        /// Has no setter, so it changes only through IsPlaying's extra notification. It returns one
        /// icon glyph while playing and the other while paused or stopped.
        /// </summary>
        public string PlayPauseButtonText => IsPlaying ? "\uE769" : "\uE768";

        /// <summary>
        /// Not notified. InitStartView sets it back to false each time the start view is shown.
        /// </summary>
        public bool DeviceRecordsLoaded { get; set; } = false;
        /// <summary>
        /// The page opens with its start view (device records and database records) instead of an
        /// empty visualisation.
        /// </summary>
        public bool UseMeasurementStartView => VPResX.Settings.Default.UseMeasurementStartView;
        /// <summary>
        /// Read from the application settings on every get. A change to the setting raises no
        /// notification here.
        /// </summary>
        public bool IsDeviceSetConfigFeature_Enabled => VPResX.Settings.Default.IsDeviceSetConfigFeature_Enabled;
        /// <summary>
        /// Recreates the visualisation even when the device set did not change.
        /// </summary>
        public bool ForceReInit { get; set; } = false;
        #endregion

        #region Visibilities
        /// <summary>
        /// Every status flag and panel starts Collapsed until a mode switch shows it.
        /// </summary>
        private Visibility m_StartViewPage_Visibility = Visibility.Collapsed,
            m_LiveControlVisibility = Visibility.Collapsed, m_FileDescriptionVisibility = Visibility.Collapsed,
            m_ViewModeFlag_Live_Visibility = Visibility.Collapsed, m_ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed,
            m_ViewModeFlag_Play_Visibility = Visibility.Collapsed, m_ViewModeFlag_Record_Visibility = Visibility.Collapsed,
            m_PlayModeFlag_Play_Visibility = Visibility.Collapsed, m_PlayModeFlag_Pause_Visibility = Visibility.Collapsed,
            m_CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed, m_CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed,
            m_CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed, m_CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed,
            m_RSSIFlag_Visibility = Visibility.Collapsed, m_SOCIFlag_Visibility = Visibility.Collapsed, m_MeasureFreq_Visibility = Visibility.Collapsed;

        /// <summary>
        /// All visibility properties follow the same pattern: field, getter, and a setter that
        /// notifies.
        /// </summary>
        public Visibility StartViewPage_Visibility { get { return m_StartViewPage_Visibility; } set { SetAndNotify(ref m_StartViewPage_Visibility, value); } }
        public Visibility LiveControlVisibility { get { return m_LiveControlVisibility; } set { SetAndNotify(ref m_LiveControlVisibility, value); } }
        public Visibility FileDescriptionVisibility { get { return m_FileDescriptionVisibility; } set { SetAndNotify(ref m_FileDescriptionVisibility, value); } }
        public Visibility ViewModeFlag_Live_Visibility { get { return m_ViewModeFlag_Live_Visibility; } set { SetAndNotify(ref m_ViewModeFlag_Live_Visibility, value); } }
        public Visibility ViewModeFlag_LiveDisturbed_Visibility { get { return m_ViewModeFlag_LiveDisturbed_Visibility; } set { SetAndNotify(ref m_ViewModeFlag_LiveDisturbed_Visibility, value); } }
        public Visibility ViewModeFlag_Play_Visibility { get { return m_ViewModeFlag_Play_Visibility; } set { SetAndNotify(ref m_ViewModeFlag_Play_Visibility, value); } }
        public Visibility ViewModeFlag_Record_Visibility { get { return m_ViewModeFlag_Record_Visibility; } set { SetAndNotify(ref m_ViewModeFlag_Record_Visibility, value); } }
        public Visibility PlayModeFlag_Play_Visibility { get { return m_PlayModeFlag_Play_Visibility; } set { SetAndNotify(ref m_PlayModeFlag_Play_Visibility, value); } }
        public Visibility PlayModeFlag_Pause_Visibility { get { return m_PlayModeFlag_Pause_Visibility; } set { SetAndNotify(ref m_PlayModeFlag_Pause_Visibility, value); } }
        public Visibility CalibrationFlag_IsCalibrated_Visibility { get { return m_CalibrationFlag_IsCalibrated_Visibility; } set { SetAndNotify(ref m_CalibrationFlag_IsCalibrated_Visibility, value); } }
        public Visibility CalibrationFlag_IsNotCalibrated_Visibility { get { return m_CalibrationFlag_IsNotCalibrated_Visibility; } set { SetAndNotify(ref m_CalibrationFlag_IsNotCalibrated_Visibility, value); } }
        public Visibility CalibrationFlag_WasCalibrated_Visibility { get { return m_CalibrationFlag_WasCalibrated_Visibility; } set { SetAndNotify(ref m_CalibrationFlag_WasCalibrated_Visibility, value); } }
        public Visibility CalibrationFlag_WasNotCalibrated_Visibility { get { return m_CalibrationFlag_WasNotCalibrated_Visibility; } set { SetAndNotify(ref m_CalibrationFlag_WasNotCalibrated_Visibility, value); } }
        public Visibility RSSIFlag_Visibility { get { return m_RSSIFlag_Visibility; } set { SetAndNotify(ref m_RSSIFlag_Visibility, value); } }
        public Visibility SOCIFlag_Visibility { get { return m_SOCIFlag_Visibility; } set { SetAndNotify(ref m_SOCIFlag_Visibility, value); } }
        public Visibility MeasureFreq_Visibility { get { return m_MeasureFreq_Visibility; } set { SetAndNotify(ref m_MeasureFreq_Visibility, value); } }
        #endregion

        #region Enabled states of the command bar
        /// <summary>
        /// Only the history-view and scan-rate buttons start enabled; the other flags start false.
        /// StartPlayMode enables the record delete, close and export buttons, and StartNoneMode
        /// disables them again. RefreshHasRecordState sets the history button from whether the
        /// master data has records.
        /// </summary>
        private bool m_bIsPlayControlVisible, m_bIsVisualizationToolsVisible,
            m_bHistoryViewButton_IsEnabled = true, m_bCalibrateButton_IsEnabled, m_bLiveCopButtonIsEnabled, m_bCmdDeleteRecordButton_IsEnabled,
            m_bCmdCloseRecordButton_IsEnabled, m_bExportCsvDataButton_IsEnabled, m_bExportRecDataButton_IsEnabled,
            m_bScanRateOptionButton_IsEnabled = true;

        /// <summary>
        /// StartPlayMode sets this to true. InitializePlayView and StartNoneMode set it to false.
        /// </summary>
        public bool IsPlayControlVisible { get { return m_bIsPlayControlVisible; } set { SetAndNotify(ref m_bIsPlayControlVisible, value); } }
        public bool IsVisualizationToolsVisible { get { return m_bIsVisualizationToolsVisible; } set { SetAndNotify(ref m_bIsVisualizationToolsVisible, value); } }
        public bool HistoryViewButton_IsEnabled { get { return m_bHistoryViewButton_IsEnabled; } set { SetAndNotify(ref m_bHistoryViewButton_IsEnabled, value); } }
        public bool CalibrateButton_IsEnabled { get { return m_bCalibrateButton_IsEnabled; } set { SetAndNotify(ref m_bCalibrateButton_IsEnabled, value); } }
        public bool LiveCopButtonIsEnabled { get { return m_bLiveCopButtonIsEnabled; } set { SetAndNotify(ref m_bLiveCopButtonIsEnabled, value); } }
        public bool CmdDeleteRecordButton_IsEnabled { get { return m_bCmdDeleteRecordButton_IsEnabled; } set { SetAndNotify(ref m_bCmdDeleteRecordButton_IsEnabled, value); } }
        public bool CmdCloseRecordButton_IsEnabled { get { return m_bCmdCloseRecordButton_IsEnabled; } set { SetAndNotify(ref m_bCmdCloseRecordButton_IsEnabled, value); } }
        public bool ExportCsvDataButton_IsEnabled { get { return m_bExportCsvDataButton_IsEnabled; } set { SetAndNotify(ref m_bExportCsvDataButton_IsEnabled, value); } }
        public bool ExportRecDataButton_IsEnabled { get { return m_bExportRecDataButton_IsEnabled; } set { SetAndNotify(ref m_bExportRecDataButton_IsEnabled, value); } }
        public bool ScanRateOptionButton_IsEnabled { get { return m_bScanRateOptionButton_IsEnabled; } set { SetAndNotify(ref m_bScanRateOptionButton_IsEnabled, value); } }
        /// <summary>True while the record button opens its options instead of starting a record.</summary>
        public bool IsRecordButtonOptionClicked { get; set; } = false;
        #endregion

        #region Visualisation options
        /// <summary>
        /// All three options start false.
        /// </summary>
        private bool m_bShowRelativeTimeKey, m_bBlendInCOPDiagram, m_bIsSetFlagMode;
        public bool ShowRelativeTimeKey { get { return m_bShowRelativeTimeKey; } set { SetAndNotify(ref m_bShowRelativeTimeKey, value); } }
        public bool BlendInCOPDiagram { get { return m_bBlendInCOPDiagram; } set { SetAndNotify(ref m_bBlendInCOPDiagram, value); } }
        /// <summary>True while a click on the visualisation sets a reference marker.</summary>
        public bool IsSetFlagMode { get { return m_bIsSetFlagMode; } set { SetAndNotify(ref m_bIsSetFlagMode, value); } }
        #endregion

        #region Tara and calibration
        /// <summary>True when the shown values are tared.</summary>
        public bool ShowTara => m_bShowTara;

        /// <summary>
        /// True when the shown data has tara values: the current record, or in live view the
        /// connected mats.
        /// </summary>
        public bool IsTaraSet
        {
            // Computed on every read, with no cached field and no notification of its own. It
            // returns true at the first mat that has any non-zero tara threshold.
            get
            {
                // The device set info is read once into a local, so the null check and the loop
                // use the same object.
                var deviceSetInfo = CurrentDeviceSetInfo;
                if (deviceSetInfo == null)
                    return false;
                // Example: with two mats where the first has thresholds {0,0,0} and the second
                // {0,4,0}, the first pass finds nothing and the second returns true.
                for (int i = 0; i < deviceSetInfo.SensorConnectionCount; i++)
                {
                    var sensorData = deviceSetInfo.GetSensorDataByIndex(i);
                    // The null-conditional chain skips mats that have no sensor data, no threshold
                    // parameters or no tara array, instead of throwing.
                    if (sensorData?.SensorThresholdParameters?.TaraThresholds != null && sensorData.SensorThresholdParameters.TaraThresholds.Any(v => v != 0))
                        return true;
                }
                // Also the result when there is no device set info or the set has no sensor
                // connections.
                return false;
            }
        }

        /// <summary>
        /// The label follows ShowTara, but nothing here notifies the label. A binding sees the new
        /// text only when a notification names this property.
        /// </summary>
        public string SwitchTaraButtonLabel_Text => GetPageStringResource(ShowTara ? "SwitchTaraButtonLabelOn_Text" : "SwitchTaraButtonLabelOff_Text");

        /// <summary>
        /// Starts false until the page sets it after checking the connected mats.
        /// </summary>
        private bool m_bIsDevicePairCalibrated = false;
        /// <summary>
        /// True when every connected mat carries a calibration (tara) of its own.
        /// </summary>
        public bool IsDevicePairCalibrated { get { return m_bIsDevicePairCalibrated; } set { SetAndNotify(ref m_bIsDevicePairCalibrated, value); } }
        #endregion

        #region Texts
        /// <summary>
        /// StartPlayMode fills this from CreateDeviceSetLabelText.
        /// </summary>
        private string m_strDeviceSetLabelText = "";
        public string DeviceSetLabelText { get { return m_strDeviceSetLabelText; } set { SetAndNotify(ref m_strDeviceSetLabelText, value); } }

        /// <summary>
        /// Defaults to a single unit text, so PressureUnitText has a value before any mat reports
        /// its unit. The setter also notifies PressureUnitText because that property is derived
        /// from this array.
        /// </summary>
        private string[] m_arrPressureUnitTextDevice = new string[] { "N/cm²" };
        /// <summary>
        /// Pressure unit of each mat of the shown data, as the mats report it.
        /// </summary>
        public string[] PressureUnitTextDevice { get { return m_arrPressureUnitTextDevice; } set { SetAndNotify(ref m_arrPressureUnitTextDevice, value); NotifyPropertyChanged(nameof(PressureUnitText)); } }
        /// <summary>
        /// Shows the first mat's unit. An empty array gives an empty string.
        /// </summary>
        public string PressureUnitText => PressureUnitTextDevice.Length > 0 ? PressureUnitTextDevice[0] : "";

        /// <summary>
        /// These four texts switch to their plural resource keys only when more than one device
        /// record is selected. A count of 0 or 1 gives the singular text.
        /// </summary>
        public string DownloadRecordButtonLabel => GetPageStringResource(SelectedDevRecordItems.Count > 1 ? "DownloadRecordsButtonLabel_Text" : "DownloadRecordButtonLabel_Text");
        public string DownloadRecordButtonTooltip => GetPageStringResource(SelectedDevRecordItems.Count > 1 ? "DownloadRecordsButtonToolTip_Content" : "DownloadRecordButtonToolTip_Content");
        public string RemoveRecordButtonLabel => GetPageStringResource(SelectedDevRecordItems.Count > 1 ? "RemoveRecordsButtonLabel_Text" : "RemoveRecordButtonLabel_Text");
        public string RemoveRecordButtonTooltip => GetPageStringResource(SelectedDevRecordItems.Count > 1 ? "RemoveRecordsButtonToolTip_Content" : "RemoveRecordButtonToolTip_Content");
        #endregion

        #region Recording
        /// <summary>Scan rate the mats measure with.</summary>
        public int ScanRateInHz { get; set; } = VPResX.Settings.Default.DefinedScanFrequencyInHz;

        /// <summary>
        /// Starts at 0. InitRecordTimeSettings sets it to MaxRecordTimeInMinutes.
        /// </summary>
        private int m_nRecordTimeInMinutes = 0;
        /// <summary>
        /// Length of a record in minutes; at MaxRecordTimeInMinutes a record runs until it is
        /// stopped.
        /// </summary>
        public int RecordTimeInMinutes { get { return m_nRecordTimeInMinutes; } set { SetAndNotify(ref m_nRecordTimeInMinutes, value); } }
        /// <summary>
        /// Read from the application settings on every get.
        /// </summary>
        public int MaxRecordTimeInMinutes => VPResX.Settings.Default.MaxRecordTimeInMinutes;
        /// <summary>
        /// Private setter without notification. UpdateCurrentRecordTime sets it to UtcNow minus the
        /// record start and then raises the notification itself. Once the record has stopped, the
        /// value stays where it last was.
        /// </summary>
        public TimeSpan CurrentRecordTime { get; private set; } = TimeSpan.Zero;
        #endregion

        #region Statistic of the first mat
        /// <summary>
        /// These fields back the overall pressure statistic of the first mat. Each property below
        /// notifies on set.
        /// </summary>
        private float m_Device0OverallMaxPressure, m_Device0OverallMinPressure, m_Device0OverallAvgPressure;
        private int m_Device0OverallAvgPressureArea;
        private double m_Device0OverallAvgPressureAreaCM2;
        public float Device0OverallMaxPressure { get { return m_Device0OverallMaxPressure; } set { SetAndNotify(ref m_Device0OverallMaxPressure, value); } }
        public float Device0OverallMinPressure { get { return m_Device0OverallMinPressure; } set { SetAndNotify(ref m_Device0OverallMinPressure, value); } }
        public float Device0OverallAvgPressure { get { return m_Device0OverallAvgPressure; } set { SetAndNotify(ref m_Device0OverallAvgPressure, value); } }
        /// <summary>Loaded area in percent of the mat.</summary>
        public int Device0OverallAvgPressureArea { get { return m_Device0OverallAvgPressureArea; } set { SetAndNotify(ref m_Device0OverallAvgPressureArea, value); } }
        /// <summary>
        /// The loaded area in square centimetres, held next to the percentage in
        /// Device0OverallAvgPressureArea.
        /// </summary>
        public double Device0OverallAvgPressureAreaCM2 { get { return m_Device0OverallAvgPressureAreaCM2; } set { SetAndNotify(ref m_Device0OverallAvgPressureAreaCM2, value); } }
        /// <summary>
        /// Computed from the current IMU data list on every read. A null or empty list gives false.
        /// It raises no notification of its own.
        /// </summary>
        public bool ShowDevice0Values => m_lstCurrentIMUData != null && m_lstCurrentIMUData.Count > 0;
        /// <summary>Signs that turn the IMU axes of the first mat into the axes of the view.</summary>
        public System.Windows.Media.Media3D.Vector3D Device0IMUAccelerationMultipliers { get; } = new System.Windows.Media.Media3D.Vector3D(1, 1, 1);
        #endregion
    }
}
