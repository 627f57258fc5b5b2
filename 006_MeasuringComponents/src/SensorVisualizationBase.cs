/*
 * Holds the geometry, image and statistics state for visualizing one matrix pressure sensor, and
 * prepares one of several interpolation setups from a `MatrixSensorData` description. `Initalize`
 * copies the sensor ids and render dimensions, resets scaling, filtering and the colour gradient,
 * and releases any earlier native interpolation handle. It then runs the initializer chosen by the
 * stored settings variant and the sensor's support flags, and falls back to `Unknown` if that
 * fails. Last, it builds a zero-filled border bitmap of `XDim` by `YDim` pixels and redraws it
 * once initialized. Property setters raise `PropertyChanged`, and the border-related setters
 * redraw `BorderImage` only after initialization. `UseSameInterpolationParameters` reports whether
 * another sensor's description matches the current setup closely enough to share it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Effects;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using VisuPress.Logging;

using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

using Newtonsoft.Json;

using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;

using Helpers;
using System.Security.Cryptography;
using MatrixSensorData = FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo.MatrixSensorData;

namespace MeasuringComponents
{    

    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays -1 unless the indexed constructor sets it; the parameterless constructor never
        /// assigns it.
        /// </summary>
        internal int VisualizerIndex = -1;

        /// <summary>
        /// Only `Initalize` assigns this, from the chosen initializer's result. It stays unchanged
        /// when no variant branch runs. Exposed as `IsInitialized`, it gates every border redraw in
        /// the property setters.
        /// </summary>
        private bool m_bIsInitalized = false;

        /// <summary>
        /// Null until `Initalize` stores its argument. The support-flag properties guard against
        /// null here, but the filename properties below dereference it directly.
        /// </summary>
        protected MatrixSensorData m_SensorDataInfos = null;

        /// <summary>
        /// `XDim` and `YDim` keep their 16 defaults unless `Initalize` finds a render parameter set
        /// and copies its render size. For 16 x 16, `ImageByteSize` becomes 16 * 16 * 4 = 1024.
        /// </summary>
        protected uint XDim = 16u;            // x Auflösung des Bildes
        protected uint YDim = 16u;            // y Auflösung des Bildes
        protected int QuadrangleYDim = 16;   // Vierecksanzahl in y-Dimension wobei die x-Dimension aus der Anzahl der Vierecke in der Liste ermittelt wird
        /// <summary>
        /// Replaced by the render parameter's `QuadrangleCount` in `Initalize`.
        /// </summary>
        protected int QuadN = 66;                       // Quadrangle count of x and y dimension (e.g. 12 x 12 cells, but 8 x 8 quadrangle)
        protected uint NDim = 256u;            // All real sensor cells
        /// <summary>
        /// In `Initalize` this becomes real cells plus virtual cells plus one dummy slot; for
        /// example, 256 real and 20 virtual cells give 277. The 256 default has no dummy slot.
        /// </summary>
        protected uint NAllDim = 256u;        // With virtual sensor cells
        /// <summary>
        /// Left at 0 until `Initalize` copies `VirtualSensorCellCount`.
        /// </summary>
        protected uint NVirtDim;        // Currently active virtual sensor cells       
        
        /// <summary>
        /// `Initalize` copies both mirror flags from the render parameters only in its
        /// `MonotonBicubic` branch. `UseSameInterpolationParameters` compares them for every
        /// variant, so other variants compare whatever values these fields already hold.
        /// </summary>
        protected bool m_bMirrorInXDirection = false;
        protected bool m_bMirrorInYDirection = true;        
        
        /// <summary>
        /// Taken from the constructor's `nSupport` argument; the parameterless constructor leaves
        /// it at -1.
        /// </summary>
        private int NSupport = -1;

        /// <summary>
        /// The constructors and `Initalize` load this from the application settings. `Initalize`
        /// sets it back to `Unknown` when the chosen initializer fails.
        /// </summary>
        private SensorInterpolationVariant m_CurrentSensorInterpolationVariant = SensorInterpolationVariant.Unknown;
        private int m_ImageSize = 0;
        protected string SensorHWVersion = "";
        protected uint SensorTypeId = 0;
        protected int SensorPositionId = -1;
        protected uint SensorSubTypeId = 0;
        protected uint SensorVariantId = 0;
        /// <summary>
        /// Returned by `VisualizationSurfaceAreaInMM2` only while the mask scale transform is still
        /// the default.
        /// </summary>
        protected uint m_origVisualizationSurfaceAreaInMM2;
        /// <summary>
        /// Set by `Initalize` from the generic render parameters when they exist; otherwise it
        /// keeps its earlier value.
        /// </summary>
        private double m_dblRotationAngle = 0d;
        protected int m_RightCellsStartIndex; // Only use >= 0 if this is the right sensor layer and m_FrontCellsStartIndex value is < 0!!!
        protected int m_FrontCellsStartIndex; // Only use >= 0 if this is the front sensor layer and m_RightCellsStartIndex value is < 0!!!
        
        /// <summary>
        /// The two bounds are always used together: each setter, and `Initalize`, rebuilds
        /// `InputFilterScaler` from both current values.
        /// </summary>
        protected float m_HighFilter = 1f;
        protected float m_LowFilter = 0f;
        /// <summary>
        /// Null until `LowCutFilter`, `HighCutFilter` or `Initalize` creates it.
        /// </summary>
        Scaler InputFilterScaler;

        /// <summary>
        /// The setters below replace `BorderImage.Value` instead of this wrapper, so bindings to
        /// the wrapper stay attached.
        /// </summary>
        private ObservableBitmapSource m_BorderImage = new ObservableBitmapSource();

        private System.Windows.Media.Color m_BorderColor = System.Windows.Media.Colors.Black; // Black as default for false sensors
        private System.Windows.Media.Color m_ZonesBorderColor = System.Windows.Media.Colors.Black;
        private System.Windows.Media.Effects.Effect m_BorderImageEffect;

        protected System.Collections.Generic.List<System.Windows.Point> BorderPoints = new System.Collections.Generic.List<System.Windows.Point>();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// `CallerMemberName` fills in the calling property's name, so setters call this without
        /// arguments. It does nothing when there are no subscribers.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //Fallbacks
        protected bool KoehlerLineMirrorX = false;
        /// <summary>
        /// Same defaults as `m_bMirrorInXDirection` and `m_bMirrorInYDirection`.
        /// </summary>
        protected bool KoehlerLineMirrorY = true;
        /// <summary>
        /// The `MonotonBicubic` initializer sets this to the last quadrangle end index plus one;
        /// for example, a last end of 4095 gives 4096.
        /// </summary>
        protected uint PixelN;

        /// <summary>
        /// `volatile` covers only the list reference; reads and writes of the list contents are not
        /// synchronized by it.
        /// </summary>
        protected volatile List<uint> QuadrangleStartList = new List<uint>();
        protected volatile List<uint> QuadrangleEndList = new List<uint>();
        protected volatile List<Point2F> XYList = new List<Point2F>();

        protected volatile List<Point2F> XY2List = new List<Point2F>();
        protected volatile List<Point2F> XY3List = new List<Point2F>();
        protected volatile List<Point2F> PixelCoordinatesList = new List<Point2F>();

        /// <summary>
        /// for monotonized cubic interpolation
        /// </summary>
        private List<Point2F> m_lstSensorCoords_MonotonBicubicInterpolation = new List<Point2F>();

        /// <summary>
        /// for best line interpolation (Koehlerlinie-Interpolation)
        /// </summary>
        private List<Point2F> m_lstRealSensorCoords_LineInterpolation = new List<Point2F>();

        /// <summary>
        /// for best line interpolation (Koehlerlinie-Interpolation)
        /// </summary>
        private List<Point2F> m_lstRealContourCoords_LineInterpolation = new List<Point2F>();

        /// <summary>
        /// for best line interpolation (Koehlerlinie-Interpolation)
        /// Holds the output sensor coords for the tec interpolation 
        /// </summary>
        private List<Point2F> m_lstSensorCoordsValues = new List<Point2F>();

        /// <summary>
        /// only for regular bicubic interpolation (with contour and taxel file)
        /// </summary>
        private List<Point2F> m_lstSensorCoords_Interpolation = new List<Point2F>();

        /// <summary>
        /// Only for regular bicubic interpolation (with contour and taxel file)
        /// </summary>
        private List<Point2F> m_lstContour_Interpolation = new List<Point2F>();

        /// <summary>
        /// Only for KoehlerLine variant (with contour and taxel file)
        /// Holds the sensor coordinate interpolation TEC object
        /// </summary>
        private nint m_ptKoehlerLineInterpolationHandle = IntPtr.Zero;

        /// <summary>
        /// A jagged matrix; replacing the whole array reference is the change that `volatile` makes
        /// visible across threads.
        /// </summary>
        protected volatile float[][] m_CurrentCompletePixelSensorValueMatrix = null;
        protected double CurrentAllPixelsPressureSum = 0.0d;
        protected volatile uint[][] QuadToSensorIndexMatrix = null;

        private float UnscaledWidth = 0f;
        private float UnscaledHeight = 0f;

        /// <summary>
        /// Each maximum starts at `float.MinValue` and each minimum at `float.MaxValue`, so until
        /// values are recorded, every maximum is below its minimum.
        /// </summary>
        private float UnscaledMaxWidth = float.MinValue;
        private float UnscaledMinWidth = float.MaxValue;
        private float UnscaledMaxHeight = float.MinValue;
        private float UnscaledMinHeight = float.MaxValue;

        private double m_ScaleBorderOffsetX = 0d;
        private double m_ScaleBorderOffsetY = 0d;
        
        // MonotonBicubic data
        private bool[,] m_arrXYSensorCellPositionMask;
        /// <summary>
        /// These start as empty arrays rather than null.
        /// </summary>
        private float[] m_arrXYSensorCellPositions = new float[0]; // x/y-array, x first
        private int[] m_arrColRowSensorCellPositions = new int[0]; // the array of positions in the sensor matrix (not overall neighborhood matrix)
        private float[] m_arrXYSensorCellPixelPositions = new float[0]; // x/y-array, x first
        private int RowCount;
        private int ColCount;
        private float RowDist;
        private float ColDist;
        private float ColOffsetStart;
        private float RowOffsetStart;
        private float ColOffsetEnd;
        private float RowOffsetEnd;
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private int[] m_arrSensorPosInterpolatedPositions = null;

        private BitmapSource m_MaskAsImage;
        private CoordinateArray GeneralMaskPixels;
        /// <summary>
        /// `Initalize` replaces this with a fresh `ScaleTransformValues`.
        /// </summary>
        private MeasuringComponents.Pressure.MatrixSensor.ScaleTransformValues m_MaskMatrixScaleTransform = new MeasuringComponents.Pressure.MatrixSensor.ScaleTransformValues();
        private ScaleTransform LastScaleTransform_DynSize = new ScaleTransform();
        /// <summary>
        /// The `MonotonBicubic` initializer allocates this with `XDim` outer arrays of `YDim`
        /// entries each. On success, `CurrentMaskMatrix` refers to the same arrays, so writes
        /// through either one affect both.
        /// </summary>
        protected bool[][] MaskMatrix;
        protected bool[][] CurrentMaskMatrix;
        protected float[][] VirtualSensorsWeight = null; // Holds for each virtual sensor the weights which we have to add on each 4 neighbours
        protected int[][] VirtualSensorsIndices = null; // Holds for each virtual sensor the weights which we have to add on each 4 neighbours
        /// <summary>
        /// A public field, so it raises no change notification.
        /// </summary>
        public Point2F MaxInterpolatedValuePixelPosition;

        public bool IsInitialized
        {
            get { return m_bIsInitalized; }
        }
        public MatrixSensorData SensorDataInfos { get { return m_SensorDataInfos; } }
        /// <summary>
        /// Returns false if any link from `SensorDataInfos` down to `RenderParameter` is null. The
        /// two properties below use the same guard.
        /// </summary>
        public bool ContourAndTaxelFileSupported
        {
            get
            {
                if (SensorDataInfos == null || SensorDataInfos.DeviceParameters == null ||
                    SensorDataInfos.DeviceParameters.Sensor == null || SensorDataInfos.DeviceParameters.Sensor.RenderParameter == null)
                {
                    return false;
                }
                return SensorDataInfos.DeviceParameters.Sensor.RenderParameter.ContourAndTaxelFileSupported;
            }
        }
        public bool ContourAndTaxelSensorPropertySupported
        {
            get
            {
                if (SensorDataInfos == null || SensorDataInfos.DeviceParameters == null ||
                    SensorDataInfos.DeviceParameters.Sensor == null || SensorDataInfos.DeviceParameters.Sensor.RenderParameter == null)
                {
                    return false;
                }
                return SensorDataInfos.DeviceParameters.Sensor.RenderParameter.GenericContourAndTaxelSensorPropertySupported;
            }
        }
        public bool PreCalculationFilesSupported
        {
            get
            {
                if (SensorDataInfos == null || SensorDataInfos.DeviceParameters == null ||
                    SensorDataInfos.DeviceParameters.Sensor == null || SensorDataInfos.DeviceParameters.Sensor.RenderParameter == null)
                {
                    return false;
                }
                return SensorDataInfos.DeviceParameters.Sensor.RenderParameter.PreCalculationFilesSupported;
            }
        }

        /// <summary>
        /// The setter is protected and raises `PropertyChanged` on every assignment, even when the
        /// value does not change.
        /// </summary>
        public SensorInterpolationVariant CurrentSensorInterpolationVariant
        {
            get
            {
                return this.m_CurrentSensorInterpolationVariant;
            }
            protected set
            {
                this.m_CurrentSensorInterpolationVariant = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Built from the current `XDim` and `YDim`, so it reflects the defaults until `Initalize`
        /// runs.
        /// </summary>
        public SizeU VisualizationImageSize
        {
            get { return new SizeU(XDim, YDim); }
        }
        /// <summary>
        /// Counts real cells only (`NDim`); virtual cells and the dummy slot counted in `NAllDim`
        /// are excluded.
        /// </summary>
        public uint VisualizationCellCount
        {
            get { return this.NDim; }
        }
        // Array length in byte
        public int ImageByteSize
        {
            get { return this.m_ImageSize; }
            set { m_ImageSize = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// The getter uses the stored value while the scale transform is the default. Otherwise it
        /// returns the transform's shape area cast to `uint`. The setter always writes the stored
        /// value, so a value just set is not returned while a non-default transform is active.
        /// </summary>
        public uint VisualizationSurfaceAreaInMM2
        {
            get
            {
                if (MaskMatrixScaleTransform.IsDefault)
                    return m_origVisualizationSurfaceAreaInMM2;
                else
                    return (uint)MaskMatrixScaleTransform.SensorShapeAreaInMM2;
            }
            set
            {
                m_origVisualizationSurfaceAreaInMM2 = value;
                NotifyPropertyChanged();
            }
        }
        public double RotationAngle
        {
            get { return this.m_dblRotationAngle; }
            set
            {
                m_dblRotationAngle = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// This property and the next pass values straight through to their fields, without
        /// enforcing the rule in the field comments.
        /// </summary>
        public virtual int RightCellsStartIndex
        {
            get { return m_RightCellsStartIndex; }
            set { this.m_RightCellsStartIndex = value; }
        }
        public virtual int FrontCellsStartIndex
        {
            get { return m_FrontCellsStartIndex; }
            set { this.m_FrontCellsStartIndex = value; }
        }

        /// <summary>
        /// Each assignment rebuilds the scaler from the new low bound and the current high bound.
        /// </summary>
        public float LowCutFilter
        {
            get { return this.m_LowFilter; }
            set
            {
                m_LowFilter = value;
                InputFilterScaler = new Scaler(m_LowFilter, m_HighFilter);
                NotifyPropertyChanged();
            }
        }
        public float HighCutFilter
        {
            get { return this.m_HighFilter; }
            set
            {
                m_HighFilter = value;
                InputFilterScaler = new Scaler(m_LowFilter, m_HighFilter);
                NotifyPropertyChanged();
            }
        }
        public ColorGradient ColorGradient { get; set; }
        public ObservableBitmapSource BorderImage
        {
            get { return this.m_BorderImage; }
            protected set
            {
                this.m_BorderImage = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Before initialization this only stores the effect. Afterwards, it clears the cached
        /// border image and redraws the border with the current colour, showing selected zones
        /// only.
        /// </summary>
        public Effect BorderImageEffect
        {
            get { return m_BorderImageEffect; }
            set
            {
                this.m_BorderImageEffect = value;
                NotifyPropertyChanged();

                if (IsInitialized == true)
                {
                    m_borderImageCache = null;
                    BorderImage.Value = ReturnBorderBitmapSource(BorderColor, BorderImageEffect, ZoneDraw.SelectedOnly);
                }
            }
        }
        /// <summary>
        /// Same redraw rule as `BorderImageEffect`: clear the cache, then redraw, but only once
        /// initialized.
        /// </summary>
        public Color BorderColor
        {
            get { return m_BorderColor; }
            set
            {
                this.m_BorderColor = value;
                NotifyPropertyChanged();

                if (IsInitialized == true)
                {
                    m_borderImageCache = null;
                    BorderImage.Value = ReturnBorderBitmapSource(BorderColor, BorderImageEffect, ZoneDraw.SelectedOnly);
                }
            }
        }

        /// <summary>
        /// Unlike `BorderColor` and `BorderImageEffect`, this setter redraws without clearing
        /// `m_borderImageCache` first.
        /// </summary>
        public Color ZoneBorderColor
        {
            get { return m_ZonesBorderColor; }
            set
            {
                this.m_ZonesBorderColor = value;
                NotifyPropertyChanged();

                if (IsInitialized == true)
                    BorderImage.Value = ReturnBorderBitmapSource(BorderColor, BorderImageEffect, ZoneDraw.SelectedOnly);
            }
        }
        /// <summary>
        /// `Initalize` fills this with `NDim` entries of 1.0f.
        /// </summary>
        protected float[] m_arrSensorCellMultiplierMask = null;
        public bool UseSensorCellMultiplierForVisualization = false;
        public bool UseSensorCellMultiplierForStatistics = false;
        public bool UseSensorCellMultiplierForZoneStatistics = false;
        protected bool m_bShowCellPositions = false;
        /// <summary>
        /// Just for display!!! Can be false if you set m_bMirrorInYDirection (e.g. for GlovesMeasuringMatSensor)
        /// </summary>
        protected bool m_bDisplayZonesMaxParameter = true;
        /// <summary>
        /// Just for display!!! Can be false if you set m_bMirrorInYDirection (e.g. for GlovesMeasuringMatSensor)
        /// </summary>
        protected bool m_bDisplayZonesAvgParameter = true;
        /// <summary>
        /// Just for display!!! Can be false if you set m_bMirrorInYDirection (e.g. for GlovesMeasuringMatSensor)
        /// </summary>
        protected bool m_bDisplayZonesAreaPercParameter = true;
        /// <summary>
        /// Just for display!!! Can be false if you set m_bMirrorInYDirection (e.g. for GlovesMeasuringMatSensor)
        /// </summary>
        protected bool m_bDisplayZonesAreaCM2Parameter = true;
        /// <summary>
        /// Just for display!!! Can be false if you set m_bMirrorInYDirection (e.g. for GlovesMeasuringMatSensor)
        /// </summary>
        protected bool m_bDisplayZonesTotalParameter = true;

        /// <summary>
        /// These four dictionaries are keyed by a string per zone. As with the lists above,
        /// `volatile` applies only to the dictionary reference.
        /// </summary>
        protected volatile Dictionary<string, string> m_dictZonesStatisticText = new Dictionary<string, string>();
        protected volatile Dictionary<string, bool[][]> m_dictZonesMaskList = new Dictionary<string, bool[][]>();
        protected volatile Dictionary<string, bool> m_dictDisplayedZones = new Dictionary<string, bool>();
        protected volatile Dictionary<string, System.Drawing.Point> m_dictZonesTextOrigins = new Dictionary<string, System.Drawing.Point>();
       
        /// <summary>
        /// Per-frame and running statistics values; none are reset in `Initalize`.
        /// </summary>
        private ulong frameCounter = 0;
        private int currentPressureAreaPercent = 0;
        private double currentPressureAreaMM2 = 0;
        private float currentAvgPressure = 0f;
        private float currentMaxPressure = 0f;
        private float currentMinPressure = 0f;
        private double currentTtlPressure = 0d;
        private double currentTtlFrontPressure = 0d;
        private double currentTtlBackPressure = 0d;
        private float overallAvgPressure = 0f;
        private float overallMaxPressure = 0f;
        private float overallMinPressure = 0f;

        private double dblBenchTimeSumInMs = 0;
        private long dblBenchTimeCounter = 0;

        /// <summary>
        /// The border setters and `Initalize` set this cache to null before redrawing the border.
        /// </summary>
        private BitmapSource m_borderImageCache = null;
        private BitmapSource[] m_zoneImagesCache = null;

        public event NewVizDataReceivedEvent OnNewVizDataReceivedEvent;

        public bool IsNewVizDataEventSubscribed { get { return OnNewVizDataReceivedEvent != null; } }

        /// <summary>
        /// Each handler in a copy of the invocation list is removed one by one, which leaves the
        /// event null. The copy is taken first so the loop does not walk a list that changes during
        /// removal.
        /// </summary>
        public void RemoveNewVizDataEvents()
        {
            if (IsNewVizDataEventSubscribed == true)
            {
                Delegate[] arrayAvgPressurePercentEvent = OnNewVizDataReceivedEvent.GetInvocationList();
                foreach (var item in arrayAvgPressurePercentEvent)
                {
                    OnNewVizDataReceivedEvent -= (NewVizDataReceivedEvent)item;
                }
            }
        }

        public event NewZoneStatisticDataReceivedEvent OnNewZoneStatisticDataReceivedEvent;

        public bool IsNewZoneStatisticDataEventSubscribed { get { return OnNewZoneStatisticDataReceivedEvent != null; } }

        public event NewStatisticDataReceivedEvent OnNewStatisticDataReceivedEvent;

        public bool IsNewStatisticDataEventSubscribed { get { return OnNewStatisticDataReceivedEvent != null; } }

        public event NewStatisticDataReceivedEvent2 OnNewStatisticDataReceivedEvent2;

        public bool IsNewStatisticDataEvent2Subscribed { get { return OnNewStatisticDataReceivedEvent2 != null; } }

        /// <summary>
        /// Applies the same removal loop to each of the three statistics events, skipping any event
        /// that has no subscribers.
        /// </summary>
        public void RemoveNewStatisticDataEvents()
        {
            if (IsNewStatisticDataEventSubscribed == true)
            {
                Delegate[] arrayAvgPressurePercentEvent = OnNewStatisticDataReceivedEvent.GetInvocationList();
                foreach (var item in arrayAvgPressurePercentEvent)
                {
                    OnNewStatisticDataReceivedEvent -= (NewStatisticDataReceivedEvent)item;
                }
            }

            if (IsNewZoneStatisticDataEventSubscribed == true)
            {
                Delegate[] arrayAvgPressurePercentEvent = OnNewZoneStatisticDataReceivedEvent.GetInvocationList();
                foreach (var item in arrayAvgPressurePercentEvent)
                {
                    OnNewZoneStatisticDataReceivedEvent -= (NewZoneStatisticDataReceivedEvent)item;
                }
            }

            if (IsNewStatisticDataEvent2Subscribed == true)
            {
                Delegate[] arrayAvgPressurePercentEvent = OnNewStatisticDataReceivedEvent2.GetInvocationList();
                foreach (var item in arrayAvgPressurePercentEvent)
                {
                    OnNewStatisticDataReceivedEvent2 -= (NewStatisticDataReceivedEvent2)item;
                }
            }
        }

        /// <summary>
        /// A null `borderColor` becomes black. The whole body is wrapped in a try block: an
        /// exception is logged and not rethrown, so the object can end up partly configured. On the
        /// setting path the effect is assigned after the colour, and the variant is read from the
        /// settings last.
        /// </summary>
        public SensorVisualizationBase(int visualizerIndex, Color? borderColor = null, int nSupport = -1)
        {
            try
            {
                if (borderColor == null)
                {
                    borderColor = Colors.Black;
                }
                VisualizerIndex = visualizerIndex;
                BlurEffect defaultBorderImageEffect = new System.Windows.Media.Effects.BlurEffect
                {
                    KernelType = KernelType.Gaussian,
                    RenderingBias = RenderingBias.Quality,
                    Radius = 2
                };

                this.BorderColor = borderColor.Value;
                this.BorderImageEffect = defaultBorderImageEffect; // triggeres recreation of border bitmap
                this.CurrentSensorInterpolationVariant = (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant;

                this.DoOutputBenchmarkResults = false;

                NSupport = nSupport;
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("SensorVisualizationBase() failed!", ex);
            }
        }

        /// <summary>
        /// Leaves `VisualizerIndex` and `NSupport` at their -1 field defaults.
        /// </summary>
        public SensorVisualizationBase()
        {
            try
            {
                BlurEffect defaultBorderImageEffect = new System.Windows.Media.Effects.BlurEffect
                {
                    KernelType = KernelType.Gaussian,
                    RenderingBias = RenderingBias.Quality,
                    Radius = 2
                };

                this.BorderColor = Colors.Black;
                this.BorderImageEffect = defaultBorderImageEffect; // triggeres recreation of border bitmap
                this.CurrentSensorInterpolationVariant = (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant;

                this.DoOutputBenchmarkResults = false;
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("SensorVisualizationBase() failed!", ex);
            }
        }

        /// <summary>
        /// Returns true whenever no exception escapes, even if the interpolation setup failed;
        /// `IsInitialized` carries the setup result. Exceptions, including the null-argument one
        /// thrown below, are logged and return false.
        /// </summary>
        public async Task<bool> Initalize(MatrixSensorData sensorData)
        {
            try
            {
                if (sensorData == null)
                {
                    throw new Exception("SensorDataBase argument is null!");
                }

                // The variant and the benchmark flag are read again here, so a settings change
                // takes effect the next time this runs.
                this.CurrentSensorInterpolationVariant = (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant;

                this.DoOutputBenchmarkResults = MeasuringComponents.Properties.Settings.Default.DoOutputBenchmarkResults;

                MaskAsImage = null;

                m_SensorDataInfos = sensorData;
                SensorTypeId = m_SensorDataInfos.SensorTypeId;
                SensorSubTypeId = m_SensorDataInfos.SensorSubTypeId;
                SensorVariantId = m_SensorDataInfos.SensorVariantId;
                SensorPositionId = m_SensorDataInfos.SensorPositionId;
                SensorHWVersion = m_SensorDataInfos.SensorHWVersion;
                // `DeviceParameters` and `Sensor` are dereferenced without checks here; a null in
                // either ends in the catch block and a false result.
                if (m_SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                {
                    RotationAngle = m_SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.RotationAngle;
                }

                MatrixSensorRenderParametersBase ActiveRenderParamConfig = m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter;
                // Without render parameters, the previous dimensions and counts stay in place.
                if (ActiveRenderParamConfig != null)
                {
                    XDim = (uint)ActiveRenderParamConfig.VisualizationRenderSize.Width;
                    YDim = (uint)ActiveRenderParamConfig.VisualizationRenderSize.Height;
                    this.QuadrangleYDim = 16;
                    NDim = ActiveRenderParamConfig.SensorCellCount;
                    QuadN = ActiveRenderParamConfig.QuadrangleCount;
                    NAllDim = ActiveRenderParamConfig.SensorCellCount + ActiveRenderParamConfig.VirtualSensorCellCount + 1; // + 1 because the index0 is a dummy entry
                    NVirtDim = ActiveRenderParamConfig.VirtualSensorCellCount;
                }

                // Resets the transform, so the scaling from an earlier sensor does not carry over.
                MaskMatrixScaleTransform = new ScaleTransformValues();

                InputFilterScaler = new Scaler(LowCutFilter, HighCutFilter);
                ColorGradient = new ColorGradient();

                // The native handle from an earlier `KoehlerLine` setup is released before any
                // variant is chosen.
                DisposeKoehlerLineInterpolationHandle();

                // `RegularBicubic` and `KoehlerLine` need either contour-and-taxel file support or
                // the generic sensor property support. Without one of them no branch runs, and
                // `m_bIsInitalized` keeps its earlier value.
                if (this.CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic && (this.ContourAndTaxelFileSupported == true || this.ContourAndTaxelSensorPropertySupported == true))
                {
                    Benchmark Bench_InitializeBicubicInterpolation = new Benchmark("Initialize_BicubicInterpolation");
                    this.m_bIsInitalized = await Initialize_RegularBicubicInterpolation();
                    Bench_InitializeBicubicInterpolation.Stop(DoOutputBenchmarkResults);
                }
                else if (this.CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine && (this.ContourAndTaxelFileSupported == true || this.ContourAndTaxelSensorPropertySupported == true))
                {
                    Benchmark Bench_InitializeBicubicInterpolation = new Benchmark("InitializeKoehlerLineInterpolation");

                    this.m_bIsInitalized = await Initialize_KoehlerLineInterpolation();
                    Bench_InitializeBicubicInterpolation.Stop(DoOutputBenchmarkResults);
                }
                else if (this.CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    // `ActiveRenderParamConfig` is used here without the null check made above.
                    m_bMirrorInXDirection = ActiveRenderParamConfig.MirrorHorizontal;
                    m_bMirrorInYDirection = ActiveRenderParamConfig.MirrorVertical;
                    this.m_bIsInitalized = Initialize_MonotonBicubicInterpolation();
                }

                // A failed setup also makes `UseSameInterpolationParameters` return false, because
                // `Unknown` matches none of its branches.
                if (this.m_bIsInitalized == false)
                    CurrentSensorInterpolationVariant = SensorInterpolationVariant.Unknown;

                // Create all sensor cells multiplier mask, so e.g. all cells can have a different multiplier value
                // the default value for all cells should be 1.0, so we can miss the multiplication if value is 1.0f
                this.SensorCellMultiplierMask = ArrayHelper.CreateAndInitArray((int)NDim, 1.0f);

                // Four bytes per pixel; for example, a 640 x 480 image gives 1,228,800 bytes.
                ImageByteSize = (int)(this.XDim * this.YDim) * 4;
                // Bytes per pixel are the format's bits rounded up to whole bytes. For a 32-bit
                // format, (32 + 7) / 8 = 4, so `XDim` = 16 gives a stride of 64.
                int stride = (int)this.XDim * ((ImageUtil.DefaultPixelformat.BitsPerPixel + 7) / 8);
                // A zero-filled placeholder, so `BorderImage` always holds a bitmap of the current
                // size, even when initialization failed.
                BorderImage.Value = System.Windows.Media.Imaging.BitmapSource.Create(
                    (int)this.XDim, (int)this.YDim,
                    ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat, null,
                    new byte[ImageByteSize], stride);

                // Replaces the placeholder with the drawn border only when the setup succeeded.
                if (IsInitialized == true)
                {
                    this.m_borderImageCache = null;
                    BorderImage.Value = ReturnBorderBitmapSource(BorderColor, BorderImageEffect, ZoneDraw.SelectedOnly);
                }

                return true;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("SensorVisualizationBase.Initalize() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// This and the other filename properties need `Initalize` to have stored sensor data that
        /// has a render parameter; otherwise they throw a `NullReferenceException`.
        /// </summary>
        protected string EqualizedGridFilename
        {
            get
            {
                return m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.EqualizedGridFile;
            }
        }

        protected string QuadrangleFilename
        {
            get
            {
                return m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.QuadrangleFile;
            }
        }
        protected string PixelCoordinatesFilename
        {
            get
            {
                return m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.PixelCoordinatesFile;
            }
        }

        protected string VirtualSensorsFilename
        {
            get
            {
                return m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.VirtualSensorsFile;
            }
        }

        protected string SensorsCoordinatesFilename
        {
            get
            {
                return m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.SensorCoordinatesFile;
            }
        }
        /// <summary>
        /// For `RegularBicubic` or `KoehlerLine`, first compares the contour-and-taxel parameters
        /// by whichever kind both sides support, and returns false when only one side has the
        /// generic property. It then requires matching mirror flags, type, subtype and variant ids,
        /// and hardware version. For `MonotonBicubic` it compares three file names plus the same
        /// flags and ids. Any other variant returns false.
        /// </summary>
        public bool UseSameInterpolationParameters(MatrixSensorData sensorDataToCompare)
        {
            MatrixSensorRenderParametersBase RenderParametersToCompare = sensorDataToCompare.DeviceParameters.Sensor.RenderParameter;
            if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic || CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
            {
                if (RenderParametersToCompare.ContourAndTaxelFileSupported == true && this.ContourAndTaxelFileSupported == true)
                {
                    // When both sides support contour and taxel files, the decision is delegated
                    // to the render parameters' `IContourAndTaxelSupport` comparison.
                    if ((this.m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter as IContourAndTaxelSupport).RenderParametersAreEqual(RenderParametersToCompare) == false)
                    {
                        return false;
                    }
                }
                else if (RenderParametersToCompare.GenericContourAndTaxelSensorPropertySupported == true && this.ContourAndTaxelSensorPropertySupported == true)
                {
                    if ((this.m_SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter as IContourAndTaxelSupport).RenderParametersAreEqual(RenderParametersToCompare) == false)
                    {
                        return false;
                    }
                }
                else if (RenderParametersToCompare.GenericContourAndTaxelSensorPropertySupported == true && this.ContourAndTaxelSensorPropertySupported == false ||
                    RenderParametersToCompare.GenericContourAndTaxelSensorPropertySupported == false && this.ContourAndTaxelSensorPropertySupported == true)
                {
                    return false;
                }
                // Hardware versions are compared after `ToLower`, so "ABC" and "abc" match.
                if (this.m_bMirrorInXDirection != RenderParametersToCompare.MirrorHorizontal ||
                    this.m_bMirrorInYDirection != RenderParametersToCompare.MirrorVertical ||
                    this.SensorTypeId != sensorDataToCompare.SensorTypeId ||
                    this.SensorSubTypeId != sensorDataToCompare.SensorSubTypeId ||
                    this.SensorVariantId != sensorDataToCompare.SensorVariantId ||
                    this.SensorHWVersion.ToLower() != sensorDataToCompare.SensorHWVersion.ToLower())
                {
                    return false;
                }

                return true;
            }
            else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic &&
                this.EqualizedGridFilename.ToLower() == RenderParametersToCompare.EqualizedGridFile.ToLower() &&
                this.QuadrangleFilename.ToLower() == RenderParametersToCompare.QuadrangleFile.ToLower() &&
                this.PixelCoordinatesFilename.ToLower() == RenderParametersToCompare.PixelCoordinatesFile.ToLower() &&
                this.m_bMirrorInXDirection == RenderParametersToCompare.MirrorHorizontal &&
                this.m_bMirrorInYDirection == RenderParametersToCompare.MirrorVertical &&
                this.SensorTypeId == sensorDataToCompare.SensorTypeId &&
                this.SensorSubTypeId == sensorDataToCompare.SensorSubTypeId &&
                this.SensorVariantId == sensorDataToCompare.SensorVariantId &&
                this.SensorHWVersion.ToLower() == sensorDataToCompare.SensorHWVersion.ToLower())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Steps run in a fixed order: allocate the mask, read the grid, quadrangle and
        /// pixel-coordinate files (returning false if any read gives null), then build the sensor
        /// coordinates, quadrangle matrix, XY matrix and virtual-sensor matrix. `PixelN` is set
        /// between the quadrangle and XY steps. Exceptions are logged and return false.
        /// </summary>
        protected virtual bool Initialize_MonotonBicubicInterpolation()
        {
            bool bInerpolationSuccess = false;
            try
            {
                MaskMatrix = new bool[XDim][];
                // The outer index runs to `XDim` although the loop variable is named `y`, so
                // `MaskMatrix` is indexed x first, then y.
                for (int y = 0; y < XDim; y++)
                {
                    MaskMatrix[y] = new bool[YDim];
                }                
                float[] arrEqualizedGridArray = ReadFloatEqualizedGrid(this.EqualizedGridFilename);
                if (arrEqualizedGridArray == null)
                {
                    return false;
                }

                uint[] arrQuadListArray = ReadQuadrangleList(this.QuadrangleFilename);
                if (arrQuadListArray == null)
                {
                    return false;
                }

                ushort[] ptarrSensorCoordinatesArray = ReadPixelCoordinatesArray(this.PixelCoordinatesFilename);
                if (ptarrSensorCoordinatesArray == null)
                {
                    return false;
                }

                // The sensor-coordinate and virtual-sensor results are not null-checked here; they
                // go straight to the builders below.
                float[] ptarrSensorsCoordinatesArray = ReadSensorsCoordinatesArray(this.SensorsCoordinatesFilename);

                float[] ptarrVirtualSensorsArray = ReadVirtualSensorsArray(this.VirtualSensorsFilename);

                // A failure here is only logged, and its result is overwritten by the next step,
                // so it does not stop the setup.
                bInerpolationSuccess = CreateSensorCoordinatesList(ptarrSensorsCoordinatesArray);
                if (bInerpolationSuccess == false)
                {
                    Logger.LogInfo("CreateSensorCoordinatesList(...): No sensor coordinates found, try to recalculate them ...");
                }
                bInerpolationSuccess = CreateQuadrangleMatrix(arrQuadListArray);
                if (bInerpolationSuccess == false)
                {
                    return false;
                }

                // If `CreateQuadrangleMatrix` left the end list empty, index -1 throws
                // `ArgumentOutOfRangeException`, which the catch turns into false.
                this.PixelN = this.QuadrangleEndList[this.QuadrangleEndList.Count - 1] + 1;

                bInerpolationSuccess = CreateXYMatrix(ptarrSensorCoordinatesArray, arrEqualizedGridArray);
                if (bInerpolationSuccess == false)
                {
                    return false;
                }
                bInerpolationSuccess = CreateVirtualSensorMatrix(ptarrVirtualSensorsArray);
                if (bInerpolationSuccess == false)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("Initialize_MonotonBicubicInterplation(...) failed!", ex);
                return false;
            }
            if (bInerpolationSuccess == false)
            {
                return false;
            }
            else
            {
                // Both mask fields now share one array.
                this.CurrentMaskMatrix = this.MaskMatrix;
                return true;
            }
        }

        /// <summary>
        /// `Sqare` tests an inclusive box and `Circle` tests a strict distance. For points (10,10)
        /// and (12,11) with accuracy 2, the box 8..12 by 8..12 contains the second point, so the
        /// result is true. The distance is sqrt(5), about 2.24, which is not below 2, so the result
        /// is false. A point exactly at distance 2 also fails `Circle`.
        /// </summary>
        public static bool IsInRangeOf(Point2F point1, Point2F point2, uint accuracy, PointInRangeMatchOptions rangeType)
        {
            switch (rangeType)
            {
                case PointInRangeMatchOptions.Sqare:
                    return point1.X - accuracy <= point2.X && point1.X + accuracy >= point2.X &&
                        point1.Y - accuracy <= point2.Y && point1.Y + accuracy >= point2.Y;

                case PointInRangeMatchOptions.Circle:
                    return Math.Sqrt((point1.X - point2.X) * (point1.X - point2.X) + (point1.Y - point2.Y) * (point1.Y - point2.Y)) < accuracy;
                default:
                    // Any enum value other than the two handled ones throws instead of returning
                    // false.
                    throw new ArgumentOutOfRangeException("Invalid enum value.");
            }
        }
    }
}
