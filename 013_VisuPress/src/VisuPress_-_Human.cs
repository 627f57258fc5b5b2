/*
 * Declares the shared vocabulary used across the application: image-name constants, result and
 * mode enums, callback delegate types, screen interfaces and service contracts for exchanging data
 * between a reference recording and a current recording. The screen interfaces follow one calling
 * pattern: a Show method takes an init delegate, which supplies the starting data, and a finished
 * delegate, which receives the user's result as an object; the delegates declared here fit those
 * parameters. Many Notify delegates share parameter lists with operations of the comparison
 * contracts. The one piece of mutable shared state is the static ThisPage.ConnectionManagerType.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using FtdiCommunication;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPressBaseComponents;
using VisuPressPlugins;

namespace VisuPress
{
  #region GlobalVariables 

  /// <summary>
  /// Image file names kept as const strings; const values are copied into every calling assembly at
  /// build time, so changing one requires rebuilding the assemblies that reference it.
  /// </summary>
  public static class GlobalVar
  {
    public const string VisuPressLogoQuadrat = "PlantaPressLogo.png";
    public const string FoundSensorTypePlantaPressLeftImageName = "sensor_left_found.png";
    public const string FoundSensorTypePlantaPressRightImageName = "sensor_right_found.png";
    public const string FoundSensorTypeSeatMatImageName = "sensor_seatmat.png";
  }
  #endregion GlobalVariables

  #region result enums

  /// <summary>
  /// None is 4 rather than 0, so default(CalibrationFlag), and any field of this type left
  /// uninitialized, reads as IsCalibrated.
  /// </summary>
  public enum CalibrationFlag
  {
    [Description("None")]
    None = 4,
    [Description("IsCalibrated")]
    IsCalibrated = 0,
    [Description("IsNotCalibrated")]
    IsNotCalibrated = 1,
    [Description("WasCalibrated")]
    WasCalibrated = 2,
    [Description("WasNotCalibrated")]
    WasNotCalibrated = 3,
  }

  /// <summary>
  /// DownloadAndSave evaluates to 0 + 1 = 1, leaving Cancel as the only negative member.
  /// </summary>
  public enum ChooseRecordHandlingResult
  {
    Cancel = -1,
    FastSave = 0,
    DownloadAndSave = FastSave + 1
  }

  /// <summary>
  /// Except for Unknown (-1), each member is its predecessor plus one: Cancel 0, Select 1,
  /// SelectAll 2 and so on up to RemoveAllAndReload 10. Inserting a member in the middle shifts
  /// every later value, which matters wherever these integers are stored or compared.
  /// </summary>
  internal enum FileSelectionResultType
  {
    [Description("Unknown")]
    Unknown = -1,
    [Description("Cancel")]
    Cancel = 0,
    [Description("Select")]
    Select = Cancel + 1,
    [Description("SelectAll")]
    SelectAll = Select + 1,
    [Description("Load")]
    Load = SelectAll + 1,
    [Description("LoadAll")]
    LoadAll = Load + 1,
    [Description("Save")]
    Save = LoadAll + 1,
    [Description("SaveAll")]
    SaveAll = Save + 1,
    [Description("Remove")]
    Remove = SaveAll + 1,
    [Description("RemoveAndReload")]
    RemoveAndReload = Remove + 1,
    [Description("RemoveAll")]
    RemoveAll = RemoveAndReload + 1,
    [Description("RemoveAllAndReload")]
    RemoveAllAndReload = RemoveAll + 1
  };

  /// <summary>
  /// Explicit values: Cancel is -1, and Skip, SaveCopy and Overwrite count up from 0.
  /// </summary>
  internal enum DownloadHandleState
  {
    Cancel = -1,
    Skip = 0,
    SaveCopy = 1,
    Overwrite = 2
  };

  /// <summary>
  /// Failed -1, Canceled 0, Successful 1; default(DownloadFinishedState) is Canceled.
  /// </summary>
  internal enum DownloadFinishedState
  {
    Failed = -1,
    Canceled = 0,
    Successful = 1
  };

  #endregion result enums

  #region event and delegate types

  public delegate void UpdatePluginSupportDelegate(object sender, PropertyChangedEventArgs e);
  /// <summary>
  /// Used as the first argument of the Show methods below. The result is typed as object, so the
  /// receiving screen has to cast it.
  /// </summary>
  public delegate object InitSelection();
  public delegate Task<object> InitSelectionAsync();
  /// <summary>
  /// SelectionFinished and SelectionFinishedAsync have identical signatures but are distinct types.
  /// A method group converts to either one, but an instance of one cannot be assigned to the other
  /// without wrapping.
  /// </summary>
  public delegate Task<bool> SelectionFinished(object selectionResult);
  public delegate Task<bool> SelectionFinishedAsync(object selectionResult);
  /// <summary>
  /// The Ext variants add a second object argument that is passed alongside the result.
  /// </summary>
  public delegate Task<bool> SelectionFinishedExt(object selectionResult, object selectionParameter);
  public delegate Task<bool> SelectionFinishedExtAsync(object selectionResult, object selectionParameter);

  /// <summary>
  /// Returns Task. If several handlers are combined into one multicast delegate, invoking it yields
  /// only the last handler's Task.
  /// </summary>
  public delegate Task USBMasterConnectionChangedEventHandler(FTDI_USBDeviceInfo usbDevice, USBMasterConnectionState oldState, USBMasterConnectionState newState);

  public delegate Task NotifyChangeGuiIsEnabledStatus(bool newIsEnabledStatus);
  public delegate Task<bool> NotifyComparisionFinished();
  public delegate void NotifyExampleOperationFinished();
  public delegate bool? NotifyIsTaraSelectedInReference();
  /// <summary>
  /// Same parameters as IIpcVisuPressGuiOperations.NotifyNewScaleLimits, so a handler of this type
  /// can take that operation's arguments unchanged.
  /// </summary>
  public delegate Task NotifyNewScaleLimitsReceived(float newMinScale, float newMaxScale);
  /// <summary>
  /// The parameter order matches NotifyNewCurrentStatisticData and NotifyNewOverallStatisticData,
  /// so a contract implementation can pass its arguments straight through to this delegate.
  /// </summary>
  public delegate Task NotifyNewStatisticDataReceived(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureAreaPercent, double pressureAreaMM2, ulong frameCounter);
  public delegate Task<ReferenceMarkerItem[]> NotifyReferenceMarkerFromReferenceRequest();
  public delegate Task NotifyReferenceMarkerItemsReceived(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink);
  public delegate string NotifyReferenceRecordDescriptionAnDateRequest();
  /// <summary>
  /// Same shape as GetSensorCountFromReference; the other Notify…FromReference and Notify…Request
  /// delegates likewise mirror the IIpcVisuPressCompareDataOperations members.
  /// </summary>
  public delegate int NotifyReferenceSensorCountRequest();
  public delegate float? NotifyScaleLimitFromReference();
  public delegate Task<FrameStatistic> NotifyStatisticFramesForReferenceMarkerFromReferenceRequest(ReferenceMarkerItem referenceMarker, bool useTaredValues);
  public delegate Task<FrameStatistic[]> NotifyStatisticFramesFromReferenceRequest(StatisticFrameType statisticFrameType, bool useTaredValues);
  public delegate string[] NotifyTextFromReference();
  public delegate Task<bool> NotifyToolbarButtonPressed(string btnName);
  public delegate Task<bool> NotifyToolbarButtonSwitchPressed(string btnName, bool newState);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationBorderImage();
  public delegate Task<ImgDataContainer> NotifyVisualizationCopImage(float[][] sensorValues, bool useTaredValues);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationImagesWithMasspointHistory(float[][] sensorValues, bool useTaredValues);
  public delegate Task<ImgDataContainer[]> NotifyVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);
  /// <summary>
  /// The default labelCount of 4 applies only when a call goes through a variable of this delegate
  /// type, not when the target method is called directly.
  /// </summary>
  public delegate Task<ImgDataContainer> NotifyVisualizationScaleImage(uint width, uint height, uint labelCount = 4u);

  /// <summary>
  /// Members after None take implicit values: Open 1, Delete 2, Export 3.
  /// </summary>
  public enum RecordSelectionScreenAction
  {
    [Description("None")]
    None = 0,
    [Description("Open")]
    Open,
    [Description("Delete")]
    Delete,
    [Description("Export")]
    Export
  }

  public enum SearchMode
  {
    SearchMasterDataItems = 0,
    SearchTagItems
  }

  /// <summary>
  /// Maximum 0 through All 4.
  /// </summary>
  internal enum StatisticViewRow
  {
    [Description("Maximum")]
    Maximum = 0,
    [Description("Minimum")]
    Minimum,
    [Description("Average")]
    Average,
    [Description("Area")]
    Area,
    [Description("All")]
    All
  }

  /// <summary>
  /// SetNew takes the implicit value 1, following Reset = 0.
  /// </summary>
  public enum TaraAssistentResult
  {
    Cancel = -1,
    Reset = 0,
    SetNew,
  }

  public enum USBMasterConnectionState
  {
    Connected = 0,
    Disconnected
  }

  public enum PlayMode
  {
    [Description("Play")]
    Play = 0,
    [Description("Pause")]
    Pause,
    [Description("None")]
    None
  }

  public enum VisualizationMode
  {
    [Description("Live")]
    Live = 0,
    [Description("Play")]
    Play,
    [Description("Record")]
    Record,
    [Description("None")]
    None
  }

  public enum VisuPressComparisionInstanceType
  {
    [Description("None")]
    None = 0,
    [Description("ReferenceRecording")]
    ReferenceRecording,
    [Description("CurrentRecording")]
    CurrentRecording
  }

  /// <summary>
  /// A single process-wide value that starts as Setup. The field is not readonly, so any code can
  /// overwrite it, and every reader sees the latest assignment.
  /// </summary>
  public static class ThisPage
  {
    public static ConnectionManagerType ConnectionManagerType = ConnectionManagerType.Setup;
  }

  /// <summary>
  /// Setup 0, PlantaPress 1, SeatMat 2, BedMat 3.
  /// </summary>
  public enum ConnectionManagerType
  {
    [Description("Setup")]
    Setup = 0,
    [Description("PlantaPress")]
    PlantaPress,
    [Description("SeatMat")]
    SeatMat,
    [Description("BedMat")]
    BedMat
  }

  #endregion event and delegate types

  #region PlantaPress and SeatMat enums

  /// <summary>
  /// The numeric values follow the version text as major times ten plus minor: "3v1" is 3 * 10 + 1
  /// = 31. Unknown is -1.
  /// </summary>
  [DataContract]
  public enum PlantaPressHWVersion
  {
    [Description("Unknown")]
    Unknown = -1,

    [Description("2v0")]
    v20 = 20,

    [Description("2v1")]
    v21 = 21,

    [Description("3v0")]
    v30 = 30,

    [Description("3v1")]
    v31 = 31,
  }

  /// <summary>
  /// The numeric value equals the major version: "v2.0" is 2.
  /// </summary>
  [DataContract]
  public enum PlantaPressCC_HWVersion
  {
    [Description("Unknown")]
    Unknown = -1,

    [Description("v1.0")]
    v1 = 1,

    [Description("v2.0")]
    v2 = 2,
  }
  /// <summary>
  /// Left and Right are 0 and 1, None takes 2, and Unknown is -1.
  /// </summary>
  [DataContract]
  public enum PlantaPressSubTypes
  {
    [Description("Unknown")]
    Unknown = -1,

    [Description("Left")]
    Left = 0,

    [Description("Right")]
    Right,

    [Description("None")]
    None
  }

  /// <summary>
  /// No member has the value 1. Casting 1 to this type gives an unnamed value, and
  /// default(SeatMatHWVersions) is v0v1.
  /// </summary>
  [DataContract]
  public enum SeatMatHWVersions
  {
    [Description("0v1")]
    v0v1 = 0,

    [Description("v2.0")]
    v2v0 = 2
  }

  /// <summary>
  /// The values are chained: Size480x480 = 0 + 4848 = 4848 and Size500x500 = 4848 + 202 = 5050.
  /// Changing Size370x370 moves both of the others.
  /// </summary>
  [DataContract]
  public enum SeatMatVariants
  {
    [Description("Unknown")]
    Unknown = -1,
    [Description("Size370x370")]
    Size370x370 = 0,
    [Description("Size480x480")]
    Size480x480 = Size370x370 + 4848,
    [Description("Size500x500")]
    Size500x500 = Size480x480 + 202,
  }

  /// <summary>
  /// Square is 0 and is therefore the default; Unknown is -1, even though it is declared second.
  /// </summary>
  [DataContract]
  public enum SeatMatSubTypes
  {
    [Description("Square")]
    Square = 0,
    [Description("Unknown")]
    Unknown = -1,
  }
  /// <summary>
  /// Implicit values: LiveView 0, Download 1, Combined 2.
  /// </summary>
  public enum ConnectionScreenType
  {
    LiveView,
    Download,
    Combined
  }
  #endregion PlantaPress and SeatMat enums

  #region selection interfaces

  /// <summary>
  /// The BedMat, PlantaPress and SeatMat connection interfaces declare the same members but are
  /// separate types. One class can implement all three with a single set of public methods.
  /// </summary>
  public interface IBedMatConnectionSelection
  {
    /// <summary>
    /// Initialization is synchronous, while the finished callback returns Task&lt;bool&gt;.
    /// </summary>
    Task<bool> ShowConnections(InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished);
    void CloseConnections();
    /// <summary>
    /// checkSensor defaults to false, so callers that omit it check only the device at devAddr.
    /// </summary>
    Task<bool> CheckReconnectionState(ushort devAddr, bool checkSensor = false);
    /// <summary>
    /// Returns raw serial-number bytes for the device at index devIdx; the Sensor counterpart below
    /// has the same signature.
    /// </summary>
    byte[] ConnectedSerialNumberClient(int devIdx);
    byte[] ConnectedSerialNumberSensor(int devIdx);
  }

  public interface IPlantaPressConnectionSelection
  {
    Task<bool> ShowConnections(InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished);
    void CloseConnections();
    Task<bool> CheckReconnectionState(ushort devAddr, bool checkSensor = false);
    byte[] ConnectedSerialNumberClient(int devIdx);
    byte[] ConnectedSerialNumberSensor(int devIdx);
  }

  public interface ISeatMatConnectionSelection
  {
    Task<bool> ShowConnections(InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished);
    void CloseConnections();
    Task<bool> CheckReconnectionState(ushort devAddr, bool checkSensor = false);
    byte[] ConnectedSerialNumberClient(int devIdx);
    byte[] ConnectedSerialNumberSensor(int devIdx);
  }

  /// <summary>
  /// Unlike the connection screens, both callbacks here are asynchronous, and the finished callback
  /// also receives a selection parameter.
  /// </summary>
  public interface IPlantaPressDownloadSelection
  {
    Task<bool> ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished);
    void CloseSelection();
  }

  public interface ISeatMatDownloadSelection
  {
    Task<bool> ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished);
    void CloseSelection();
  }

  /// <summary>
  /// ShowSelection returns void, so callers cannot await the screen through this interface. The
  /// underlying control is exposed through CSVOptionsCtrl.
  /// </summary>
  public interface ICSVOptionsSelection
  {
    void ShowSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished);
    void CloseSelection();
    CSVOptionsScreen CSVOptionsCtrl { get; }
  }

  public interface IChooseRecordHandling
  {
    void ShowChooseRecordHandlingDialog(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished);
    void CloseChooseRecordHandlingDialog();
  }

  public interface IConfigValidation
  {
    string ToolTip { get; set; }
    ComparisonValues ComparisonValues { get; set; }
  }

  /// <summary>
  /// The init delegate is asynchronous, but the finished delegate is the plain SelectionFinished
  /// type.
  /// </summary>
  public interface IDeviceSelection
  {
    Task ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinished OnSelectionFinished);
    void CloseSelection();
  }

  public interface IGenericContourAndTaxelFile
  {
    string GetContourFileFile();
    string GetTaxelPositionFile();
  }

  /// <summary>
  /// Uses SelectionFinishedExt, so the result arrives together with a selection parameter.
  /// </summary>
  public interface IRecordSelection
  {
    void ShowSelection(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished);
    void CloseSelection();
  }

  /// <summary>
  /// Same calling pattern as IRecordSelection, with its own show and close methods.
  /// </summary>
  public interface ISetTaraPressure
  {
    void ShowTaraPressureDialog(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished);
    void CloseTaraPressureDialog();
  }

  #endregion selection interfaces

  #region comparision ipc interfaces

  /// <summary>
  /// The client implements this contract to receive calls from the service. The two one-way
  /// operations return void and the sender does not wait for them, while Echo is request-reply and
  /// waits for the client's string.
  /// </summary>
  public interface IIpcCallback
  {
    [OperationContract(IsOneWay = true)]
    void OnExampleOperationFinished();

    [OperationContract(IsOneWay = true)]
    void OnServerMessage(string message);

    [OperationContract]
    string Echo(string value);
  }

  /// <summary>
  /// Combines the handshake, GUI and compare-data contracts with NotifyClient and Ping.
  /// CallbackContract names IIpcCallback as the interface the service uses to call back into
  /// connected clients, which requires a duplex-capable binding.
  /// </summary>
  [ServiceContract(CallbackContract = typeof(IIpcCallback))]
  public interface IIpcComparisionService : IIpcVisuPressHandshakeInformation, IIpcVisuPressGuiOperations, IIpcVisuPressCompareDataOperations
  {
    [OperationContract(IsOneWay = true)]
    void NotifyClient(string message);

    [OperationContract]
    Task<bool> Ping();
  }

  /// <summary>
  /// Queries answered from the reference recording. The nullable float and bool results can return
  /// null in place of a value.
  /// </summary>
  [ServiceContract]
  public interface IIpcVisuPressCompareDataOperations
  {
    [OperationContract]
    string GetRecordDescriptionAndDateFromReference();

    [OperationContract]
    int GetSensorCountFromReference();

    [OperationContract]
    string[] GetPressureUnitsTextFromReference();

    [OperationContract]
    string[] GetSerialNumberTextFromReference();

    [OperationContract]
    string[] GetSensorTypeTextFromReference();

    [OperationContract]
    string[] GetSensorSizeTextFromReference();

    [OperationContract]
    float? GetScaleMinimumFromReference();

    [OperationContract]
    float? GetScaleMaximumFromReference();

    [OperationContract]
    bool? GetIsTaraSelectedInReference();

    [OperationContract]
    Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference();

    [OperationContract]
    Task<FrameStatistic[]> GetStatisticFramesFromReference(StatisticFrameType statisticFrameType, bool useTaredValues);

    [OperationContract]
    Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(ReferenceMarkerItem referenceMarker, bool useTaredValues);

    /// <summary>
    /// withMaxMarker defaults to false for callers that omit it.
    /// </summary>
    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker = false);

    /// <summary>
    /// Takes per-sensor value arrays together with markers; the per-sensor outer dimension is an
    /// assumption drawn from the sensorValues naming.
    /// </summary>
    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);

    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationImagesWithMasspointHistoryFromReference(float[][] sensorValues, bool useTaredValues);

    [OperationContract]
    Task<ImgDataContainer> GetVisualizationCopImageFromReference(float[][] sensorValues, bool useTaredValues);

    /// <summary>
    /// labelCount defaults to 4, matching the NotifyVisualizationScaleImage delegate.
    /// </summary>
    [OperationContract]
    Task<ImgDataContainer> GetVisualizationScaleImageFromReference(uint width, uint height, uint labelCount = 4u);

    [OperationContract]
    Task<ImgDataContainer[]> GetVisualizationBorderImageFromReference();
  }

  /// <summary>
  /// Calls that relay GUI actions and new statistic or marker data from one side of the comparison
  /// to the other.
  /// </summary>
  [ServiceContract]
  public interface IIpcVisuPressGuiOperations
  {
    [OperationContract]
    Task<bool> NotifyPressAnalyseToolbarButton(string btnName);

    [OperationContract]
    Task<bool> NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState);

    [OperationContract]
    Task NotifyNewScaleLimits(float newMinScale, float newMaxScale);

    /// <summary>
    /// The current and overall statistic operations share one parameter list and differ only by
    /// name.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    Task NotifyNewCurrentStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter);

    [OperationContract(IsOneWay = true)]
    Task NotifyNewOverallStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter);

    [OperationContract(IsOneWay = true)]
    Task NotifyReferenceMarkerItems(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink);

    [OperationContract(IsOneWay = true)]
    Task ChangeIsGuiEnabledStatus(bool isEnabled);
  }

  /// <summary>
  /// Identifies the role and the recordings of an instance before comparison data is exchanged;
  /// GetComparisionInstanceType returns one of the VisuPressComparisionInstanceType values.
  /// </summary>
  [ServiceContract]
  public interface IIpcVisuPressHandshakeInformation
  {
    [OperationContract]
    bool IsComparisionModeStarted();

    [OperationContract]
    VisuPressComparisionInstanceType GetComparisionInstanceType();

    [OperationContract]
    RecordInfoCore GetCurrentRecording();

    [OperationContract]
    RecordInfoCore GetReferenceRecording();

    [OperationContract]
    Guid GetMasterDataId();

    [OperationContract]
    int GetReferenceScreenIndex();

    /// <summary>
    /// Request-reply and returns Task&lt;bool&gt;, so the caller receives a result once the other
    /// side has handled the finish.
    /// </summary>
    [OperationContract]
    Task<bool> NotifyFinishComparision();
  }

  #endregion comparision ipc interfaces

  #region VisuPressMasterData interface

  /// <summary>
  /// Master data, settings and mode state that a page exposes for reading and writing.
  /// VisuPressPageType is get-only.
  /// </summary>
  public interface IVisuPressPage
  {
    #region public fields


    HumanPatientDataCollection CurrentMasterDataCollection
    {
      get;
      set;
    }

    HumanPatientData CurrentMasterData
    {
      get;
      set;
    }

    GeneralSettings GeneralSettings
    {
      get;
      set;
    }

    VisuPressPageType VisuPressPageType { get; }

    VisualizationMode CurrentVisualizationMode { get; set; }

    MasterDataMode CurrentMasterDataMode { get; set; }

    #endregion public fields
  }
  #endregion VisuPressMasterData interface
}

namespace VisuPress.PlantaPress
{
  /// <summary>
  /// Every member carries EnumMember, so DataContractSerializer transfers these values by name. The
  /// values run from Success 0 through UnexpectedError 11, with Unknown at -1.
  /// </summary>
  [DataContract]
  public enum ReadFileListInfoResult
  {
    [EnumMember]
    [Description("Unknown")]
    Unknown = -1,
    [EnumMember]
    [Description("Success")]
    Success = 0,
    [EnumMember]
    [Description("PathNotFound")]
    PathNotFound,
    [EnumMember]
    [Description("FileListInfoNotFound")]
    FileListInfoNotFound,
    [EnumMember]
    [Description("Timeout")]
    Timeout,
    [EnumMember]
    [Description("IncompatibleOrNoDevice")]
    IncompatibleOrNoDevice,
    [EnumMember]
    [Description("DeviceError")]
    DeviceError,
    [EnumMember]
    [Description("FormatError")]
    FormatError,
    [EnumMember]
    [Description("ParserError")]
    ParserError,
    [EnumMember]
    [Description("AddressError")]
    AddressError,
    [EnumMember]
    [Description("DeviceFileInfoCreationError")]
    DeviceFileInfoCreationError,
    [EnumMember]
    [Description("OperationCanceled")]
    OperationCanceled,
    [EnumMember]
    [Description("UnexpectedError")]
    UnexpectedError
  }

  /// <summary>
  /// LoadScreen 0, SaveScreen 1.
  /// </summary>
  public enum SelectionScreenType
  {
    LoadScreen = 0,
    SaveScreen
  }
}

namespace VisuPress.SeatMat
{
  /// <summary>
  /// Same names and values as VisuPress.PlantaPress.ReadFileListInfoResult but a different type.
  /// Converting between the two needs a cast through int, and code that imports both namespaces
  /// must qualify the name.
  /// </summary>
  [DataContract]
  public enum ReadFileListInfoResult
  {
    [EnumMember]
    [Description("Unknown")]
    Unknown = -1,
    [EnumMember]
    [Description("Success")]
    Success = 0,
    [EnumMember]
    [Description("PathNotFound")]
    PathNotFound,
    [EnumMember]
    [Description("FileListInfoNotFound")]
    FileListInfoNotFound,
    [EnumMember]
    [Description("Timeout")]
    Timeout,
    [EnumMember]
    [Description("IncompatibleOrNoDevice")]
    IncompatibleOrNoDevice,
    [EnumMember]
    [Description("DeviceError")]
    DeviceError,
    [EnumMember]
    [Description("FormatError")]
    FormatError,
    [EnumMember]
    [Description("ParserError")]
    ParserError,
    [EnumMember]
    [Description("AddressError")]
    AddressError,
    [EnumMember]
    [Description("DeviceFileInfoCreationError")]
    DeviceFileInfoCreationError,
    [EnumMember]
    [Description("OperationCanceled")]
    OperationCanceled,
    [EnumMember]
    [Description("UnexpectedError")]
    UnexpectedError
  }

  /// <summary>
  /// Duplicates the PlantaPress SelectionScreenType: LoadScreen 0, SaveScreen 1.
  /// </summary>
  public enum SelectionScreenType
  {
    LoadScreen = 0,
    SaveScreen
  }
}
