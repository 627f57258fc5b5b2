/*
 * Builds a CAM export PDF for the current measurement record by filling an HTML page, hosted in an
 * embedded WPF WebBrowser, through script calls and then asking that page to render the PDF as
 * base64 text. The control is exported through MEF under several plugin interfaces. The host first
 * calls InitializePlugin and then OnStartPlugin, which loads the HTML page; it also sets record
 * data, master data, counts, units and scale values. The plugin raises the host's events to obtain
 * statistic frames, heatmap, scale and border images. A button click runs OptionSelectionFinished,
 * then SetHtmlContent, then GeneratePdfReport, which saves and opens the file or attaches it to a
 * mail. Settings.Default is the shared store for the language, the checkbox states and the CAM
 * type, and every culture change rebuilds the resource manager and the translation dictionary
 * merged into the application resources.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Helpers;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;
using BuildVariants = Helpers.BuildVariants;
using VPResX;

namespace VPP_CamExport
{
  using VisuPressPlugins;

  [Export(typeof(IVisuPressPlugin))]
  [Export(typeof(IGeneralStatisticDataPlugin))]
  [Export(typeof(IDataVisualization2Plugin))]
  [Export(typeof(IVisuPressPluginMenuIntegration))]
  [Export(typeof(IScreenPlugin))]
  [Export(typeof(IRecordDataOperationPlugin))]
  [Export(typeof(IMasterDataOperationPlugin))]
  public partial class CamExportScreen : UserControl, 
                                         INotifyPropertyChanged, 
                                         IVisuPressPlugin,
                                         IGeneralStatisticDataPlugin,
                                         IDataVisualization2Plugin,
                                         IDataVisualizationPlugin,
                                         IVisuPressPluginMenuIntegration,
                                         IScreenPlugin,
                                         IRecordDataOperationPlugin,
                                         IMasterDataOperationPlugin
  {
    #region ressource handling
    // handling language changes within plugin
    private Dictionary<string, System.Windows.ResourceDictionary> m_dictAddedTranslationDictionaries =
                                        new Dictionary<string, System.Windows.ResourceDictionary>();

    protected readonly string AssemblyName =
                       System.Reflection.Assembly.GetCallingAssembly().GetName().Name;

    /// <summary>
    /// Null means the resource manager has not been built yet. InitResourceManager only builds it
    /// while it is null, and SetCurrentUICulture sets it back to null so that the next build uses
    /// the newly selected language.
    /// </summary>
    protected System.Resources.ResourceManager m_RM = null;

    /// <summary>
    /// A snapshot of the language taken when the control is constructed. It is not refreshed by
    /// OnTranslationChange, which writes through the CurrentSelectedLanguage property; that
    /// property reads Settings again on every access.
    /// </summary>
    public CultureInfo m_CurrentSelectedLanguage = new System.Globalization.CultureInfo(Settings.Default.CurrentLanguage);

    private bool m_bIsPluginInitialized = false;
    private bool m_bIsPluginStarted = false;
    System.Diagnostics.FileVersionInfo m_VPVersionInfo;

    /// <summary>
    /// The order of the steps matters. The assembly resolver is hooked first so that dependent
    /// assemblies can be found while the rest of the constructor runs. The culture and its
    /// translation dictionary are set before InitializeComponent so the XAML is loaded with the
    /// selected language already merged into the application resources.
    /// </summary>
    public CamExportScreen()
    {
      AppDomain currentDomain = AppDomain.CurrentDomain;
      // The handler is a static method, so removing it before adding it keeps exactly one
      // subscription on the AppDomain, however many instances of this control are created.
      currentDomain.AssemblyResolve -= new ResolveEventHandler(LoadFromMainAppFolderResolveEventHandler);
      currentDomain.AssemblyResolve += new ResolveEventHandler(LoadFromMainAppFolderResolveEventHandler);

      // The build variant settings are created from Settings.Default and a relative JSON path. The
      // result is exposed read-only through BuildSettings.
      m_BuildSettings = new BuildVariants.BuildSpecificSettings(Settings.Default,
                                                                "VisuPressResX/Talmevio Build/BuildVariantSettings.json");

      SetCurrentUICulture();
      InitializeComponent();
      // The style dictionary is added to this control's own resources after InitializeComponent,
      // so it applies to this control tree only and not to the whole application.
      BuildVariant.AddResourceDictionaryToFrameworkElementResources(this, "VisuPressStyleDictionary.xaml");

      // Bindings in the XAML resolve against this control's own properties, such as
      // CanGeneratePdfExport and the checkbox properties.
      this.DataContext = this;
      // Sets the browser's Silent flag so that script errors in the export page do not pop up
      // dialogs. If the underlying COM browser does not exist yet, HideScriptErrors retries once
      // the control has loaded.
      HideScriptErrors(ExportWebView, true);
    }

    /// <summary>
    /// Builds the instance resource manager and mirrors its string entries into a WPF
    /// ResourceDictionary, so that XAML lookups by key resolve in the selected language. The method
    /// first looks for a generated "&lt;namespace&gt;.Properties.CamExportScreen" type in this
    /// assembly and falls back to a manifest base name when that type does not exist. For example,
    /// switching de to en and back to de creates two dictionaries. On the second visit to de, the
    /// existing de dictionary is moved to the end of the merged list and no new one is created.
    /// </summary>
    protected virtual void InitResourceManager()
    {
      if (m_RM == null)
      {
        string clazz = "CamExportScreen";
        string nameSpace = this.GetType().Namespace;
        string assemblyName = this.GetType().Assembly.FullName;

        // Type.GetType needs the assembly-qualified form "TypeName,AssemblyFullName" here, because
        // the type lives in the plugin assembly and not in the caller's or the core library.
        Type resTyp = Type.GetType(nameSpace + ".Properties." + clazz + "," + assemblyName);
        if (resTyp == null)
        {
          m_RM = new System.Resources.ResourceManager("VPP_CamExport.VisuPressResX.Talmevio_Build."
            + clazz, this.GetType().Assembly);
        }
        else
        {
          m_RM = new System.Resources.ResourceManager(resTyp);
        }

        System.Windows.ResourceDictionary dict = new System.Windows.ResourceDictionary();

        // Each language is merged into the application resources only once. m_RM is reset on every
        // culture change, but this map is not, so switching back to a language moves its existing
        // dictionary to the end instead of adding it a second time.
        if (!m_dictAddedTranslationDictionaries.TryGetValue(CurrentSelectedLanguage.Name,
                                                            out System.Windows.ResourceDictionary addedDict))
        {
          // load strings for msg boxes of this class
          foreach (System.Collections.DictionaryEntry entry in m_RM.GetResourceSet(CurrentSelectedLanguage,
                          true, true))
          {
            // Only entries with a string key and a string value are copied. Non-string resources,
            // such as images in the same resource set, are skipped. GetResourceSet is called with
            // tryParents set to true, so a specific culture falls back to its parent cultures.
            string key = entry.Key as string;
            if (key != null)
            {
              string res = entry.Value as string;
              if (res != null)
              {
                dict.Add(key, res);
              }
            }
          }
          // The dictionary is recorded under the culture name before it is merged, so a later call
          // for the same language takes the else branch and reuses it.
          m_dictAddedTranslationDictionaries[CurrentSelectedLanguage.Name] = dict;
          Application.Current.Resources.MergedDictionaries.Add(dict);
        }
        else
        {
          // merged last, so this language wins the lookups again
          Application.Current.Resources.MergedDictionaries.Remove(addedDict);
          // Later merged dictionaries take precedence in WPF resource lookups, so re-adding the
          // dictionary at the end makes this language win over any other language dictionaries
          // that are still merged.
          Application.Current.Resources.MergedDictionaries.Add(addedDict);
        }
      }
    }

    /// <summary>
    /// Uses the static generated resource class and not m_RM. Because no culture argument is
    /// passed, ResourceManager.GetString resolves against the thread's CurrentUICulture, which
    /// SetCurrentUICulture sets. A key that does not exist returns null.
    /// </summary>
    public static string GetPluginStringResource(string resId)
    {
      return VPResX.CamExportScreen.ResourceManager.GetString(resId);
    }

    /// <summary>
    /// Splits a comma-separated resource value into a list without trimming. For example, "a, b,,c"
    /// gives "a", " b", "" and "c". An empty value is logged and returns an empty list.
    /// </summary>
    public static List<string> GetPluginStringListResource(string resId)
    {
      List<string> resList = new List<string>();

      // read resource comma-separated list
      string resValue = GetPluginStringResource(resId);
      if (resValue.Length == 0)
      {
        Logger.LogError("Maybe there is no specific resource? ");
        return resList;
      }
      else
      {
        // split the string resource content
        resList = resValue.Split(',').ToList<string>();
      }

      return resList;
    }

    /// <summary>
    /// Gets a value string from resources containing comma-separated "list" of all values of alignments.
    /// The list index starts at 0.
    /// </summary>
    /// <returns>The value from ressource list.</returns>
    /// <param name="listIdx">List index.</param>
    /// <param name="ressourceId">Ressource identifier.</param>
    private static string GetPluginStringRessourceListValue(int listIdx, string ressourceId)
    {
      // Returns the element at listIdx of a comma-separated resource, or "-" when the index is
      // outside the list. For example, with "Left,Right", index 1 gives "Right" and index 2 gives
      // "-". Any exception raised while splitting is swallowed, and the default "-" is returned.
      string ressourceText = GetPluginStringResource(ressourceId);

      // default value
      string value = "-";

      try
      {
        // get aligment values from ressources
        List<string> values = ressourceText.Split(',').ToList<string>();

        // ckeck index
        if ((listIdx >= 0) && (listIdx < values.Count))
        {
          value = values[listIdx];
        }
      }
      catch (Exception)
      {
      }

      return value;
    }

    /// <summary>
    /// Parses "A:1,B:2,C:3" into a string-to-string map. An item that does not split into exactly
    /// two parts on ':' is skipped, so "A" and "A:1:2" are ignored. A repeated key makes
    /// Dictionary.Add throw, and that exception is not caught here.
    /// </summary>
    public static Dictionary<string, string> GetPluginStringStringDictResource(string resId)
    {
      Dictionary<string, string> resDict = new Dictionary<string, string>();
      List<string> keyVal = new List<string>();

      // read resource contents in form: A:1,B:2,C:3
      string resValue = GetPluginStringResource(resId);
      if (resValue.Length == 0)
      {
        Logger.LogError("Maybe there is no specific resource? ");
        return resDict;
      }
      else
      {
        // split the string resource content
        List<string> items = resValue.Split(',').ToList<string>();
        foreach(string item in items)
        {
          keyVal = new List<string>();
          keyVal = item.Split(':').ToList<string>();
          if (keyVal.Count == 2)
          {
            resDict.Add(keyVal[0], keyVal[1]);
          }
        }
      }

      return resDict;
    }

    /// <summary>
    /// Same parsing as the string-to-string version, but each value goes through Convert.ToInt32. A
    /// non-numeric value such as "A:x" throws FormatException out of this method.
    /// </summary>
    public static Dictionary<string, int> GetPluginStringIntDictResource(string resId)
    {
      Dictionary<string, int> resDict = new Dictionary<string, int>();
      List<string> keyVal = new List<string>();

      // read resource contents in form: A:1,B:2,C:3
      string resValue = GetPluginStringResource(resId);
      if (resValue.Length == 0)
      {
        Logger.LogError("Maybe there is no specific resource? ");
        return resDict;
      }
      else
      {
        // split the string resource content
        List<string> items = resValue.Split(',').ToList<string>();
        foreach (string item in items)
        {
          keyVal = new List<string>();
          keyVal = item.Split(':').ToList<string>();
          if (keyVal.Count == 2)
          {
            resDict.Add(keyVal[0], Convert.ToInt32(keyVal[1]));
          }
        }
      }

      return resDict;
    }


    /// <summary>
    /// Reverse lookup that returns the first key whose integer value equals key. For example, with
    /// "A:1,B:2" and key 2 the result is "B". An empty resource or no match returns "". A
    /// non-numeric value reached before the match throws from Convert.ToInt32.
    /// </summary>
    public static string GetPluginStringIntDictResourceValue(int key, string strResourceDictId)
    {
      // read resource contents in form: A:1,B:2,C:3
      string resValue = GetPluginStringResource(strResourceDictId);

      List<string> keyVal = new List<string>();
      if (resValue.Length == 0)
      {
        return "";
      }
      else
      {
        // split the string resource content
        List<string> items = resValue.Split(',').ToList<string>();
        foreach (string item in items)
        {
          keyVal = new List<string>();
          keyVal = item.Split(':').ToList<string>();
          if (keyVal.Count == 2)
          {
            if (Convert.ToInt32(keyVal[1]) == key)
            {
              return keyVal[0];
            }
          }
        }
      }

      return "";
    }

 
    #endregion

    #region resource handling
    /// <summary>
    /// CanGeneratePdfExport is derived from this flag, so the setter raises change notifications
    /// for both properties to keep the bound button state current.
    /// </summary>
    public bool IsPluginInitialized
    {
      get
      {
        return m_bIsPluginInitialized;
      }

      set
      {
        m_bIsPluginInitialized = value;
        NotifyPropertyChanged("IsPluginInitialized");
        NotifyPropertyChanged("CanGeneratePdfExport");
      }
    }

    /// <summary>
    /// A null version info leaves the plugin uninitialized and returns null, which gives the host
    /// nothing to integrate. Otherwise the plugin registers itself in the command menu of the
    /// measurement page. InitResourceManager runs in both cases, but it has no effect while m_RM
    /// still holds the manager that the constructor built.
    /// </summary>
    public PluginIntegrationDefinition InitializePlugin(System.Diagnostics.FileVersionInfo visuPressFileVersionInfo)
    {
      PluginIntegrationDefinition integrationDefinition = null;
      m_VPVersionInfo = visuPressFileVersionInfo;

      if (m_VPVersionInfo != null)
      {
        IsPluginInitialized = true;
        integrationDefinition = new PluginIntegrationDefinition()
        {
          IntegratePluginInPage = new Dictionary<VisuPressPageType, PageIntegrationDefinition>()
          {
            {
              VisuPressPageType.Measurement,
              new MeasurementPageIntegrationDefinition(MenuIntegrationType.PageCommandMenu,
                                                       false,
                                                       false,
                                                       false,
                                                       true,
                                                       false,
                                                       false,
                                                       false,
                                                       true)
            },
          }
        };
      }
      else
      {
        IsPluginInitialized = false;
      }

      InitResourceManager();

      return integrationDefinition;
    }

    /// <summary>
    /// Raises notifications for CanGeneratePdfExport as well, because that property also depends on
    /// this flag.
    /// </summary>
    public bool IsPluginStarted
    {
      get
      {
        return m_bIsPluginStarted;
      }

      set
      {
        m_bIsPluginStarted = value;
        NotifyPropertyChanged("IsPluginStarted");
        NotifyPropertyChanged("CanGeneratePdfExport");
      }
    }

    /// <summary>
    /// Requires InitializePlugin to have succeeded first, otherwise the result is false and no GUI
    /// is loaded. The culture is applied again before the HTML page is loaded, and PluginStarted is
    /// awaited with the outcome of InitializePluginGui.
    /// </summary>
    public async Task<bool> OnStartPlugin()
    {
      if (IsPluginInitialized == true)
      {
        SetCurrentUICulture();
        IsPluginStarted = await InitializePluginGui();
        await PluginStarted?.Invoke(this, IsPluginStarted);
      }
      else
      {
        IsPluginStarted = false;
      }

      return IsPluginStarted;
    }

    public string PluginId
    {
      get => "VPP_CamExport";
    }

    public string PluginInformations
    {
      get => "CAM Export Plugin by Contoso Instruments.";
    }

    public event NotifyPluginStarted PluginStarted;

    public event NotifyPluginFinished PluginFinished;

    public event NotifyPluginShowWaitScreen PluginShowWaitScreen;

    public event NotifyPluginChangeWaitScreenMessage PluginChangeWaitScreenMessage;

    public event NotifyPluginHideWaitScreen PluginHideWaitScreen;

    /// <summary>
    /// Delegate type for a callback that receives the result of the PDF options choice.
    /// </summary>
    public delegate void NotifyHumanPDFOptionsDialogClosed(PdfOptionsDialogResult dialogResult);

    /// <summary>
    /// Master data of the current patient, supplied by the host. SetHtmlContent, GeneratePdfReport
    /// and CanGeneratePdfExport read it, and GeneratePdfReport uses its account number in the
    /// default file name.
    /// </summary>
    public HumanPatientData CurrentMasterData
    {
      get => m_CurrentMasterData;
      set
      {
        m_CurrentMasterData = value;
        NotifyPropertyChanged("CurrentMasterData");
      }
    }

    /// <summary>
    /// The sensor-defined and checkbox properties are all computed from the record, so the setter
    /// raises notifications for them too. Otherwise the checkboxes would keep showing state from
    /// the previous record.
    /// </summary>
    public MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase CurrentRecordData
    {
      get => m_CurrentRecordData;
      set
      {
        m_CurrentRecordData = value;
        NotifyPropertyChanged("CurrentRecordData");
        NotifyPropertyChanged("IsLeftSensorDefined");
        NotifyPropertyChanged("IsRightSensorDefined");
        NotifyPropertyChanged("IsLeftSensorCheckboxChecked");
        NotifyPropertyChanged("IsRightSensorCheckboxChecked");
      }
    }

    /// <summary>
    /// Each read builds a new CultureInfo from the stored name, so it always reflects Settings.
    /// Each write persists the name immediately. An unknown stored name makes the getter throw
    /// CultureNotFoundException.
    /// </summary>
    public System.Globalization.CultureInfo CurrentSelectedLanguage
    {
      get
      {
        return new System.Globalization.CultureInfo(Settings.Default.CurrentLanguage);
      }
      set
      {
        Settings.Default.CurrentLanguage = value.Name;
        Settings.Default.Save();
      }
    }

    private MasterDataComponents.HumanPatientData m_CurrentMasterData;
    private MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase m_CurrentRecordData;
    private int m_nSensorCount;
    private int m_nVisCount;
    private string[] m_arrPressureUnitsText;
    private System.Windows.Media.Color[] m_arrDataVisualizationColor;
    private float m_fltScaleMinimum;
    private float m_fltScaleMaximum;
    private bool m_bIsTaraSelected;
    private bool m_bIsScpSelected;
    private bool m_bIsCopSelected;
    /// <summary>
    /// Starts at -1 until the host assigns a frame. SetHtmlContent passes it to
    /// GetTimeKeyByFrameIndex to compute the timestamp of the exported frame.
    /// </summary>
    private int m_CurrentFrameIndex = -1;
    /// <summary>
    /// Selects which statistic SetHtmlContent requests from the host. Only CurrentSelected,
    /// MaxPressure, AveragePressure and DifferencePressure produce a report.
    /// </summary>
    private StatisticFrameType m_CurrentShownVisualization = StatisticFrameType.CurrentSelected;
    private BuildVariants.BuildSpecificSettings m_BuildSettings;

    /// <summary>
    /// Both GetPluginStringResource and m_RM resolve text through the thread's UI culture, so
    /// setting it here and forcing m_RM to be rebuilt keeps code strings and XAML strings in the
    /// same language.
    /// </summary>
    public void SetCurrentUICulture()
    {
      Thread.CurrentThread.CurrentUICulture = CurrentSelectedLanguage;
      m_RM = null;
      InitResourceManager();
    }

    public event NotifyPluginTranslationChanged PluginTranslationChanged;

    /// <summary>
    /// The CultureInfo constructor runs first, so an invalid langCode throws before anything is
    /// persisted, and the exception is caught and logged. On success the name is saved to Settings,
    /// SetCurrentUICulture reloads the translations from it, and PluginTranslationChanged is raised
    /// with the original code.
    /// </summary>
    public void OnTranslationChange(string langCode)
    {
      try
      {
        CultureInfo lngInfo = new CultureInfo(langCode);
        Thread.CurrentThread.CurrentUICulture = lngInfo;
        CurrentSelectedLanguage = lngInfo;
        SetCurrentUICulture();

        PluginTranslationChanged?.Invoke(this, langCode);
      }
      catch(Exception ex)
      {
        Logger.LogException($"OnTranslationChange(...): failed!", ex);
      }
    }
    #endregion

    #region IVisuPressPluginMenuIntegration implementation
    /// <summary>
    /// Fixed position of this plugin's button in the host's menu.
    /// </summary>
    public int ButtonMenuIndex
    {
      get { return 6; }
    }

    public ImageSource ButtonIconImage
    {
      // The pack URI points to a resource compiled into the plugin assembly. A new BitmapImage is
      // created on every read of the property.
      get { return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/VPP_CamExport;component/Resources/camexport.png",
                                                                        UriKind.Absolute));
          }
    }

    public string ButtonLabel
    {
      // The label and tooltip are read on every access, so they follow the current UI culture.
      get { return GetPluginStringResource("GenerateExportButtonLabel_Text"); }
    }

    public string ButtonTooltip
    {
      get { return GetPluginStringResource("GenerateExportButtonToolTip_Content"); }
    }

    /// <summary>
    /// The checkbox state lives in Settings, and the record may have changed while the control was
    /// hidden, so the bindings are told to read the sensor-defined and checkbox properties again.
    /// </summary>
    public void OnShow()
    {
      NotifyPropertyChanged("IsLeftSensorDefined");
      NotifyPropertyChanged("IsRightSensorDefined");
      NotifyPropertyChanged("IsLeftSensorCheckboxChecked");
      NotifyPropertyChanged("IsRightSensorCheckboxChecked");
    }

    public void OnHide()
    {
    }
    #endregion

    #region IScreenPlugin implementation
    public Size ScreenSize
    {
      // Returns an empty Size of 0 by 0.
      get { return new Size(); }
    }
    #endregion

    #region IGeneralStatisticDataPlugin implementation
    public event CalculateStatisticFrames GetStatisticFrames;
    /// <summary>
    /// Set by the host. GetValuesFromFrameStatistics uses it as the length of the per-sensor value
    /// array it hands to GetVisualizationImages.
    /// </summary>
    public int SensorCount
    {
      get
      {
        return m_nSensorCount;
      }
      set
      {
        m_nSensorCount = value;
      }
    }

    #endregion

    #region IDataVisualization2Plugin implementation
    public event CalculateVisualizationImages GetVisualizationImages;
    public event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
    public event CalculateVisualizationCopImage GetVisualizationCopImage;
    public event CalculateVisualizationScaleImage GetVisualizationScaleImage;
    public event CalculateVisualizationBorderImage GetVisualizationBorderImage;
    public event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarker;

    /// <summary>
    /// Set by the host. It is the loop bound for the sensor-type script variables, for the
    /// per-sensor page loop and for the array of sensor types filled when the control becomes
    /// visible.
    /// </summary>
    public int VisualizationCount
    {
      get
      {
        return m_nVisCount;
      }
      set
      {
        m_nVisCount = value;
      }
    }

    /// <summary>
    /// Indexed by the integer value of a sensor's horizontal position in SetVisualizationImage and
    /// joined into the scale label by SetAnalysePageDefaultLabels. Null falls back to the default
    /// unit text for the label.
    /// </summary>
    public string[] PressureUnitsText
    {
      get { return m_arrPressureUnitsText; }
      set { m_arrPressureUnitsText = value; }
    }

    /// <summary>
    /// Element 0 overrides the left table color and element 1 the right table color. A shorter
    /// array or null keeps the colors from the theme resources.
    /// </summary>
    public System.Windows.Media.Color[] DataVisualizationColor
    {
      get { return m_arrDataVisualizationColor; }
      set { m_arrDataVisualizationColor = value; }
    }
    /// <summary>
    /// Written into the report with two decimals in the current culture, followed by " N/cm²".
    /// </summary>
    public float ScaleMinimum
    {
      get { return m_fltScaleMinimum; }
      set { m_fltScaleMinimum = value; }
    }
    public float ScaleMaximum
    {
      get { return m_fltScaleMaximum; }
      set { m_fltScaleMaximum = value; }
    }
    /// <summary>
    /// Passed through to the GetStatisticFrames event when the statistics for the report are
    /// requested.
    /// </summary>
    public bool IsTaraSelected
    {
      get { return m_bIsTaraSelected; }
      set { m_bIsTaraSelected = value; }
    }
    public bool IsScpSelected
    {
      get { return m_bIsScpSelected; }
      set { m_bIsScpSelected = value; }
    }
    public bool IsCopSelected
    {
      get { return m_bIsCopSelected; }
      set { m_bIsCopSelected = value; }
    }
    #endregion

    #region IDataVisualizationPlugin Members
    /// <summary>
    /// Notifies on change. SetHtmlContent reads it to time-stamp the exported frame.
    /// </summary>
    public int CurrentFrameIndex
    {
      get => m_CurrentFrameIndex;
      set
      {
        m_CurrentFrameIndex = value;
        NotifyPropertyChanged("CurrentFrameIndex");
      }
    }

    public StatisticFrameType CurrentShownVisualization
    {
      get => m_CurrentShownVisualization;
      set
      {
        m_CurrentShownVisualization = value;
        NotifyPropertyChanged("CurrentShownVisualization");
      }
    }


    /// <summary>
    /// Handles the user's choice. Create, Send and Store first fill the HTML page and then generate
    /// the report; Cancel reports failure; None does nothing. The finally block runs on every path,
    /// including the early return when the page could not be filled. That path leaves result at its
    /// initial failed value, so the PluginFinished handlers always receive a result, the cursor is
    /// reset and the wait screen is hidden.
    /// </summary>
    private async Task<bool> OptionSelectionFinished(PdfOptionsDialogResult dialogResult)
    {
      // Settings are saved before any work starts, so the checkbox and type choices made in the
      // dialog are kept even if the export fails.
      Settings.Default.Save();
      PluginFinishedResult result = new PluginFinishedResult(false, "");
      try
      {
        Cursor = Cursors.Wait;
        switch (dialogResult)
        {
          case PdfOptionsDialogResult.None: 
            break;
          case PdfOptionsDialogResult.Create:
          case PdfOptionsDialogResult.Send:
          case PdfOptionsDialogResult.Store:
            {
              bool bRes = false;

              // The page script that builds the PDF reads the variables and images set by
              // SetHtmlContent, so this step must succeed before GeneratePdfReport runs.
              bRes = await SetHtmlContent();
              if (bRes == false)
              {
                new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                       GetPluginStringResource("CAMCreationFailedDialogTitle")).Show();
                return false;
              }

              bRes = await GeneratePdfReport(dialogResult);
              result = new PluginFinishedResult(bRes, "");
            }
            break;
          case PdfOptionsDialogResult.Cancel:
            result = new PluginFinishedResult(false, "");
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("Generating PDF report failed!", ex);
        new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                               GetPluginStringResource("CAMCreationFailedDialogTitle")).Show();
      }
      finally
      {
        Cursor = Cursors.Arrow;
        PluginFinished?.Invoke(this, result);
        await PluginHideWaitScreen?.Invoke(this, false);
      }

      return result.SuccessResult;
    }

    /// <summary>
    /// Pushes everything the export page needs into the browser through script calls: sensor types,
    /// creation date, version, image compression, footer logo, color scale image and its limits,
    /// master data, checkbox states, statistic type, and one page per defined sensor with its
    /// heatmap, border image and statistics. It returns false when the selected visualization is
    /// not supported or when any step throws. The wait screen is shown at the start and hidden in
    /// the finally block.
    /// </summary>
    private async Task<bool> SetHtmlContent()
    {
      bool bRes = false;

      try
      {
        await PluginShowWaitScreen?.Invoke(this, GetPluginStringResource("WaitScreenMsg_ProvidingReport"));

        Size imgSizeA5 = new Size(40, 20);
        Size szHmLegendGermanA = new Size(50, 25);
        Size szHmLegendGermanB = new Size(50, 25);
        
        string strFooterImageBase64 = "";

        _ = ArrayHelper.CreateAndInitArray<string>(VisualizationCount, "");

        for (int idx = 0; idx < VisualizationCount; idx++)
        {
          // The sensor type array is filled in ContentDialog_LoadedAsync when the control becomes
          // visible with a record. It must hold at least VisualizationCount entries before this
          // runs.
          SetDynJsVariable("SensorType_" + idx.ToString(), VisuPressSensorTypes[idx]);
        }

        // Datum als Zeichenkette "mit allen Formatspezifizierungen der
        // aktuellen Kultur"
        DateTime date = DateTime.Now;
        // "d" is the short date pattern of the current culture, so the creation date printed on
        // the report follows the user's locale.
        string currDateString = date.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);

        SetInnerHtmlById("datum", "Erstellt am " + currDateString);
        // The version part is empty when the host passed no version information to
        // InitializePlugin.
        string strVpVersion = "VisuPress v" + GetVisuPressVersionFromExecutingAssembly();

        this.ExportWebView.InvokeScript("eval", new object[] { "setVisuPressVersion('" + strVpVersion + "')" });
        string pictureEncoderID = Convert.ToString(2);

        // set compression level of images: higher number means higher quality but bigger size
        // 0: 10% higher number means higher quality but bigger size
        // 2: 55% (default)
        // 4: 100% lower number means lesser quality but lesser size
        this.ExportWebView.InvokeScript("eval", new object[] { "setImageCompression('" + pictureEncoderID + "')" });

        // Footer-Bild
        BitmapSource footerImageSrc = (BitmapSource)Helpers.ImageUtil.GetImageSourceFromResource("logoA.png");
        // Turning the logo by -90 degrees swaps its width and height, and the swapped size is what
        // the page receives. For example, a 200 by 50 pixel logo is sent as 50 by 200.
        BitmapSource footerRotatedImageSrc = RotateBitmapSourceBy90Degrees(ref footerImageSrc, false);
        imgSizeA5.Width = (int)footerRotatedImageSrc.Width;
        imgSizeA5.Height = (int)footerRotatedImageSrc.Height;

        // Konvertiert von Bildquelle in Zeichenkette. Insbesondere wird Base64-verschlüsselt.
        strFooterImageBase64 = Helpers.ImageUtil.GetBase64FromImage(footerRotatedImageSrc,
                                                                    Helpers.ImageUtil.PngEncoderId,
                                                                    1.0);
        // Zeige Bild im Browser an
        this.ExportWebView.InvokeScript("eval", new object[] { "setFooterImage('" + strFooterImageBase64 + "'," +
                                                   ((int)imgSizeA5.Width) + "," +
                                                   ((int)imgSizeA5.Height) +
                                                   ",'" + pictureEncoderID + "')" });

        // HM ohne Legende deutsch von ImageSource in base64 wandeln.
        string hmImageLegendInternational = "";

        // Scale image
        BitmapSource scaleImageSrc = await GetVisualizationScaleImage?.Invoke(this,
                                                                              (uint)800,
                                                                              (uint)120,
                                                                              (uint)4);


        // The scale image is requested at 800 by 120 pixels and rotated the same way as the logo,
        // so the page receives a 120 by 800 pixel image.
        hmImageLegendInternational = Helpers.ImageUtil.GetBase64FromImage(RotateBitmapSourceBy90Degrees(ref scaleImageSrc, false),
                                                                          Helpers.ImageUtil.PngEncoderId,
                                                                          1.0);
        // Zeige Bild im Browser an
        this.ExportWebView.InvokeScript("eval", new object[] { "setHeatmapImage('" + hmImageLegendInternational + "')" });


        // scale text
        string sMin = string.Format("{0:F2}", ScaleMinimum) + " N/cm²";
        // string.Format uses the current culture here. A minimum of 0.5 becomes "0.50 N/cm²" in
        // English and "0,50 N/cm²" in German.
        string sMax = string.Format("{0:F2}", ScaleMaximum) + " N/cm²";
        this.ExportWebView.InvokeScript("eval", new object[] { "SetScaleValues('" + sMin + "','" + sMax + "')" });

        // One border image per position. The per-sensor loop indexes this array by horizontal
        // position.
        BitmapSource[] borderImageSrc = await GetVisualizationBorderImage?.Invoke(this);

        // Without master data, the account number and private data variables are not sent, and the
        // page keeps whatever values it already had.
        if (CurrentMasterData != null)
        {
          SetDynJsVariable("AccountNumber", CurrentMasterData.AccountNumber);
          SetDynJsVariable("PrivateMasterData", ((MasterDataBase)CurrentMasterData).MasterDataFullDisplayString);
        }
        SetDynJsVariable("IsUsePrivateMasterDataCheckboxChecked", IsUsePrivateMasterDataCheckboxChecked);
        SetDynJsVariable("IsLeftSensorCheckboxChecked", IsLeftSensorCheckboxChecked);
        SetDynJsVariable("IsRightSensorCheckboxChecked", IsRightSensorCheckboxChecked);

        bool bSoleData = false;
        string soleAreaStateText = "";
        MeasuringComponents.FrameStatistic[] currentFrameStatistics = null;
        // Each supported visualization type requests the matching statistic frames. Only
        // CurrentSelected marks the page as showing a single selected frame. Any other type ends
        // the method with false, and the finally block still hides the wait screen.
        if (CurrentShownVisualization == StatisticFrameType.CurrentSelected)
          {
            currentFrameStatistics = await GetStatisticFrames?.Invoke(this,
                                                                      StatisticFrameType.CurrentSelected,
                                                                      IsTaraSelected);
            bSoleData = true;
            soleAreaStateText = GetPluginStringResource("CurrentSelectedText");
        }
        else if (CurrentShownVisualization == StatisticFrameType.MaxPressure)
        {
          currentFrameStatistics = await GetStatisticFrames?.Invoke(this,
                                                                    StatisticFrameType.MaxPressure,
                                                                    IsTaraSelected);
          bSoleData = false;
          soleAreaStateText = GetPluginStringResource("MaxPressureText");
        }
        else if (CurrentShownVisualization == StatisticFrameType.AveragePressure)
        {
          currentFrameStatistics = await GetStatisticFrames?.Invoke(this,
                                                                    StatisticFrameType.AveragePressure,
                                                                    IsTaraSelected);
          bSoleData = false;
          soleAreaStateText = GetPluginStringResource("AveragePressureText");
        }
        else if (CurrentShownVisualization == StatisticFrameType.DifferencePressure)
        {
          currentFrameStatistics = await GetStatisticFrames?.Invoke(this,
                                                                    StatisticFrameType.DifferencePressure,
                                                                    IsTaraSelected);
          bSoleData = false;
          soleAreaStateText = GetPluginStringResource("DifferencePressureText");
        }
        else
        {
          return bRes = false;
        }

        SetDynJsVariable("IsCurrentSelectedFrameShown", bSoleData);
        SetDynJsVariable("StatisticFrameTypeText", soleAreaStateText);

        // The heatmaps are computed by the host from copies of each frame's sensor values. The
        // array positions follow the order of the statistics array.
        BitmapSource[] frameHmSrc = await GetVisualizationImages?.Invoke(this,
                                                                     GetValuesFromFrameStatistics(ref currentFrameStatistics),
                                                                     false);


        // The page count is the number of checked sides, from 0 to 2. A sensor whose side is not
        // defined never counts, because its checkbox property returns false.
        int iActivePageCount = 0;
        if (IsLeftSensorCheckboxChecked == true) iActivePageCount++;
        if (IsRightSensorCheckboxChecked == true) iActivePageCount++;
        SetDynJsVariable("PageCount", (int)iActivePageCount);

        string pageText = GetPluginStringResource("PageText");
        string recordTimestampText = GetPluginStringResource("RecordDateTimeText");
        string recordFrameTsText = null;
        string recordPositionText = GetPluginStringResource("RecordPositionText");
        SetDynJsVariable("PageText", pageText);
        SetDynJsVariable("RecordDateTimeText", recordTimestampText);
        SetDynJsVariable("RecordPositionText", recordPositionText);

        // Paper size, record timestamp and frame timestamp are sent only when the record carries
        // device information.
        if (this.CurrentRecordData != null && this.CurrentRecordData.DeviceSetInfo != null)
        {
          // Holds the record's start time, converted to local time, as a timestamp string. It is
          // sent as RecordTimeStamp.
          string md5Device = DateTimeExt.AsTimestampString(CurrentRecordData.TimeStamp.AsLocalTime());

          // The paper size starts as a4. If any sensor's variant ID falls in one of the listed
          // sets, it becomes a3 and stays a3 for the rest of the loop.
          string paperSize = "a4";
          for (int i = 0; i < VisualizationCount; i++)
          {
            // smallest for Aniband is 47, the biggest is 2256. We need two sens for 2256 on A3 paper.
            ushort variant = GetSensorVariant(i);
            // A variant of 0 is what GetSensorVariant returns when there is no record, no device
            // info or no data for the sensor, or when the lookup fails. Such a sensor leaves the
            // paper size unchanged.
            if (variant != 0)
            {
              // The sets are 47–56 and 247–255, plus the same two ranges shifted by 1000 and by
              // 2000. For example, 1250 selects a3, while 100 or 256 leave a4.
              if (variant == 47 || // 47        --> Keine Angabe Ferse 
                  variant == 48 || // 48,reguläre Klinge (grau) - Kugelgelenk 15mm hoch
                  variant == 49 || // 49,reguläre Klinge (grau) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                  variant == 50 || // 50,reguläre Klinge (grau) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
                  variant == 51 || // 51,kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch
                  variant == 52 || // 52,kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk
                  variant == 53 || // 53,kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
                  variant == 54 || // 54,extra kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch
                  variant == 55 || // 55,extra kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk
                  variant == 56)   // 56,extra kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
              {
                paperSize = "a3";
              }
              else if (variant == 247 ||  // 247, reguläre Klinge (blau) - Kugelgelenk 15 mm hoch               _      --> Positionsangabe links fehlt 
                       variant == 248 ||  // 248, reguläre Klinge (blau) höher (mit Trekkingstativ ) Kugelgelenk
                       variant == 249 ||  // 249, reguläre Klinge (blau) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
                       variant == 250 ||  // 250, kurze Klinge (schwarz weiß) - Kugelgelenk
                       variant == 251 ||  // 251, kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk
                       variant == 252 ||  // 252, kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
                       variant == 253 ||  // 253, extra kurze Klinge (schwarz weiß) - Kugelgelenk
                       variant == 254 ||  // 254, extra kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk
                       variant == 255)    // 255, extra kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
              {
                paperSize = "a3";
              }
              // PlantaPress
              else if (
                  variant == 1047 ||  // Keine Angabe Ferse PlantaPress-2 (schwarz grau)                             --> ein Sensor --> obere Zeile des PDF nicht nutzen
                  variant == 1048 ||  // 48, reguläre Klinge (grau) - Kugelgelenk 15mm hoch 
                  variant == 1049 ||  // 49, reguläre Klinge (grau) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                  variant == 1050 ||  // 50, reguläre Klinge (grau) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                  variant == 1051 ||  // 51, kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch
                  variant == 1052 ||  // 52, kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                  variant == 1053 ||  // 53, kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                  variant == 1054 ||  // 54, extra kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch 
                  variant == 1055 ||  // 55, extra kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm 
                  variant == 1056)    // 56, extra kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
              {
                paperSize = "a3";
              }
              else if (
                        variant == 1247 ||  // Keine Angabe Ferse PlantaPress-2 (weiß blau)                          --> ein Sensor --> obere Zeile des PDF nicht nutzen
                        variant == 1248 ||  // 248, reguläre Klinge (grau) - Kugelgelenk 15mm hoch 
                        variant == 1249 ||  // 249, reguläre Klinge (grau) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                        variant == 1250 ||  // 250, reguläre Klinge (grau) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                        variant == 1251 ||  // 251, kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch
                        variant == 1252 ||  // 252, kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                        variant == 1253 ||  // 253, kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                        variant == 1254 ||  // 254, extra kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch 
                        variant == 1255)    // 255, extra kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm 
              {
                paperSize = "a3";
              }
              // PlantaProX
              else if (
                  variant == 2047 ||  // Keine Angabe Ferse PlantaPress-2 (schwarz grau)                                 --> ein Sensor --> obere Zeile des PDF nicht nutzen
                  variant == 2048 ||  // 48, reguläre Klinge (grau) - Kugelgelenk 15mm hoch 
                  variant == 2049 ||  // 49, reguläre Klinge (grau) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                  variant == 2050 ||  // 50, reguläre Klinge (grau) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                  variant == 2051 ||  // 51, kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch
                  variant == 2052 ||  // 52, kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                  variant == 2053 ||  // 53, kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                  variant == 2054 ||  // 54, extra kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch 
                  variant == 2055 ||  // 55, extra kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm 
                  variant == 2056)    // 56, extra kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher
              {
                paperSize = "a3";
              }
              else if (
                        variant == 2247 ||  // Keine Angabe Ferse PlantaPress-2 (weiß blau)                          --> ein Sensor --> obere Zeile des PDF nicht nutzen
                        variant == 2248 ||  // 248, reguläre Klinge (grau) - Kugelgelenk 15mm hoch 
                        variant == 2249 ||  // 249, reguläre Klinge (grau) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                        variant == 2250 ||  // 250, reguläre Klinge (grau) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                        variant == 2251 ||  // 251, kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch
                        variant == 2252 ||  // 252, kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm
                        variant == 2253 ||  // 253, kurze Klinge (schwarz weiß) noch höher ( mit Pendelstativ) Kugelgelenk ?? höher 
                        variant == 2254 ||  // 254, extra kurze Klinge (schwarz weiß) - Kugelgelenk 15mm hoch 
                        variant == 2255)    // 255, extra kurze Klinge (schwarz weiß) höher (mit Trekkingstativ ) Kugelgelenk 20mm 
              {
                paperSize = "a3";
              }
            }

            // build type with unit
            string frameTypeText = string.Concat(GetSensorTypeText(i), " ", GetSensorSizeText(i));
            string serialNr = GetSensorSerialNumberText(i);

            // Only sensors with defined data get a page. GetSensorSizeText, called just above
            // while the headline is built, also sends the sensor's "PageSize<index>" script
            // variable as a side effect.
            if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(i) == true)
            {
              // The frame time is taken once, from the first defined sensor, and reused for the
              // whole report.
              if (recordFrameTsText == null)
              {
                // sync framestamp with timestamp of record
                TimeSpan frameTimeSpan = CurrentRecordData.GetTimeKeyByFrameIndex(i, CurrentFrameIndex);
                // The frame time is the record start time plus the time offset of the current
                // frame for this sensor, converted to local time.
                recordFrameTsText = (CurrentRecordData.TimeStamp + frameTimeSpan).AsLocalTime().AsExactTimestampString();
              }

              FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition pos = CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(i);
              if (pos == FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Left)
              {
                // The headline gets the first letter of the localized side text, for example "L"
                // when LeftText is "Left". SeatMat sensors get no side suffix on the left.
                if (VisuPressSensorTypes[i] != VisuPressSensorType.SeatMat)
                {
                  // Only the first letter of the localized "left" text is appended. SeatMat
                  // sensors get no side suffix on the left.
                  frameTypeText = string.Concat(frameTypeText, " ", GetPluginStringResource("LeftText").Substring(0,1));
                }
                SetDynJsVariable("SerialNumberSensorLeft", serialNr);
              }
              else if (pos == FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right)
              {
                frameTypeText = string.Concat(frameTypeText, " ", GetPluginStringResource("RightText").Substring(0, 1));
                SetDynJsVariable("SerialNumberSensorRight", serialNr);
              }

              // The statistics, heatmap and border arrays are indexed by the integer value of the
              // horizontal position, not by the sensor index i. The host must therefore order
              // those arrays by position, and each position fills its own page.
              SetVisualizationImage(i, frameTypeText, ref currentFrameStatistics[(int)pos], ref frameHmSrc[(int)pos], ref borderImageSrc[(int)pos]);
            }
          }
          SetDynJsVariable("PageSize", paperSize);
          SetDynJsVariable("RecordTimeStamp", md5Device);
          SetDynJsVariable("RecordFrameTime", recordFrameTsText);
        }

        // free parts
        borderImageSrc = null;
        currentFrameStatistics = null;

        bRes = true;
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("SetHtmlContent() failed!", e);
        bRes = false;
      }
      finally
      {
        await PluginHideWaitScreen?.Invoke(this, false);
      }

      return bRes;
    }

    /// <summary>
    /// Calls the page function SetDynamicVariableFromExternal with the variable name and the value.
    /// A string value is wrapped in single quotes before it is passed; other values such as bool,
    /// int or enum are passed unchanged. The value must not be null, because GetType is called on
    /// it.
    /// </summary>
    private bool SetDynJsVariable(string variableName, object variableValue)
    {
      object value = variableValue;

      if (variableValue.GetType() == typeof(string))
      {
        value = @"'" + variableValue.ToString() + @"'";
      }
      else if (variableValue.GetType() == typeof(System.Array))
      {
        value = @"'" + variableValue.ToString() + @"'";
      }

      this.ExportWebView.InvokeScript("SetDynamicVariableFromExternal", new object[] { variableName,
                                          value});

      return true;
    }

    /// <summary>
    /// Calls the page function "Set" + name with the text form of the flag. For example,
    /// SetBoolVariable("Foo", true) calls SetFoo("True").
    /// </summary>
    private bool SetBoolVariable(string boolVariableName, bool boolVariableValue)
    {
      this.ExportWebView.InvokeScript("Set" + boolVariableName, new object[] { boolVariableValue.ToString() });

      return true;
    }

    /// <summary>
    /// Works like SetBoolVariable: it calls "Set" + name with the value's text form, "True" or
    /// "False".
    /// </summary>
    private bool SetStringVariable(string stringVariableName, bool stringVariablValue)
    {
      this.ExportWebView.InvokeScript("Set" + stringVariableName, new object[] { stringVariablValue.ToString() });

      return true;
    }

    /// <summary>
    /// Rotates by +90 degrees when clockwise is true and by -90 degrees otherwise, using a
    /// TransformedBitmap set up between BeginInit and EndInit. The clone is returned, and the ref
    /// argument is never reassigned.
    /// </summary>
    public BitmapSource RotateBitmapSourceBy90Degrees(ref BitmapSource input, bool clockwise=true)
    {
      // rotate the hm image for pdf
      TransformedBitmap rotatedBitmap= new TransformedBitmap();
      rotatedBitmap.BeginInit();
      rotatedBitmap.Source = input;
      if (clockwise == true)
      {
        rotatedBitmap.Transform = new RotateTransform(+90);
      }
      else
      {
        rotatedBitmap.Transform = new RotateTransform(-90);
      }
      rotatedBitmap.EndInit();
      return rotatedBitmap.Clone();
    }
    #endregion

    #region Plugin specific
    /// <summary>
    /// Sensor type per visualization index. It is filled from the record when the control becomes
    /// visible and read by SetHtmlContent and GetSensorSizeText.
    /// </summary>
    private VisuPress.CoreTypes.VisuPressSensorType[] VisuPressSensorTypes { get; set; }

    /// <summary>
    /// Returns "unknown" when there is no record, no device info or no data for the index. Any
    /// exception is logged and also yields "unknown".
    /// </summary>
    private string GetSensorTypeText(int sensorIdx)
    {
      string text = "unknown";

      try
      {
        if ((this.CurrentRecordData != null)                                 &&
            (this.CurrentRecordData.DeviceSetInfo != null)                   &&
            (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) == true))
        {
          text = ((VisuPressSensorType)this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorTypeId).Stringified();
        }
      }
      catch(Exception ex)
      {
        Logger.LogException("GetSensorTypeText() failed!", ex);
      }
      return text;
    }

    /// <summary>
    /// Returns "SN: " followed by the sensor's serial number, or "SN: unknown" when the sensor data
    /// is missing or the lookup throws.
    /// </summary>
    private string GetSensorSerialNumberText(int sensorIdx)
    {
      string serialId = "SN: unknown";

      try
      {
        if ((this.CurrentRecordData != null) &&
            (this.CurrentRecordData.DeviceSetInfo != null) &&
            (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) == true))
        {
          serialId = "SN: " + this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorSerialNumber;
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("GetSensorSerialNumberText() failed!", ex);
      }

      return serialId;
    }


    /// <summary>
    /// Converts the sensor's variant ID to the variant enum and returns its text. As a side effect
    /// it sends the sensor's type as the script variable "PageSize&lt;index&gt;", so calling it for
    /// a sensor also updates the page.
    /// </summary>
    private string GetSensorSizeText(int sensorIdx)
    {
      string text = "unknown";

      try
      {
        if ((this.CurrentRecordData != null) &&
            (this.CurrentRecordData.DeviceSetInfo != null) &&
            (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) == true))
        {
          text = ((PlantaPressVariants)this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorVariantId).Stringified();

          // save sensor sizes of frame for json/xls export
          SetDynJsVariable("PageSize" + sensorIdx.ToString(), this.VisuPressSensorTypes[sensorIdx]);
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("GetSensorSizeText() failed!", ex);
      }

      return text;
    }

    /// <summary>
    /// Returns 0 when the variant cannot be read. SetHtmlContent treats 0 as "no variant" when
    /// choosing the paper size.
    /// </summary>
    private ushort GetSensorVariant(int sensorIdx)
    {
      ushort variant = 0;

      try
      {
        if ((this.CurrentRecordData != null) &&
            (this.CurrentRecordData.DeviceSetInfo != null) &&
            (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) == true))
        {
          variant = this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorVariantId;
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("GetSensorVariant() failed!", ex);
      }

      return variant;
    }

    /// <summary>
    /// Reads the sensor width in millimetres from the sensor properties. A missing property,
    /// missing sensor data or an exception all return 0, which the page then receives as "0".
    /// </summary>
    private float GetSensorWidthInMMText(int sensorIdx)
    {
      float fRange = 0;

      try
      {
        if ((this.CurrentRecordData != null) &&
            (this.CurrentRecordData.DeviceSetInfo != null) &&
            (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) == true) &&
            (this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties != null) &&
            (TransferData.GetDeviceProperty<float>(this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties,
                                                   BaseConstants.PROP_SENSOR_WIDTH_IN_MM,
                                                   out fRange,
                                                   false) == true))
        {
          return fRange;
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("GetSensorWidthInMMText() failed!", ex);
      }

      return 0;
    }

    /// <summary>
    /// Reads the height the same way as the width. The same height property key decides in
    /// AreSensorsSupported and the sensor-defined checks whether a sensor can be exported.
    /// </summary>
    private float GetSensorHeightInMMText(int sensorIdx)
    {
      float fRange = 0;

      try
      {
        if ((this.CurrentRecordData != null) &&
            (this.CurrentRecordData.DeviceSetInfo != null) &&
            (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) == true) &&
            (this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties != null) &&
            (TransferData.GetDeviceProperty<float>(this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties,
                                                   BaseConstants.PROP_SENSOR_HEIGHT_IN_MM,
                                                   out fRange,
                                                   false) == true))
        {
          return fRange;

        }
      }
      catch (Exception ex)
      {
        Logger.LogException("GetSensorHeightInMMText() failed!", ex);
      }

      return 0;
    }


    /// <summary>
    /// The file name prefix depends on the number of sensor connections. One connection uses the
    /// seat mat text and two use the standard text. Any other count, or a missing record or device
    /// info, keeps "Sensor CAM Export ".
    /// </summary>
    private string ReportFilenameFirstPartText

    {
      get
      {
        // calculate name for report
        string strFilename = "Sensor CAM Export ";
        if (this.CurrentRecordData != null)
        {
          if (this.CurrentRecordData.DeviceSetInfo != null)
          {
            if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
            {
              strFilename = GetPluginStringResource("SeatMat_ReportFilenameFirstPartText");
            }
            else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
            {
              strFilename = GetPluginStringResource("ReportFilenameFirstPartText");
            }
          }
        }

        return strFilename;
      }
    }

    private bool SetInnerHtmlById(string elemId, string newValue)
    {
      // The element ID and value are placed between single quotes in the evaluated script, so
      // neither may contain a single quote. A null script result converts to false.
      return Convert.ToBoolean(this.ExportWebView.InvokeScript("eval", new object[] { "SetInnerHtmlById('" + elemId +
                                                                                                          "','" + newValue + "')" }));
    }

    /// <summary>
    /// Collects all values for one sensor page as key/value pairs and sends them to the page in a
    /// single call. The page number is the position value plus 1, so position 0 fills page 1.
    /// Without statistics, placeholder image sizes and "-" values are added first. For that reason
    /// the image sizes added later are written with the indexer, because Dictionary.Add would throw
    /// on the existing keys.
    /// </summary>
    private bool SetVisualizationImage(int sensorIdx,
                                       string headlineText,
                                       ref MeasuringComponents.FrameStatistic frameStatistic,
                                       ref BitmapSource visImageSrc,
                                       ref BitmapSource borderImageSrc)
    {
      FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition position = this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(sensorIdx);

      Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();
      dictPageInfos.Add("headline", headlineText);

      // Seiten im PDF starten mit index 1, das Array beginnt aber bei 0, daher +1
      int iPageId = (int)position + 1;

      SetAnalysePageDefaultLabels(ref dictPageInfos);

      // set new images
      string iw = "0";
      string ih = "0";
      string mmw = this.GetSensorWidthInMMText(sensorIdx).ToString();
      string mmh = this.GetSensorHeightInMMText(sensorIdx).ToString();
      string visImageBase64 = "";
      string borderImageBase64 = "";

      // statistic values ... 
      float[] dSensorValue = null;
      if (frameStatistic != null)
      {
        dSensorValue = new float[frameStatistic.SensorValues.Length];
        frameStatistic.SensorValues.CopyTo(dSensorValue, 0);
      }
      else
      {
        dictPageInfos.Add("img_data", visImageBase64);
        dictPageInfos.Add("img_px_width", iw);
        dictPageInfos.Add("img_px_height", ih);
        dictPageInfos.Add("img_mm_width", mmw);
        dictPageInfos.Add("img_mm_height", mmh);
        dictPageInfos.Add("min", "-");
        dictPageInfos.Add("max", "-");
        dictPageInfos.Add("avg", "-");
        dictPageInfos.Add("avgarea", "-");
      }

      if (visImageSrc != null)
      {
        // get image sizes
        iw = visImageSrc.PixelWidth.ToString();
        ih = visImageSrc.PixelHeight.ToString();

        // Konvertiert von Bildquelle in Zeichenkette. Insbesondere wird Base64-verschlüsselt.
        visImageBase64 = Helpers.ImageUtil.GetBase64FromImage(Helpers.ImageUtil.AlphaToColor(visImageSrc, Colors.White),
                                                              Helpers.ImageUtil.PngEncoderId,
                                                              1.0);
      }

      if (borderImageSrc != null)
      {
        borderImageBase64 = Helpers.ImageUtil.GetBase64FromImage(borderImageSrc,
                                                                 Helpers.ImageUtil.PngEncoderId,
                                                                 1.0);
      }

      // PressureUnitsText must have an entry for this position's integer value, because it is
      // indexed without a bounds check. The statistic keys get the position as a suffix, such as
      // "min_0", so they do not collide with the placeholder keys "min", "max", "avg" and
      // "avgarea".
      SetAnalysePageValues(ref dictPageInfos, 
                           (int)position,
                           frameStatistic,
                           PressureUnitsText[(int)position]);

      if (visImageBase64 != null)
      {
        dictPageInfos.Add("img_vis_data", visImageBase64);
        dictPageInfos.Add("img_border_data", borderImageBase64);
        dictPageInfos["img_px_width"] = iw;
        dictPageInfos["img_px_height"] = ih;
        dictPageInfos["img_mm_width"] = mmw;
        dictPageInfos["img_mm_height"] = mmh;
      }

      // set values to p[age
      return SetPageInfos(iPageId, dictPageInfos);
    }

    /// <summary>
    /// Flattens the dictionary into one argument list of the form page ID, key 1, value 1, key 2,
    /// value 2 and so on. For example, page 1 with only a headline becomes "1", "headline",
    /// "&lt;text&gt;". The page's SetPageInfos must return a boolean, because the result is cast
    /// with (bool).
    /// </summary>
    private bool SetPageInfos(int pageId, Dictionary<string, string> dictPageInfos)
    {
      List<string> listPageInfos = new List<string>();
      listPageInfos.Add(pageId.ToString());
      foreach (KeyValuePair<string, string> item in dictPageInfos)
      {
        listPageInfos.Add(item.Key);
        listPageInfos.Add(item.Value);
      }

      // SetPageInfos(pageID, headline, strGait, strImageBase64, strMD5, iw, ih, ow, oh);
      return (bool)this.ExportWebView.InvokeScript("SetPageInfos", listPageInfos.ToArray());
    }

    /// <summary>
    /// Same as the integer overload, for callers that already have the page ID as text.
    /// </summary>
    private bool SetPageInfos(string pageId, Dictionary<string, string> dictPageInfos)
    {
      List<string> listPageInfos = new List<string>();
      listPageInfos.Add(pageId);
      foreach (KeyValuePair<string, string> item in dictPageInfos)
      {
        listPageInfos.Add(item.Key);
        listPageInfos.Add(item.Value);
      }

      // SetPageInfos(pageID, headline, strGait, strImageBase64, strMD5, iw, ih, ow, oh);
      return (bool)this.ExportWebView.InvokeScript("SetPageInfos", listPageInfos.ToArray());
    }

    /// <summary>
    /// The scale label depends on the units. No unit array uses the default unit text; a single
    /// unit or identical units use that one unit; mixed units are joined with "/". For example,
    /// "kPa" and "psi" give "kPa/psi". The table colors come from the theme brushes unless
    /// DataVisualizationColor overrides them, and FindResource throws if either brush key is
    /// missing.
    /// </summary>
    private void SetAnalysePageDefaultLabels(ref Dictionary<string, string> dictPageInfos)
    {
      // scale label
      string strScaleLabel = GetPluginStringResource("PDFReportScaleInText") + " ";
      string strDefaultPressIso = GetPluginStringResource("PDFReportScaleUnitDefaultText");
      if (PressureUnitsText == null)
      {
        dictPageInfos.Add("label_scale", strScaleLabel + strDefaultPressIso);
      }
      else if (PressureUnitsText != null  &&
               PressureUnitsText.Length == 1)
      {
        dictPageInfos.Add("label_scale", strScaleLabel + PressureUnitsText[0]);
      }
      else if (ArrayHelper.IfAll(PressureUnitsText, PressureUnitsText[0]) == true)
      {
        dictPageInfos.Add("label_scale", strScaleLabel + PressureUnitsText[0]);
      }
      else
      {
        string unitText = "";
        for(int i = 0; i < PressureUnitsText.Length; i++)
        {
          unitText = unitText + PressureUnitsText[i];
          if (i < PressureUnitsText.Length - 1)
          {
            unitText = unitText + "/";
          }
        }
        dictPageInfos.Add("label_scale", strScaleLabel + unitText);
      }

      // colors and text for table
      System.Windows.Media.Color colorLeft = (System.Windows.Media.Color)
                                             ((SolidColorBrush)this.FindResource("GaitProfileChart.LeftDataColor")).Color;
      System.Windows.Media.Color colorRight = (System.Windows.Media.Color)
                                              ((SolidColorBrush)this.FindResource("GaitProfileChart.RightDataColor")).Color;
      if (DataVisualizationColor != null && DataVisualizationColor.Length >=1)
      {
        colorLeft = DataVisualizationColor[0];
      }
      if (DataVisualizationColor != null && DataVisualizationColor.Length >= 2)
      {
        colorRight = DataVisualizationColor[1];
      }

      dictPageInfos.Add("table_col_left", GetPluginStringResource("PDFReportTableHeaderLeft"));
      dictPageInfos.Add("table_col_right", GetPluginStringResource("PDFReportTableHeaderRight"));
      dictPageInfos.Add("table_color_left_R", colorLeft.R.ToString());
      dictPageInfos.Add("table_color_left_G", colorLeft.G.ToString());
      dictPageInfos.Add("table_color_left_B", colorLeft.B.ToString());
      dictPageInfos.Add("table_color_right_R", colorRight.R.ToString());
      dictPageInfos.Add("table_color_right_G", colorRight.G.ToString());
      dictPageInfos.Add("table_color_right_B", colorRight.B.ToString());

      // statistic attribute names
      dictPageInfos.Add("label_min", GetPluginStringResource("PDFReportTableLabelMinPressure"));
      dictPageInfos.Add("label_max", GetPluginStringResource("PDFReportTableLabelMaxPressure"));
      dictPageInfos.Add("label_avg", GetPluginStringResource("PDFReportTableLabelAvgPressure"));
      dictPageInfos.Add("label_avgarea", GetPluginStringResource("PDFReportTableLabelPressureAreaPrc"));
      dictPageInfos.Add("label_avgareacm2", GetPluginStringResource("PDFReportTableLabelPressureArea"));
    }

    /// <summary>
    /// Formats the statistics with two decimals and adds their units, with keys suffixed by the
    /// visualization index. A null statistic writes "0" for every value. The area in mm² is divided
    /// by 100 to give cm², so 1250 mm² is shown as "12.50 cm²".
    /// </summary>
    private void SetAnalysePageValues(ref Dictionary<string, string> dictPageInfos,
                                      int visIdx, 
                                      MeasuringComponents.FrameStatistic statistic,
                                      string sensorUnit)
    {
      string strVisIdx = visIdx.ToString();
      string strUnitPressure = " " + sensorUnit;
      string strUnitArea = " %";
      string strUnitAreaCm2 = " cm²";
      string dMin = "0";
      string dMax = "0";
      string dAvg = "0";
      string dAvgArea = "0";
      string dAvgAreaMm2 = "0";

      if (statistic != null)
      {
        dMin = string.Format("{0:F2}", statistic.MinPressure);
        dMax = string.Format("{0:F2}", statistic.MaxPressure);
        dAvg = string.Format("{0:F2}", statistic.AvgPressure);
        dAvgArea = string.Format("{0:F2}", statistic.PercPressureArea);
        dAvgAreaMm2 = string.Format("{0:F2}", statistic.PressureAreaMM2 / 100);
      }

      dictPageInfos.Add("min_" + strVisIdx, dMin + strUnitPressure);
      dictPageInfos.Add("max_" + strVisIdx, dMax + strUnitPressure);
      dictPageInfos.Add("avg_" + strVisIdx, dAvg + strUnitPressure);
      dictPageInfos.Add("avgarea_" + strVisIdx, dAvgArea + strUnitArea);
      dictPageInfos.Add("avgareacm2_" + strVisIdx, dAvgAreaMm2 + strUnitAreaCm2);
    }


    /// <summary>
    /// A missing record returns false before any dialog or wait screen appears. The default file
    /// name is prefix, account number and date, with characters invalid in file names removed, so
    /// master data must be set. Create keeps showing the save dialog until a write succeeds or the
    /// user cancels; cancelling counts as success. Send writes to the Documents folder under a free
    /// name and opens a mail with the file attached. Any other choice, Store included, returns
    /// false.
    /// </summary>
    private async Task<bool> GeneratePdfReport(PdfOptionsDialogResult userChoice=PdfOptionsDialogResult.Create)
    {
      bool bRes = false;

      if (this.CurrentRecordData == null)
      {
        // could not create pdf file
        return false;
      }

      // prepare dialog
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      // SpecialFolder.Personal is the user's Documents folder. It is the start folder of the save
      // dialog and the target folder when sending.
      string myDocDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      saveFileDialog.InitialDirectory = myDocDirectory;
      saveFileDialog.Title = GetPluginStringResource("SaveCamExportDialogTitle");
      saveFileDialog.Filter = GetPluginStringResource("SavePdfExportDialogFilter");


      // calculate name for report
      DateTime date = DateTime.Now;
      string currDateString = date.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
      string reportFilenameToSave = ReportFilenameFirstPartText;
      reportFilenameToSave = reportFilenameToSave + " " + CurrentMasterData.AccountNumber;
      reportFilenameToSave = reportFilenameToSave + " " + currDateString;
      reportFilenameToSave =
                    Helpers.RegexUtil.RgxFilterInvalidFileName.Replace(reportFilenameToSave, "");
      saveFileDialog.FileName = reportFilenameToSave;

      try
      {
        await PluginShowWaitScreen?.Invoke(this, GetPluginStringResource("WaitScreenMsg_CreatingReport"));

        // save html report as pdf report
        bool bReportCreationFinished = false;
        if (userChoice == PdfOptionsDialogResult.Create)
        {
          // let user select path and filename to save as
          while (bReportCreationFinished == false)
          {
            bool? dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult == true)
            {
              reportFilenameToSave = saveFileDialog.FileName;
              // A locked file only triggers a warning. The loop then shows the dialog again so
              // that another name can be chosen.
              if (Helpers.FileAndFolderHelper.IsFileLocked(reportFilenameToSave) == true)
              {
                new MessageDialog(string.Format(GetPluginStringResource("SaveCamExportWarningFileInUseDialogText"),
                                                Path.GetFileName(reportFilenameToSave)),
                                 GetPluginStringResource("SaveCamReportWarningFileInUseDialogTitle"),
                                 MessageBoxButton.OK, MessageBoxImage.Warning).Show();
              }
              else
              {
                bRes = await CreateAndWritePdfReport(reportFilenameToSave);
                if (bRes == true)
                {
                  bRes = await OpenPdfReport(reportFilenameToSave);
                }
                reportFilenameToSave = null;
                // A failed write or open leaves the loop running, so the dialog appears again and
                // the user can retry.
                bReportCreationFinished = bRes;
              }
            }
            else
            {
              bReportCreationFinished = true;
              bRes = true;
              await Logger.LogDebugAsync("GeneratePdfReport(): Operation cancelled.");
            }
          }
        }
        // send as email
        else if (userChoice == PdfOptionsDialogResult.Send)
        {
          // filename must unique, so create a free filename
          int iCount = 1;
          string sCountPrefix = "";
          string reportPathToSave = "";

          // Appends "_2", "_3" and so on until a path is not locked. For example, if "Report
          // 123.pdf" is locked, "Report 123_2.pdf" is tried next. A file that exists but is not
          // locked is reused and overwritten.
          while (bReportCreationFinished == false)
          {
            reportPathToSave = Path.Combine(myDocDirectory,
                                            Path.GetFileName(reportFilenameToSave) + sCountPrefix + ".pdf");
            if (Helpers.FileAndFolderHelper.IsFileLocked(reportPathToSave) == true)
            {
              iCount++;
              sCountPrefix = "_" + iCount.ToString();
            }
            else
            {
              bReportCreationFinished = true;
            }
          }

          // export as pdf
          bRes = await CreateAndWritePdfReport(reportPathToSave);
          if (bRes == true)
          {
            bRes = await SendPdfReport(CurrentMasterData, reportPathToSave, currDateString);
          }
          reportPathToSave = null;
        }

        return bRes;
      }
      catch (Exception e)
      {
        await VisuPress.Logging.Logger
              .LogExceptionAsync("GeneratePdfReport() failed! Could not create pdf file!", e);

        return false;
      }
      finally
      {
        await PluginHideWaitScreen?.Invoke(this, false);
      }
    }

    /// <summary>
    /// Evaluates buildAllNew() in the page, which returns the PDF as a base64 data URI. The data
    /// URI prefix is stripped and the rest is decoded into bytes. An empty result or decoded
    /// content shows an error dialog and returns false. Invalid base64 throws, and that exception
    /// is caught, logged and reported in the same way. Success requires the file to exist after
    /// writing.
    /// </summary>
    private async Task<bool> CreateAndWritePdfReport(string reportFilenameToSave)
    {
      bool bRes = false;

      try
      {
        // main omcJs interface on page
        // see: https://www.codeproject.com/Articles/23783/Hosting-HTML-via-WPF-webbrowser-control-And-using
        string base64Pdf = (string)this.ExportWebView.InvokeScript("eval", new object[] { "buildAllNew()" });
        if (base64Pdf == null || base64Pdf == "")
        {
          new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                 GetPluginStringResource("CAMCreationFailedDialogTitle")).Show();

          return false;
        }

        // decode from base64
        byte[] content = Convert.FromBase64String(base64Pdf.Replace("data:application/pdf;base64,", ""));

        // check result
        if (content.Length == 0)
        {
          // could not create pdf file
          await Logger.LogErrorAsync("GeneratePdfReport() failed! Result from pdf generation is corrupt!");

          new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                 GetPluginStringResource("CAMCreationFailedDialogTitle")).Show();

          return false;
        }

        // write bytes to pdf file
        File.WriteAllBytes(reportFilenameToSave, content);

        if (File.Exists(reportFilenameToSave) == true)
        { 
          bRes = true;
        }
      }
      catch (Exception e)
      {
        await VisuPress.Logging.Logger
              .LogExceptionAsync("CreateAndWritePdfReport() failed! Could not create pdf file!", e);

         new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                 GetPluginStringResource("CAMCreationFailedDialogTitle")).Show();

        return false;
      }

      return bRes;
    }
    
    /// <summary>
    /// Hands the file path to Process.Start so the file is opened by the program associated with
    /// PDF files. When the file is missing, an error is logged and shown but true is still
    /// returned, which ends the save loop in GeneratePdfReport.
    /// </summary>
    private async Task<bool> OpenPdfReport(string reportFilenameToOpen)
    {
      bool bRes = false;

      try
      {
        if (File.Exists(reportFilenameToOpen) == true)
        {
          Process.Start(reportFilenameToOpen);
          bRes = true;
        }
        else
        {
          await Logger.LogErrorAsync("OpenPdfReport() failed! Could not open file!");
          new ErrorMessageDialog(GetPluginStringResource("CAMCreationFailedDialogText"),
                                 GetPluginStringResource("CAMCreationFailedDialogTitle")).Show();
          bRes = true;
        }
        
      }
      catch (Exception e)
      {
        await VisuPress.Logging.Logger
              .LogExceptionAsync("OpenPdfReport() failed! Could not open pdf file!", e);

        return false;
      }

      return bRes;
    }
    
    /// <summary>
    /// Opens the mail program's send window with the report attached, through the MAPI wrapper. The
    /// subject is the resource text, then the patient's given and family name, then the timestamp
    /// in parentheses. The body is the message text, four blank lines and the attachment hint with
    /// the quoted file name. A null patient throws inside the try, so the method returns false.
    /// </summary>
    private async Task<bool> SendPdfReport(HumanPatientData currentPatientData,
                                           string reportFilenameToSave,
                                           string reportTimeStampString)
    {
      bool bRes = false;

      try
      {
        // open email application with attachment
        Helpers.MAPI32Wrapper wrapper = new Helpers.MAPI32Wrapper();
        wrapper.AddAttachment(reportFilenameToSave);
        string subject = GetPluginStringResource("SendReportSubject") +
                         currentPatientData.GivenName + " " +
                         currentPatientData.FamilyName + "(" +
                         reportTimeStampString + ")";
        string message = GetPluginStringResource("SendReportText");
        message = message + Environment.NewLine;
        message = message + Environment.NewLine;
        message = message + Environment.NewLine;
        message = message + Environment.NewLine;
        message = message + GetPluginStringResource("SendReportAttachmentHint") +
                            "'" + Path.GetFileName(reportFilenameToSave) + "'";
        message = message + Environment.NewLine;
        wrapper.SendMailPopup(subject, message);
        bRes = true;
      }
      catch (Exception e)
      {
        await VisuPress.Logging.Logger
              .LogExceptionAsync("CreateAndWritePdfReport() failed! Could not create pdf file!", e);

        return false;
      }

      return bRes;
    }


    /// <summary>
    /// Copies each frame's sensor values into an array of length SensorCount. A null statistics
    /// array or a null entry leaves the matching slot null. The statistics array must not be longer
    /// than SensorCount, or the copy loop runs past the end of the array.
    /// </summary>
    private float[][] GetValuesFromFrameStatistics(ref MeasuringComponents.FrameStatistic[] frameStatistics)
    {
      float[][] sensorValues = ArrayHelper.CreateAndInitArray<float[]>((int)SensorCount, null);
      if (frameStatistics != null)
      {
        for(int i = 0; i < frameStatistics.Length; i++)
        {
          if (frameStatistics[i] != null)
          {
            sensorValues[i] = new float[frameStatistics[i].SensorValues.Length];
            frameStatistics[i].SensorValues.CopyTo(sensorValues[i], 0);
          }
        }
      }

      return sensorValues;
    }

    /// <summary>
    /// Returns the host's file version passed to InitializePlugin, or "" when none was given.
    /// </summary>
    private string GetVisuPressVersionFromExecutingAssembly()
    {
      if (m_VPVersionInfo != null)
      {
        // version from visupress fileversion informations
        return m_VPVersionInfo.FileVersion;
      }
      else
      {
        return "";
      }
    }


    /// <summary>
    /// Resolves assemblies that the runtime cannot find. It looks first in the plugin's own folder
    /// and then in the main application folder, which is two levels above the plugin folder or the
    /// AppDomain base directory when the sender is an AppDomain. Satellite ".resources" assemblies
    /// are looked up in a subfolder named after their culture. For example, "Helpers.resources,
    /// Version=x, Culture=de, …" is searched as de\Helpers.resources.dll. Returning null lets
    /// normal resolution fail.
    /// </summary>
    private static Assembly LoadFromMainAppFolderResolveEventHandler(object sender, ResolveEventArgs args)
    {
      string strPluginfolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string strMainAppFolder = Directory.GetParent(strPluginfolder).Parent.FullName; // /plugins/*/bin
      if (sender.GetType() == typeof(AppDomain))
      {
        strMainAppFolder = ((AppDomain)sender).BaseDirectory;
      }

      string[] cultureInfo = args.Name.Split(new[] { ',' });

      string assemblyName = cultureInfo[0];
      // The third comma-separated part of the name is "Culture=xx", and the text after '=' is the
      // culture folder name. Names with fewer than three parts give a null culture.
      string culture = cultureInfo.Length < 3 ?
                          null :
                          cultureInfo[2].Substring(cultureInfo[2].IndexOf('=') + 1);

      string fileName = assemblyName + ".dll";
      string strPathPluginFile;
      string strPathMainAppFile;

      if (assemblyName.EndsWith(".resources"))
      {
        string strTempPluginPath = Path.Combine(strPluginfolder, culture);
        string strTempMainAppPath = Path.Combine(strMainAppFolder, culture);

        strPathPluginFile = Path.Combine(strTempPluginPath, fileName);
        strPathMainAppFile = Path.Combine(strTempMainAppPath, fileName);
      }
      else
      {
        strPathPluginFile = Path.Combine(strPluginfolder, fileName);
        strPathMainAppFile = Path.Combine(strMainAppFolder, fileName);
      }

      if (File.Exists(strPathPluginFile))
      {
        return Assembly.LoadFrom(strPathPluginFile);
      }
      else if (File.Exists(strPathMainAppFile))
      {
        return Assembly.LoadFrom(strPathMainAppFile);
      }

      return null;
    }
    #endregion

    #region helper
    /// <summary>
    /// Property changed interface support
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// For WPF binding bidirectional support
    /// </summary>
    /// <param name="propertyName">The property name which was changed</param>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Raises PropertyChanged for the given name. When called from a property without an
      // argument, the caller's member name is used.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    //you can use the fowllowing method through every webBrowser Wrapper
    /// <summary>
    /// Implmenetation to make InvokeScript uncatchable
    /// </summary>
    /// <param name="wb"></param>
    /// <param name="hide"></param>
    public void HideScriptErrors(WebBrowser wb, bool hide)
    {
      // Reaches the private COM browser field of the WPF WebBrowser by reflection and sets its
      // Silent property. If the field does not exist, the method returns without doing anything.
      // If the COM object has not been created yet, the method runs again from the Loaded event.
      var fiComWebBrowser =
              typeof(WebBrowser).GetField("_axIWebBrowser2",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
      if (fiComWebBrowser == null)
        return;
      var objComWebBrowser = fiComWebBrowser.GetValue(wb);
      if (objComWebBrowser == null)
      {
        wb.Loaded += (o, s) => HideScriptErrors(wb, hide); //In case we are to early
        return;
      }

      objComWebBrowser.GetType().InvokeMember("Silent",
                          System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser,
                          new object[] { hide });
    }
    #endregion

    #region UI handling
    private void ReportWebView_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
    }

    /// <summary>
    /// Loads the export HTML page from the Resources/Export_PDF folder next to the plugin assembly
    /// and decides whether the store button is shown. The Navigated handler is removed before it is
    /// added, so repeated starts keep a single subscription. Navigation runs asynchronously, and
    /// the script calls in SetHtmlContent depend on the page having finished loading. An exception
    /// is logged and returns false.
    /// </summary>
    private async Task<bool> InitializePluginGui()
    {
      bool bRes = false;

      // WebView
      this.ExportWebView.Navigated -= new System.Windows.Navigation.NavigatedEventHandler(ReportWebView_Navigated);
      this.ExportWebView.Navigated += new System.Windows.Navigation.NavigatedEventHandler(ReportWebView_Navigated);

      try
      {
        // load html report from resource folder
        // e.g.: VPPExport/ReportviewHtml/AniBifi_Analysis2_Export.html
        string strFilenameHtml = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly
                                              .GetExecutingAssembly()
                                              .Location), "Resources/Export_PDF/CamExportPDF.html");
        Uri htmlReportUri = new Uri(strFilenameHtml, UriKind.Absolute);
        this.ExportWebView.Source = htmlReportUri;

        // save button handling
        VisuPressPluginSettings pluginSettings = new VisuPressPluginSettings();
        await pluginSettings.InitializeSettings();

        // StoreReportButtonVisible
        if (Settings.Default.UseDataBaseServer == true &&
            Settings.Default.StoreReportButtonVisible == true)
        {
          this.StoreExportButton.Visibility = Visibility.Visible;
          this.StoreExportButton.Focus();
        }
        else
        {
          this.StoreExportButton.Visibility = Visibility.Collapsed;
        }
        bRes = true;
      }
      catch (Exception e)
      {
        await Logger.LogExceptionAsync("InitializePluginGui() failed unexpected!", e);
      }

      return bRes;
    }

    /// <summary>
    /// Runs each time the control becomes visible. It restores the language and the CAM type
    /// selection from Settings, then fills the sensor type array from the record and shows one or
    /// two sensor checkboxes depending on the number of connections. Finally it refreshes the label
    /// and description bindings. The method is async void, so exceptions are caught and logged
    /// here.
    /// </summary>
    private async void ContentDialog_LoadedAsync(object sender, RoutedEventArgs e)
    {
      try
      {
        SetCurrentUICulture();
        this.DataContext = this;

        // get current sensor types for first time initialization (not changed and not in xaml yet)
        CamTypeComboBox.SelectedIndex = Settings.Default.SelectedCamType;

        if (this.CurrentRecordData != null && this.CurrentRecordData.DeviceSetInfo != null)
        {
            // The array starts filled with -1 cast to the sensor type, and each index up to
            // VisualizationCount is then overwritten from the device data. The device data must
            // hold an entry for every index, because the lookup result is used directly.
            VisuPressSensorTypes = ArrayHelper.CreateAndInitArray<VisuPressSensorType>(VisualizationCount, (VisuPressSensorType)(-1));
            for (int i = 0; i < VisualizationCount; i++)
            {
              VisuPressSensorTypes[i] = (VisuPressSensorType)this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(i).SensorTypeId;
            }

            if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
            {
              IsLeftSensorCheckbox.Visibility = Visibility.Visible;
              IsRightSensorCheckbox.Visibility = Visibility.Hidden;
            }
            else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
            {
              IsLeftSensorCheckbox.Visibility = Visibility.Visible;
              IsRightSensorCheckbox.Visibility = Visibility.Visible;
            }
        }
        NotifyPropertyChanged("IsLeftSensorCheckboxLabel");
        NotifyPropertyChanged("IsLeftSensorCheckboxTooltip");
        NotifyPropertyChanged("IsRightSensorCheckboxLabel");
        NotifyPropertyChanged("IsRightSensorCheckboxTooltip");
        NotifyPropertyChanged("CamDialogDescription");
      }
      catch(Exception ex)
      {
        await Logger.LogExceptionAsync("ContentDialog_LoadedAsync(...) failed unexpected!", ex);
      }
    }

    /// <summary>
    /// Stored in Settings and saved on every change, so the choice survives restarts.
    /// SetHtmlContent passes it to the page.
    /// </summary>
    public bool IsUsePrivateMasterDataCheckboxChecked
    {
      get
      {
        return Settings.Default.IsUsePrivateMasterDataCheckboxChecked;
      }
      set
      {
        Settings.Default.IsUsePrivateMasterDataCheckboxChecked = value;
        Settings.Default.Save();

        NotifyPropertyChanged("IsUsePrivateMasterDataCheckboxChecked");
      }
    }

    /// <summary>
    /// True only if every connected sensor either has no data or has a height property in
    /// millimetres. For example, a defined left sensor with a height and an empty right connection
    /// gives true, while a defined sensor without a height gives false. A missing record or device
    /// info gives false.
    /// </summary>
    public bool AreSensorsSupported
    {
      get
      {
        if (this.CurrentRecordData == null)
        {
          return false;
        }
        if (this.CurrentRecordData.DeviceSetInfo == null)
        {
          return false;
        }

        bool[] supported = ArrayHelper.CreateAndInitArray<bool>(
                                (int)this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount, false);
        for (int i = 0; i < this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount; i++)
        {
          if (this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(i) == true)
          {
            if (this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(i).SensorProperties != null &&
                this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(i).SensorProperties.ContainsKey(BaseConstants.PROP_SENSOR_HEIGHT_IN_MM))
            {
              supported[i] = true;
            }
          }
          else
          {
            supported[i] = true;
          }
        }

        return ArrayHelper.IfAll(supported, true);
      }
    }

    /// <summary>
    /// Finds the left sensor at stream 0, or at stream 1 when there are at least two streams. A
    /// single stream positioned Both, as on a seat mat, counts as no left sensor. The sensor also
    /// needs defined data and a height property, otherwise the result is false.
    /// </summary>
    public bool IsLeftSensorDefined
    {
      get
      {
        if (this.CurrentRecordData == null)
        {
          return false;
        }
        if (this.CurrentRecordData.DeviceSetInfo == null)
        {
          return false;
        }

        // defined
        bool isSensorDefined = false;
        // left = 0
        int idx = -1;
      
        // has sensor height
        bool bHeightDefined = false;

        // at least one clip (=multiple frames)
        if (this.CurrentRecordData.StreamCount >= 1 &&
            this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0) == FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Left)
        {
          idx = 0;
        }
        else if (this.CurrentRecordData.StreamCount >= 2 &&
                 this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1) == FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Left)
        {
          idx = 1;
        }
        else if (this.CurrentRecordData.StreamCount == 1 &&
                 FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Both == this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
        {
          // seat mat
          // for seatmat it is allowed to have 1 clip on the center (on top) AND NOT USE IT
          idx = -1;
        }

        if (idx >= 0 && idx <= 1)
        {
          isSensorDefined = this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(idx);
          if (isSensorDefined == true)
          {
            if (this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(idx).SensorProperties != null)
            {
              bHeightDefined = this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(idx).SensorProperties.ContainsKey(BaseConstants.PROP_SENSOR_HEIGHT_IN_MM);
            }
          }
        }
        else
        {
          isSensorDefined = false;
        }

        return isSensorDefined & bHeightDefined;
      }
    }

    /// <summary>
    /// Mirrors IsLeftSensorDefined for the right side, with the same stream, data and height
    /// conditions.
    /// </summary>
    public bool IsRightSensorDefined
    {
      get
      {
        if (this.CurrentRecordData == null)
        {
          return false;
        }
        if (this.CurrentRecordData.DeviceSetInfo == null)
        {
          return false;
        }

        // defined
        bool isSensorDefined = false;
        // right = 1
        int idx = -1;

        // has sensor height
        bool bHeightDefined = false;

        // more than one frame on page
        if (this.CurrentRecordData.StreamCount >= 1 &&
            FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right == this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
        {
          idx = 0;
        }
        else if (this.CurrentRecordData.StreamCount >= 2 &&
                 FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right == this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1))
        {
          idx = 1;
        }
        else if (this.CurrentRecordData.StreamCount == 1 &&
                 FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Both == this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
        {
          // seat mat
          // for seatmat it is allowed to have 1 clip on the center (on top) AND NOT USE IT
          idx = -1;
        }

        if (idx >= 0 && idx <= 1)
        {
          isSensorDefined = this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(idx);
          if (isSensorDefined == true)
          {
            if (this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(idx).SensorProperties != null)
            {
              bHeightDefined = this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(idx).SensorProperties.ContainsKey(BaseConstants.PROP_SENSOR_HEIGHT_IN_MM);
            }
          }
        }
        else
        {
          isSensorDefined = false;
        }

        return isSensorDefined & bHeightDefined;
      }
    }

    /// <summary>
    /// The stored value is returned only while a left sensor is defined, so an unusable side always
    /// reads as unchecked. A set for an undefined side is not stored, but it still raises
    /// notifications so the checkbox returns to false and the export button state is updated.
    /// </summary>
    public bool IsLeftSensorCheckboxChecked
    {
      get
      {
        return (this.IsLeftSensorDefined == true) ? Settings.Default.IsLeftSensorCheckboxChecked : false;
      }
      set
      {
        if (IsLeftSensorDefined == true)
        {
          Settings.Default.IsLeftSensorCheckboxChecked = value;
          Settings.Default.Save();
        }

        NotifyPropertyChanged("IsLeftSensorCheckboxChecked");
        NotifyPropertyChanged("CanGeneratePdfExport");
      }
    }

    /// <summary>
    /// Works the same way as the left checkbox, against the right sensor and its own setting.
    /// </summary>
    public bool IsRightSensorCheckboxChecked
    {
      get
      {
        return (this.IsRightSensorDefined == true) ? Settings.Default.IsRightSensorCheckboxChecked : false;
      }
      set
      {
        if (IsRightSensorDefined == true)
        {
          Settings.Default.IsRightSensorCheckboxChecked = value;
          Settings.Default.Save();
        }

        NotifyPropertyChanged("IsRightSensorCheckboxChecked");
        NotifyPropertyChanged("CanGeneratePdfExport");
      }
    }

    /// <summary>
    /// Export formats. The integer values match the combo box indexes and the value stored in
    /// Settings.
    /// </summary>
    public enum eCamType
    {
      [System.ComponentModel.Description("PDF")]
      PDF = 0,
      [System.ComponentModel.Description("STL")]
      STL = 1
    };

    private eCamType m_SelectedCamType = eCamType.PDF;
    /// <summary>
    /// Persists the choice as an integer in Settings and updates the dialog description, whose text
    /// depends on the selected type.
    /// </summary>
    public eCamType SelectedCamType
    {
      get => m_SelectedCamType;
      set
      {
        m_SelectedCamType = value;

        Settings.Default.SelectedCamType = (int)m_SelectedCamType;
        Settings.Default.Save();

        NotifyPropertyChanged("SelectedCamType");
        NotifyPropertyChanged("CamDialogDescription");
      }
    }

    public List<string> CamTypeList
    {
      get
      {
        // List.Remove drops the first entry equal to the text returned for STL. If no entry
        // matches, nothing is removed.
        var list = Enum.GetNames(typeof(eCamType)).ToList();
        list.Remove(eCamType.STL.Stringified());
        return list;
      }
    }

    /// <summary>
    /// With one connection both sensor checkboxes use the seat mat label and tooltip; with two they
    /// use the left and right texts. Any other count, or a missing record, gives an empty string.
    /// </summary>
    public string IsLeftSensorCheckboxLabel
    {
      get
      {
        string text = "";

        if (this.CurrentRecordData != null &&
            this.CurrentRecordData.DeviceSetInfo != null)
        {
          if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
          {
            text = GetPluginStringResource("IsSeatMatSensorCheckbox_Label");
          }
          else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
          {
            text = GetPluginStringResource("IsLeftPlantaPressSensorCheckbox_Label");
          }
        }

        return text;
      }
    }

    public string IsLeftSensorCheckboxTooltip
    {
      get
      {
        string text = "";

        if (this.CurrentRecordData != null &&
            this.CurrentRecordData.DeviceSetInfo != null)
        {
          if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
          {
            text = GetPluginStringResource("IsSeatMatSensorCheckbox_Tooltip");
          }
          else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
          {
            text = GetPluginStringResource("IsLeftPlantaPressSensorCheckbox_Tooltip");
          }
        }

        return text;
      }
    }

    public string IsRightSensorCheckboxLabel
    {
      get
      {
        string text = "";

        if (this.CurrentRecordData != null &&
            this.CurrentRecordData.DeviceSetInfo != null)
        {
          if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
          {
            text = GetPluginStringResource("IsSeatMatSensorCheckbox_Label");
          }
          else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
          {
            text = GetPluginStringResource("IsRightPlantaPressSensorCheckbox_Label");
          }
        }

        return text;
      }
    }

    public string IsRightSensorCheckboxTooltip
    {
      get
      {
        string text = "";

        if (this.CurrentRecordData != null &&
            this.CurrentRecordData.DeviceSetInfo != null)
        {
          if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
          {
            text = GetPluginStringResource("IsSeatMatSensorCheckbox_Tooltip");
          }
          else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
          {
            text = GetPluginStringResource("IsRightPlantaPressSensorCheckbox_Tooltip");
          }
        }

        return text;
      }
    }

    /// <summary>
    /// When any connected sensor lacks its height, the unsupported text is shown regardless of the
    /// selected type. Otherwise the text matches the type, with PDF also used for any value not in
    /// the enum.
    /// </summary>
    public string CamDialogDescription
    {
      get
      {
        string desc = "";

        if (AreSensorsSupported == true)
        {
          switch (SelectedCamType)
          {
            case eCamType.PDF: 
            default:
              desc = GetPluginStringResource("CamDialogDescription_PDF_Text"); 
              break;
            case eCamType.STL:
              desc = GetPluginStringResource("CamDialogDescription_STL_Text"); 
              break;
          }
        }
        else
        {
          desc = GetPluginStringResource("CamDialogDescription_Unsupported_Text");
        }
        return desc;
      }
    }

    private void CamTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) 
    {
      // The combo box index is cast directly to the enum, so the item order must match the enum
      // values.
      SelectedCamType = (eCamType)CamTypeComboBox.SelectedIndex;
    }

    public bool CanGeneratePdfExport
    {
      get
      {
        // All conditions must hold: the plugin is initialized and started, master data and a
        // record are present, every sensor is supported, and at least one side is checked.
        return (this.IsPluginInitialized &&
                this.IsPluginStarted &&
                 CurrentMasterData != null &&
                 CurrentRecordData != null && 
                 AreSensorsSupported && 
                (IsLeftSensorCheckboxChecked || IsRightSensorCheckboxChecked)) ? true : false;
      }
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      bool bIsVisibleOld = (bool)e.OldValue;
      bool bIsVisibleNew = (bool)e.NewValue;

      // Only the transition from hidden to visible triggers the refresh. The async void handler is
      // started here without being awaited.
      if (bIsVisibleNew == true && bIsVisibleOld == false)
      {
        ContentDialog_LoadedAsync(sender, new RoutedEventArgs());
      }
    }


    private async void ContentDialog_PrimaryButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The primary button maps to Create, which saves and opens the PDF.
        await OptionSelectionFinished(PdfOptionsDialogResult.Create);
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync("ContentDialog_PrimaryButtonClick(...) failed unexpected!", ex);
      }
    }

    private async void ContentDialog_SecondaryButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The secondary button maps to Cancel, which only reports an unsuccessful finish to the
        // host.
        OptionSelectionFinished(PdfOptionsDialogResult.Cancel);
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync("ContentDialog_SecondaryButtonClick(...) failed unexpected!", ex);
      }
    }

    private async void ContentDialog_TertiaryButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The tertiary button maps to Send, which writes the PDF to the Documents folder and opens
        // a mail with it attached.
        OptionSelectionFinished(PdfOptionsDialogResult.Send);
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync("ContentDialog_TertiaryButtonClick(...) failed unexpected!", ex);
      }
    }

    private async void ContentDialog_StoreButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The store button maps to Store, which runs the same HTML preparation as the other
        // choices.
        OptionSelectionFinished(PdfOptionsDialogResult.Store);
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync("ContentDialog_StoreButtonClick(...) failed unexpected!", ex);
      }
    }
    #endregion

    /// <summary>
    /// Exposes the build variant settings created in the constructor.
    /// </summary>
    public BuildVariants.BuildSpecificSettings BuildSettings
    {
      get => m_BuildSettings;
    }
  }
}
