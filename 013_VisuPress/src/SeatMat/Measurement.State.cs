using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The page's state: what it shows, the current record and its play position, the live data
    /// and the download in progress.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region CTOR
        public Measurement()
        {
            InitializeComponent();
            DataContext = this;
            VisuPressPageType = VisuPressPageType.Measurement;
            CurrentRecordTimer.Elapsed += async (s, e) => await Dispatcher.InvokeAsync(async () => await UpdateCurrentRecordTime(false));
            Direct2DCtrls_IdleRefreshTimer.Elapsed += (s, e) => Dispatcher.InvokeAsync(RefreshCompleteVisDev);
            InitializeCmdBarAnimation();
            // Page_Loading switches to the seat-mat connection manager while Page_Loaded waits for
            // it; Page_Unloading stops the device operations that Page_Unloaded waits for.
            Loaded += async (s, e) => await Page_Loading(null, Title);
            Loaded += Page_Loaded;
            Unloaded += async (s, e) => await Page_Unloading(null, null);
            Unloaded += Page_Unloaded;
        }
        #endregion

        #region Fields
        private bool m_PageResettedForUnload = true;
        private bool m_bShowTara = false;
        private bool m_bShowInterpolationSwitch = false;
        private bool m_bShowSensorPositions = false;
        private bool m_bMixedHorizontalPosition = false;
        private bool m_bSwitchedHorizontalPosition = false;
        private int m_nSupport = -1;
        private float m_MAXSCALE = 100;
        private float m_MINSCALE = 0;
        private float m_MINSCALE_DISPLAY = 0;
        private float m_OldYLegendWidth = 0;
        private double m_CmdBarButtonLabelsOpacity = 1.0;
        private string m_strLiveViewButtonToolTipText = "";
        private string m_strHistoryViewButtonToolTipText = "";
        /// <summary>
        /// Absolute time stamps are on by default.
        /// </summary>
        public bool m_bUseAbsoluteTimeStamps = true;
        private PlayMode currentPlayMode = PlayMode.None;
        private CalibrationFlag currentCalibrationFlag = CalibrationFlag.None;
        private DeviceSetConfigContainer m_CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer();
        private SensorInterpolationVariant m_CurrentSensorInterpolationVariant;
        private DebuggerWindow m_loggerWindow = null;

        // record download of the connected mats
        private int m_ExpectedMasterDevAddr = 0;
        private int m_ExpectedClientDevAddr = 0;

        // record data of the current record prepared for playing and analysing
        private SeatMatDataRecord m_CurrentDataRecord = null;
        private SeatMatDataRecord m_CurrentFastDataRecord = null;
        private SensorFramePresenter[] framePresenters = new SensorFramePresenter[0];

        // live data of the connected mats
        private float[][] m_arrLiveFrames = new float[0][];
        private string[] m_arrTaraUnits = new string[0];
        private Visibility[] m_IMUVisibility = new Visibility[] { Visibility.Collapsed };

        // frame rates of the mats' data and its visualisation
        private Helpers.CalculateFPS m_FPSDevice0Read = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1Read = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice0LeftViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice0RightViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1LeftViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1RightViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice0LeftData = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice0RightData = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1LeftData = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1RightData = new Helpers.CalculateFPS();
        #endregion

        #region Locks, signals and timers
        /// <summary>
        /// Set while a record is played, reset while it is paused; null until a record was played.
        /// </summary>
        public ManualResetEvent SignalEvent_ShallPlayingData { get; private set; } = null;

        public CancellationTokenSource PlayingDataCancellationTokenSource { get; set; } = new CancellationTokenSource();
        public CancellationTokenSource VizualizationCancellationTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>Ticks every second while a record runs on the mats.</summary>
        public System.Timers.Timer CurrentRecordTimer { get; } = new System.Timers.Timer(1000);
        /// <summary>Redraws the views while the page shows data.</summary>
        public System.Timers.Timer Direct2DCtrls_IdleRefreshTimer { get; } = new System.Timers.Timer(500);
        public ParallelOptions ParallelOptionsLive { get; set; } = null;

        public static readonly DependencyProperty CmdBarBtnLabelsOpacityProperty =
            DependencyProperty.Register(nameof(CmdBarBtnLabelsOpacity), typeof(double), typeof(Measurement), new PropertyMetadata(1.0));
        #endregion
    }
}
