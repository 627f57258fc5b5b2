/*
 * Implements the host's plug-in interfaces, exported through MEF, for a report screen on the
 * measurement page. The host calls InitializePlugin and then OnStartPlugin, which loads the report
 * HTML page into ReportWebView. The host then pushes the current master data, the current record,
 * display values, and event handlers that compute statistics and images. The Create, Send and
 * Cancel buttons all go through OptionSelectionFinished, which saves the options, resets the page,
 * fills it through SetHtmlContent and the page helpers, and has GeneratePdfReport write the PDF
 * that the page's script returns. CanGeneratePdfReport is computed, so every property it depends
 * on raises its change notification too.
 */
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
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VPP_PdfReport
{
    /// <summary>
    /// PDF report plug-in of the measurement page: the user picks what the report shows, the
    /// plug-in fills the page Resources/ReportViewHtml/PdfReport.html with it (SetHtmlContent),
    /// whose buildAllNew() hands back the PDF, which is saved and opened, or sent by mail.
    /// </summary>
    [Export(typeof(IVisuPressPlugin))]
    [Export(typeof(IGeneralStatisticData2Plugin))]
    [Export(typeof(IGeneralStatisticDataPlugin))]
    [Export(typeof(IDataVisualizationPlugin))]
    [Export(typeof(IVisuPressPluginMenuIntegration))]
    [Export(typeof(IScreenPlugin))]
    [Export(typeof(IRecordDataOperationPlugin))]
    [Export(typeof(IMasterDataOperationPlugin))]
    [Export(typeof(IRecordDataComparisionPlugin))]
    public partial class PdfOptionsScreen
    {
        /// <summary>
        /// Keyed by culture name, for example "de-DE". Each language's dictionary is built once and
        /// reused when the user switches back to that language.
        /// </summary>
        private Dictionary<string, ResourceDictionary> m_dictAddedTranslationDictionaries = new Dictionary<string, ResourceDictionary>();
        private bool m_bIsPluginInitialized = false;
        private bool m_bIsPluginStarted = false;
        /// <summary>
        /// The host's version info. Non-null means the plug-in is initialized, and its FileVersion
        /// is what GetVisuPressVersionFromExecutingAssembly reports.
        /// </summary>
        private FileVersionInfo m_VPVersionInfo;
        private HumanPatientData m_CurrentMasterData;
        private MatrixSensorDataRecordBase m_CurrentRecordData;
        /// <summary>
        /// The report options, loaded from the JSON kept in the settings. They are written back as
        /// JSON on every OptionSelectionFinished, whichever button was pressed.
        /// </summary>
        private PdfReportSettings m_PDFSettings;

        public PdfOptionsScreen()
        {
            // Removing before adding keeps a single subscription of the resolver even when several
            // instances are built. The handler is static, so the two delegates compare equal.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(LoadFromMainAppFolderResolveEventHandler);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(LoadFromMainAppFolderResolveEventHandler);

            // The culture is set before the option labels are looked up below, because
            // GetPluginStringResource reads with the thread's UI culture.
            SetCurrentUICulture();
            m_PDFSettings = PdfReportSettings.FromJson(VPResX.Settings.Default.PDFSettings);
            foreach (OptionItem option in m_PDFSettings.PersonalInfosOptionsForReport)
            {
                // The label comes from the resource "PersonalInfoOption_<id>". When no such
                // resource exists the id itself is shown, so an id "Email" with no text reads
                // "Email".
                option.OptionLabel = GetPluginStringResource("PersonalInfoOption_" + option.OptionId) ?? option.OptionId;
            }
            InitializeComponent();
            this.DataContext = this;
            // At this point the browser's COM object usually does not exist yet, and
            // HideScriptErrors then retries itself on Loaded.
            HideScriptErrors(ReportWebView, true);
        }

        #region resource handling
        /// <summary>
        /// ResourceManager.GetString uses the thread's CurrentUICulture, which SetCurrentUICulture
        /// keeps in step with the saved language. It returns null when no culture in the fallback
        /// chain has the id.
        /// </summary>
        public static string GetPluginStringResource(string resId)
        {
            return VPResX.PdfOptionsScreen.ResourceManager.GetString(resId);
        }

        /// <summary>
        /// Each read builds a new CultureInfo from the saved name. The setter saves at once, so the
        /// choice survives a restart.
        /// </summary>
        public CultureInfo CurrentSelectedLanguage
        {
            get { return new CultureInfo(VPResX.Settings.Default.CurrentLanguage); }
            set
            {
                VPResX.Settings.Default.CurrentLanguage = value.Name;
                VPResX.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Merges the texts of the current language into the application's resources once per
        /// language, for the DynamicResource lookups of the view. Switching back to a language moves
        /// its dictionary to the end, so it wins the lookups again.
        /// </summary>
        private void InitResourceManager()
        {
            if (Application.Current == null)
            {
                return;
            }
            // The lookup is by culture name. A hit only moves the existing dictionary to the end
            // and does not rebuild it.
            if (m_dictAddedTranslationDictionaries.TryGetValue(CurrentSelectedLanguage.Name, out ResourceDictionary addedDict))
            {
                Application.Current.Resources.MergedDictionaries.Remove(addedDict);
                Application.Current.Resources.MergedDictionaries.Add(addedDict);
                return;
            }
            ResourceDictionary dict = new ResourceDictionary();
            // The resource set is loaded with createIfNotExists and tryParents, so a culture
            // without its own set falls back to its parent cultures. Only string entries are
            // copied; other entry types are skipped.
            foreach (System.Collections.DictionaryEntry entry in VPResX.PdfOptionsScreen.ResourceManager.GetResourceSet(CurrentSelectedLanguage, true, true))
            {
                if (entry.Key is string key && entry.Value is string res)
                {
                    dict.Add(key, res);
                }
            }
            // The dictionary is recorded before it is merged, so the next call for this language
            // takes the move-to-end path and does not add a duplicate.
            m_dictAddedTranslationDictionaries[CurrentSelectedLanguage.Name] = dict;
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }

        public void SetCurrentUICulture()
        {
            // This changes only the calling thread's UI culture. Lookups on other threads keep
            // their own culture.
            Thread.CurrentThread.CurrentUICulture = CurrentSelectedLanguage;
            InitResourceManager();
        }

        public event NotifyPluginTranslationChanged PluginTranslationChanged;

        /// <summary>
        /// If the code is rejected by the CultureInfo constructor, the exception is caught and
        /// logged. The saved language and the resources then stay as they were, and no
        /// PluginTranslationChanged is raised.
        /// </summary>
        public void OnTranslationChange(string langCode)
        {
            try
            {
                CurrentSelectedLanguage = new CultureInfo(langCode);
                SetCurrentUICulture();
                PluginTranslationChanged?.Invoke(this, langCode);
            }
            catch (Exception ex)
            {
                Logger.LogException("OnTranslationChange(...): failed!", ex);
            }
        }
        #endregion

        #region IVisuPressPlugin implementation
        public string PluginId => "VPP_PdfReport";

        public string PluginInformations => "PDF Report Plugin by Contoso Instruments.";

        public event NotifyPluginStarted PluginStarted;
        public event NotifyPluginFinished PluginFinished;
        public event NotifyPluginShowWaitScreen PluginShowWaitScreen;
        public event NotifyPluginChangeWaitScreenMessage PluginChangeWaitScreenMessage;
        public event NotifyPluginHideWaitScreen PluginHideWaitScreen;

        /// <summary>
        /// The setter also raises CanGeneratePdfReport, because that value is computed from this
        /// flag. IsPluginStarted, CurrentMasterData and CurrentRecordData follow the same pattern.
        /// </summary>
        public bool IsPluginInitialized
        {
            get => m_bIsPluginInitialized;
            set { m_bIsPluginInitialized = value; NotifyPropertyChanged(); NotifyPropertyChanged("CanGeneratePdfReport"); }
        }

        public bool IsPluginStarted
        {
            get => m_bIsPluginStarted;
            set { m_bIsPluginStarted = value; NotifyPropertyChanged(); NotifyPropertyChanged("CanGeneratePdfReport"); }
        }

        /// <summary>
        /// Integrates a button into the measurement page's command menu, enabled and shown while a
        /// record is played; without the host's version info nothing is integrated.
        /// </summary>
        public PluginIntegrationDefinition InitializePlugin(FileVersionInfo visuPressFileVersionInfo)
        {
            // Stays null when the host passes no version info, so nothing is integrated.
            PluginIntegrationDefinition integrationDefinition = null;
            m_VPVersionInfo = visuPressFileVersionInfo;
            IsPluginInitialized = m_VPVersionInfo != null;
            if (IsPluginInitialized)
            {
                integrationDefinition = new PluginIntegrationDefinition()
                {
                    IntegratePluginInPage = new Dictionary<VisuPressPageType, PageIntegrationDefinition>()
                    {
                        { VisuPressPageType.Measurement,
                          new MeasurementPageIntegrationDefinition(MenuIntegrationType.PageCommandMenu, false, false, false, true, false, false, false, true) },
                    }
                };
            }
            // This runs whether or not initialization succeeded, so the translations are merged in
            // either case.
            InitResourceManager();
            return integrationDefinition;
        }

        public async Task<bool> OnStartPlugin()
        {
            // The flag is reset first, so a start that fails or is skipped reports false even
            // after an earlier successful start.
            IsPluginStarted = false;
            if (IsPluginInitialized)
            {
                SetCurrentUICulture();
                // Success here only means the page's URI was assigned to the browser. The page
                // itself loads asynchronously.
                IsPluginStarted = InitializePluginGui();
                await PluginStarted?.Invoke(this, IsPluginStarted);
            }
            return IsPluginStarted;
        }
        #endregion

        #region IVisuPressPluginMenuIntegration / IScreenPlugin implementation
        public int ButtonMenuIndex => 5;

        /// <summary>
        /// A pack URI to an image compiled into this assembly. Each read creates a new BitmapImage.
        /// </summary>
        public ImageSource ButtonIconImage => new BitmapImage(new Uri("pack://application:,,,/VPP_PdfReport;component/Resources/pdfreport.png", UriKind.Absolute));

        public string ButtonLabel => GetPluginStringResource("GenerateReportButtonLabel_Text");

        public string ButtonTooltip => GetPluginStringResource("GenerateReportButtonToolTip_Content");

        public Size ScreenSize => new Size();

        /// <summary>
        /// Raising these makes the bindings read the options and the generate state again each time
        /// the screen is shown.
        /// </summary>
        public void OnShow()
        {
            NotifyPropertyChanged("PDFSettings");
            NotifyPropertyChanged("CanGeneratePdfReport");
        }

        public void OnHide()
        {
        }
        #endregion

        #region data pushed in by the host
        /// <summary>
        /// Set by the host; the setter also refreshes CanGeneratePdfReport.
        /// </summary>
        public HumanPatientData CurrentMasterData
        {
            get => m_CurrentMasterData;
            set { m_CurrentMasterData = value; NotifyPropertyChanged(); NotifyPropertyChanged("CanGeneratePdfReport"); }
        }

        public MatrixSensorDataRecordBase CurrentRecordData
        {
            get => m_CurrentRecordData;
            set { m_CurrentRecordData = value; NotifyPropertyChanged(); NotifyPropertyChanged("CanGeneratePdfReport"); }
        }

        public int SensorCount { get; set; }
        public string[] PressureUnitsText { get; set; }
        public bool IsTaraSelected { get; set; }
        public int VisualizationCount { get; set; }
        public Color[] DataVisualizationColor { get; set; }
        public float ScaleMinimum { get; set; }
        public float ScaleMaximum { get; set; }

        /// <summary>
        /// The values from here on describe the reference record in comparison mode.
        /// CreateComparisionPage uses them for captions, units and the reference scale.
        /// </summary>
        public bool IsComparisionModeRunning { get; set; }
        public string RecordDescriptionAndDateFromReference { get; set; }
        public int SensorCountFromReference { get; set; }
        public string[] PressureUnitsTextFromReference { get; set; }
        public string[] SerialNumberTextFromReference { get; set; }
        public string[] SensorTypeTextFromReference { get; set; }
        public string[] SensorSizeTextFromReference { get; set; }
        public float ScaleMinimumFromReference { get; set; }
        public float ScaleMaximumFromReference { get; set; }
        public bool IsTaraSelectedInReference { get; set; }

        /// <summary>
        /// Requests answered by the host. For example, CreateMarkerPages awaits
        /// GetVisualizationImages to turn frame values into images.
        /// </summary>
        public event CalculateStatisticFrames GetStatisticFrames;
        public event RequestForReferenceMarker GetReferenceMarker;
        public event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarker;
        public event CalculateVisualizationImages GetVisualizationImages;
        public event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarker;
        public event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
        public event CalculateVisualizationCopImage GetVisualizationCopImage;
        public event CalculateVisualizationScaleImage GetVisualizationScaleImage;
        public event CalculateVisualizationBorderImage GetVisualizationBorderImage;

        /// <summary>
        /// The same requests, made against the reference record of a comparison.
        /// </summary>
        public event RequestForCompareModels GetCompareModels;
        public event RequestForReferenceMarker GetReferenceMarkerFromReference;
        public event CalculateStatisticFrames GetStatisticFramesFromReference;
        public event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarkerFromReference;
        public event CalculateVisualizationImages GetVisualizationImagesFromReference;
        public event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarkerFromReference;
        public event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistoryFromReference;
        public event CalculateVisualizationCopImage GetVisualizationCopImageFromReference;
        public event CalculateVisualizationScaleImage GetVisualizationScaleImageFromReference;
        public event CalculateVisualizationBorderImage GetVisualizationBorderImageFromReference;
        #endregion

        #region report options
        public PdfReportSettings PDFSettings => m_PDFSettings;

        /// <summary>
        /// Every member of the enum, as a list for the compression choice in the view.
        /// </summary>
        public List<ImageCompressionModePDF> ImageCompressionModes => Enum.GetValues(typeof(ImageCompressionModePDF)).Cast<ImageCompressionModePDF>().ToList();

        /// <summary>
        /// True only when the plug-in is initialized and started and the host has pushed both
        /// master data and a record that carries device set info.
        /// </summary>
        public bool CanGeneratePdfReport => IsPluginInitialized && IsPluginStarted && CurrentMasterData != null &&
                                            CurrentRecordData != null && CurrentRecordData.DeviceSetInfo != null;

        private VisuPressSensorType[] VisuPressSensorTypes { get; set; }

        /// <summary>
        /// Table headers of the sensors on the left and the right (type, size, side, serial
        /// number); the ForComparision ones describe the reference record in comparison mode.
        /// </summary>
        private string TableHeaderLeft { get; set; } = "";
        private string TableHeaderRight { get; set; } = "";
        private string TableHeaderLeftForComparision { get; set; } = "";
        private string TableHeaderRightForComparision { get; set; } = "";
        #endregion

        #region page content
        /// <summary>
        /// A report switch of the page (e.g. "MaxFrameCheckBoxIsChecked"): its page is printed only while it is on.
        /// </summary>
        private bool SetPDFOption(string optionName, bool isChecked)
        {
            // The script's return value is not read. The method returns true whenever InvokeScript
            // does not throw.
            ReportWebView.InvokeScript("SetPDFOption", new object[] { optionName, isChecked });
            return true;
        }

        /// <summary>
        /// Sets a script variable of the page; strings go in single quotes.
        /// </summary>
        private bool SetDynJsVariable(string variableName, object variableValue)
        {
            // A string goes in single quotes so the page receives it as a string literal, for
            // example abc arrives as 'abc'. Numbers and booleans are passed unchanged.
            object value = variableValue is string ? "'" + variableValue + "'" : variableValue;
            ReportWebView.InvokeScript("SetDynamicVariableFromExternal", new object[] { variableName, value });
            return true;
        }

        private bool SetInnerHtmlById(string elemId, string newValue)
        {
            // Convert.ToBoolean turns a null script result into false.
            return Convert.ToBoolean(ReportWebView.InvokeScript("SetInnerHtmlById", new object[] { elemId, newValue }));
        }

        /// <summary>
        /// Hands one page's values to the page as pageId, key1, value1, key2, value2, ...
        /// </summary>
        private bool SetPageInfos(string pageId, Dictionary<string, string> dictPageInfos)
        {
            // For example, page "3" with headline "X" and count "2" becomes ["3", "headline", "X",
            // "count", "2"]. Null values become "" so the pairs keep their positions. The key
            // order follows the dictionary's enumeration.
            List<string> listPageInfos = new List<string>() { pageId };
            foreach (KeyValuePair<string, string> item in dictPageInfos)
            {
                listPageInfos.Add(item.Key);
                listPageInfos.Add(item.Value ?? "");
            }
            // The result is cast directly, so the script must return a boolean here.
            return (bool)ReportWebView.InvokeScript("SetPageInfos", listPageInfos.ToArray());
        }

        private static string ImageToBase64(BitmapSource imageSrc)
        {
            // Transparency is flattened onto white before PNG encoding, so transparent areas print
            // white. A null image gives "", meaning no image.
            return imageSrc == null ? "" : ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(imageSrc, Colors.White), ImageUtil.PngEncoderId);
        }

        private string GetSensorTypeText(int sensorIdx, bool fromReference)
        {
            // The sensor's type id is cast to the sensor type enum and shown through Stringified.
            return GetSensorText(sensorIdx, fromReference, SensorTypeTextFromReference, sensor => ((VisuPressSensorType)sensor.SensorTypeId).Stringified(), "unknown");
        }

        private string GetSensorSizeText(int sensorIdx, bool fromReference)
        {
            return GetSensorText(sensorIdx, fromReference, SensorSizeTextFromReference, sensor => ((PlantaPressVariants)sensor.SensorVariantId).Stringified(), "unknown");
        }

        private string GetSensorSerialNumberText(int sensorIdx, bool fromReference)
        {
            return GetSensorText(sensorIdx, fromReference, SerialNumberTextFromReference, sensor => "SN: " + sensor.SensorSerialNumber, "SN: unknown");
        }

        /// <summary>
        /// A text of sensor sensorIdx: the reference's (fromReference) or the current record's;
        /// unknown where that sensor has none.
        /// </summary>
        private string GetSensorText(int sensorIdx, bool fromReference, string[] referenceTexts, Func<MatrixDeviceSetInfo.MatrixSensorData, string> recordText, string unknown)
        {
            // For the reference record the texts come from the host's arrays, with the index
            // checked. With one text, sensor index 1 yields the unknown text.
            if (fromReference)
            {
                return (referenceTexts != null && sensorIdx < referenceTexts.Length) ? referenceTexts[sensorIdx] : unknown;
            }
            // For the current record, a missing DeviceSetInfo or an undefined sensor at that index
            // also yields the unknown text.
            if (CurrentRecordData?.DeviceSetInfo != null && CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
            {
                return recordText(CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx));
            }
            return unknown;
        }

        private float[][] GetValuesFromFrameStatistics(ref FrameStatistic[] frameStatistics)
        {
            // A null input gives an empty array. Entries whose statistic or values are null stay
            // null, and the rest are copies independent of the statistics' arrays.
            float[][] sensorValues = new float[frameStatistics == null ? 0 : frameStatistics.Length][];
            for (int i = 0; i < sensorValues.Length; i++)
            {
                if (frameStatistics[i]?.SensorValues != null)
                {
                    sensorValues[i] = (float[])frameStatistics[i].SensorValues.Clone();
                }
            }
            return sensorValues;
        }

        private string GetVisuPressVersionFromExecutingAssembly()
        {
            return m_VPVersionInfo != null ? m_VPVersionInfo.FileVersion : "";
        }

        /// <summary>
        /// Labels, colours and units of the value table of a page.
        /// </summary>
        private void SetTableLabels(Dictionary<string, string> dictPageInfos, string headerLeft, string headerRight, string[] units)
        {
            // Distinct units are joined with "/": two sensors in "N/cm²" give "N/cm²", while
            // "N/cm²" and "kPa" give "N/cm²/kPa". No units at all give the default text.
            string unit = (units == null || units.Length == 0) ? GetPluginStringResource("PDFReportScaleUnitDefaultText") : string.Join("/", units.Distinct());
            dictPageInfos["label_scale"] = GetPluginStringResource("PDFReportScaleInText") + " " + unit;
            dictPageInfos["table_col_left"] = headerLeft;
            dictPageInfos["table_col_right"] = headerRight;
            // There are always two columns, left at colour index 0 and right at index 1. A missing
            // colour falls back to black, sent as R, G and B of 0.
            for (int i = 0; i < 2; i++)
            {
                Color color = (DataVisualizationColor != null && DataVisualizationColor.Length > i) ? DataVisualizationColor[i] : Colors.Black;
                string side = i == 0 ? "left" : "right";
                dictPageInfos["table_color_" + side + "_R"] = color.R.ToString();
                dictPageInfos["table_color_" + side + "_G"] = color.G.ToString();
                dictPageInfos["table_color_" + side + "_B"] = color.B.ToString();
            }
            dictPageInfos["label_min"] = GetPluginStringResource("PDFReportTableLabelMinPressure");
            dictPageInfos["label_max"] = GetPluginStringResource("PDFReportTableLabelMaxPressure");
            dictPageInfos["label_avg"] = GetPluginStringResource("PDFReportTableLabelAvgPressure");
            dictPageInfos["label_avgarea"] = GetPluginStringResource("PDFReportTableLabelPressureAreaPrc");
            dictPageInfos["label_avgareacm2"] = GetPluginStringResource("PDFReportTableLabelPressureArea");
        }

        /// <summary>
        /// The image and the values of visualization idx of a page.
        /// </summary>
        private void SetImageAndValues(Dictionary<string, string> dictPageInfos, int idx, FrameStatistic statistic, BitmapSource imageSrc, string[] units)
        {
            string strIdx = idx.ToString();
            // The unit for this visualization index, with a leading space. Indices beyond the
            // units array get the default text.
            string unit = " " + ((units != null && idx < units.Length) ? units[idx] : GetPluginStringResource("PDFReportScaleUnitDefaultText"));
            dictPageInfos["img_" + strIdx] = ImageToBase64(imageSrc);
            // Width and height are "0" when there is no image.
            dictPageInfos["img_px_width_" + strIdx] = imageSrc == null ? "0" : imageSrc.PixelWidth.ToString();
            dictPageInfos["img_px_height_" + strIdx] = imageSrc == null ? "0" : imageSrc.PixelHeight.ToString();
            // Without a statistic the value keys for this index are not set at all.
            if (statistic != null)
            {
                dictPageInfos["min_" + strIdx] = string.Format("{0:F2}", statistic.MinPressure) + unit;
                dictPageInfos["max_" + strIdx] = string.Format("{0:F2}", statistic.MaxPressure) + unit;
                dictPageInfos["avg_" + strIdx] = string.Format("{0:F2}", statistic.AvgPressure) + unit;
                dictPageInfos["avgarea_" + strIdx] = string.Format("{0:F2}", statistic.PercPressureArea) + " %";
                // Dividing the area in mm² by 100 gives cm², so 2500 mm² becomes "25.00 cm²".
                // string.Format uses the thread's current culture for the decimal separator.
                dictPageInfos["avgareacm2_" + strIdx] = string.Format("{0:F2}", statistic.PressureAreaMM2 / 100f) + " cm²";
            }
        }

        /// <summary>
        /// A page of the current record: one image and value column per visualization.
        /// </summary>
        private bool CreateAnalysePage(int pageNo, string headline, ref FrameStatistic[] frameStatistics, ref BitmapSource[] imageSrcs)
        {
            // Turns the page number into the page id and delegates. The ref parameters are only
            // passed on.
            return CreateAnalysePage(pageNo.ToString(), headline, frameStatistics, imageSrcs);
        }

        private bool CreateAnalysePage(string pageId, string headline, FrameStatistic[] frameStatistics, BitmapSource[] imageSrcs)
        {
            // The count is the number of visualizations, whatever the array lengths are. Indices
            // that the arrays do not cover get an empty image and no values.
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>() { { "headline", headline }, { "count", VisualizationCount.ToString() } };
            SetTableLabels(dictPageInfos, TableHeaderLeft, TableHeaderRight, PressureUnitsText);
            for (int i = 0; i < VisualizationCount; i++)
            {
                SetImageAndValues(dictPageInfos, i,
                                  (frameStatistics != null && i < frameStatistics.Length) ? frameStatistics[i] : null,
                                  (imageSrcs != null && i < imageSrcs.Length) ? imageSrcs[i] : null, PressureUnitsText);
            }
            return SetPageInfos(pageId, dictPageInfos);
        }

        /// <summary>
        /// The butterfly page: one image of both sensors' centre of pressure, and their values.
        /// </summary>
        private bool CreateCOPAnalysePage(int pageNo, string headline, ref FrameStatistic[] frameStatistics, ref BitmapSource imageSrc)
        {
            // The page has one image but as many value columns as there are statistics. Only index
            // 0 carries the image.
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>() { { "headline", headline }, { "count", "1" }, { "values", frameStatistics.Length.ToString() } };
            SetTableLabels(dictPageInfos, TableHeaderLeft, TableHeaderRight, PressureUnitsText);
            for (int i = 0; i < frameStatistics.Length; i++)
            {
                SetImageAndValues(dictPageInfos, i, frameStatistics[i], i == 0 ? imageSrc : null, PressureUnitsText);
            }
            return SetPageInfos(pageNo.ToString(), dictPageInfos);
        }

        /// <summary>
        /// A comparison page of one side: index 0 is the reference record, index 1 the current one.
        /// </summary>
        private bool CreateComparisionPage(string pageId, string headline, ref FrameStatistic[] frameStatistics, ref BitmapSource[] imageSrcs)
        {
            // A pageId containing "Left" selects the left side's headers; any other id selects the
            // right side.
            bool isLeft = pageId.Contains("Left");
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>() { { "headline", headline }, { "count", "2" },
                                                                                         { "caption_0", RecordDescriptionAndDateFromReference }, { "caption_1", GetRecordDescriptionAndDate() } };
            // The left table column shows the reference record's header for this side, and the
            // right column shows the current record's header.
            SetTableLabels(dictPageInfos, isLeft ? TableHeaderLeftForComparision : TableHeaderRightForComparision,
                           isLeft ? TableHeaderLeft : TableHeaderRight, PressureUnitsText);
            // The reference scale is always labelled N/cm², whatever units the reference used.
            dictPageInfos["ref_scale_min"] = string.Format("{0:F2}", ScaleMinimumFromReference) + " N/cm²";
            dictPageInfos["ref_scale_max"] = string.Format("{0:F2}", ScaleMaximumFromReference) + " N/cm²";
            // Both arrays must hold at least two entries. Index 0 is formatted with the
            // reference's units and index 1 with the current record's units.
            SetImageAndValues(dictPageInfos, 0, frameStatistics[0], imageSrcs[0], PressureUnitsTextFromReference);
            SetImageAndValues(dictPageInfos, 1, frameStatistics[1], imageSrcs[1], PressureUnitsText);
            return SetPageInfos(pageId, dictPageInfos);
        }

        /// <summary>
        /// A page of a reference marker pair: marker A (index 0) and B (index 1) with their
        /// images, values and marked sensor values; headers from the ForComparision table headers.
        /// </summary>
        private bool CreateReferenceMarkerComparisionPage(string pageId, string headline, ref ReferenceMarkerItem[] referenceMarkers,
                                                          ref FrameStatistic[] frameStatistics, ref BitmapSource[] imageSrcs)
        {
            // Fewer than two markers, or a null marker, gives false and no page.
            if (referenceMarkers == null || referenceMarkers.Length < 2 || referenceMarkers[0] == null || referenceMarkers[1] == null)
            {
                return false;
            }
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>() { { "headline", headline }, { "count", "2" } };
            SetTableLabels(dictPageInfos, TableHeaderLeftForComparision, TableHeaderRightForComparision, PressureUnitsText);
            for (int i = 0; i < 2; i++)
            {
                SetImageAndValues(dictPageInfos, i, frameStatistics[i], imageSrcs[i], PressureUnitsText);
                // For example, label "A", value 12.5 and unit "N/cm²" give the caption "A: 12.50
                // N/cm²".
                dictPageInfos["caption_" + i] = referenceMarkers[i].Label + ": " + referenceMarkers[i].SensorValue.ToString("F2") + " " + referenceMarkers[i].SensorValueUnit;
                dictPageInfos["text_" + i] = referenceMarkers[i].Text;
            }
            return SetPageInfos(pageId, dictPageInfos);
        }

        private string GetRecordDescriptionAndDate()
        {
            // The description and the local timestamp, trimmed so that an empty description leaves
            // no leading space.
            return CurrentRecordData == null ? "" :
                   (CurrentRecordData.RecordDescription + " " + DateTimeExt.AsTimestampString(CurrentRecordData.TimeStamp.AsLocalTime())).Trim();
        }

        /// <summary>
        /// Page 1: the patient's details that are switched on, the patient's image and remarks,
        /// and the record.
        /// </summary>
        private async Task CreatePatientDetailsPage()
        {
            HumanPatientData patient = CurrentMasterData;
            // The page receives the option ids under "options" and each detail under label_<id>
            // and value_<id>.
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>()
            {
                { "headline", GetPluginStringResource("PDFReportHeadlineText_PatientDetails") },
                { "options", string.Join(",", PdfReportSettings.PersonalInfoOptionIds) },
                { "label_Record", GetPluginStringResource("PDFReportLabel_Record") },
                { "value_Record", GetRecordDescriptionAndDate() },
            };
            if (patient != null)
            {
                // Empty parts are trimmed away. An address with only postal code "12345" and city
                // "Town" becomes "12345 Town" rather than " , 12345 Town, ". A height of 0 gives
                // "", and a weight of 72 gives "72 kg" while 72.5 gives "72.5 kg".
                Dictionary<string, string> values = new Dictionary<string, string>()
                {
                    { "AccountNumber", patient.AccountNumber },
                    { "Name", (patient.GivenName + " " + patient.FamilyName).Trim() },
                    { "Birthday", patient.DateOfBirthShortString },
                    { "Address", (patient.Street + " " + patient.HouseNumber + ", " + patient.PostalCode + " " + patient.City + ", " + patient.Country).Trim(' ', ',') },
                    { "Telephone", patient.TelephoneNumber },
                    { "Email", patient.EmailAddress },
                    { "Height", patient.Height > 0 ? patient.Height + " cm" : "" },
                    { "Weight", patient.Weight > 0 ? patient.Weight.ToString("0.#") + " kg" : "" },
                    { "ShoeSize", patient.ShoeSize },
                    { "HealthInsurance", patient.HealthInsurance },
                };
                foreach (KeyValuePair<string, string> item in values)
                {
                    dictPageInfos["label_" + item.Key] = GetPluginStringResource("PersonalInfoOption_" + item.Key);
                    dictPageInfos["value_" + item.Key] = item.Value;
                }
                if (PDFSettings.PersonalDataRemarksIsChecked)
                {
                    dictPageInfos["remarks"] = patient.Remarks;
                }
                // The image is decoded and encoded again as PNG. If decoding fails, the error is
                // logged and the page is built without the image.
                if (PDFSettings.PersonalDataImageIsChecked && !string.IsNullOrEmpty(patient.PersonalImage?.Base64Image))
                {
                    try
                    {
                        dictPageInfos["img_patient"] = ImageUtil.GetBase64FromImage(ImageUtil.Base64StringToBitmap(patient.PersonalImage.Base64Image), ImageUtil.PngEncoderId);
                    }
                    catch (Exception ex)
                    {
                        await Logger.LogExceptionAsync("CreatePatientDetailsPage(): the patient's image could not be read!", ex);
                    }
                }
            }
            SetPageInfos("1", dictPageInfos);
        }

        /// <summary>
        /// The record's analysis remarks (when chosen) and diagnoses (when withDiagnosis), one
        /// after another on the remark pages.
        /// </summary>
        private void CreateAnalyseRemarkPages(bool withDiagnosis)
        {
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>() { { "headline", GetPluginStringResource("PDFReportHeadlineText_Remarks") } };
            int count = 0;
            // A null record or a null list counts as empty. Plain remarks are taken when
            // AnalyseRemarksIsChecked, and diagnoses when withDiagnosis. They are numbered from 0
            // over the included remarks only, so count equals the number written.
            foreach (RemarkItem remark in CurrentRecordData?.RemarkList ?? new List<RemarkItem>())
            {
                if ((remark.MarkerType == MarkerType.NoneMarker && PDFSettings.AnalyseRemarksIsChecked) ||
                    (remark.MarkerType == MarkerType.Diagnosis && withDiagnosis))
                {
                    dictPageInfos["remark_label_" + count] = remark.Label + "  " + remark.CreationDateTimeString;
                    dictPageInfos["remark_text_" + count] = remark.Text;
                    count++;
                }
            }
            dictPageInfos["count"] = count.ToString();
            SetPageInfos("Remarks", dictPageInfos);
        }

        /// <summary>
        /// One page per marker of the record: the frame it marks, as images and values.
        /// </summary>
        private async Task CreateMarkerPages(string pageIdPrefix, string headline, IEnumerable<RemarkItem> markers)
        {
            int count = 0;
            // Null markers and markers with a negative FrameIndex are skipped. The counter grows
            // only for markers actually used, so the ids run "LiveMarker#0", "LiveMarker#1" and so
            // on without gaps.
            foreach (RemarkItem marker in markers.Where(it => it != null && it.FrameIndex >= 0))
            {
                FrameStatistic[] statistics = new FrameStatistic[VisualizationCount];
                float[][] values = new float[VisualizationCount][];
                for (int i = 0; i < VisualizationCount; i++)
                {
                    // These are the statistic and the raw frame values of the marked frame, for
                    // each visualization. When any marker is present, CurrentRecordData must be
                    // set.
                    statistics[i] = CurrentRecordData.GetStatisticForFrame(i, marker.FrameIndex);
                    values[i] = CurrentRecordData.GetFrame(i, marker.FrameIndex);
                }
                BitmapSource[] imageSrcs = await GetVisualizationImages?.Invoke(this, values, false);
                CreateAnalysePage(pageIdPrefix + count, headline + ": " + marker.Label + " " + marker.Text, statistics, imageSrcs);
                count++;
            }
        }

        private async Task CreateLiveMarkerPages()
        {
            await CreateMarkerPages("LiveMarker#", GetPluginStringResource("PDFReportHeadlineText_LiveMarker"),
                                    CurrentRecordData?.LiveMarkerList ?? new List<LiveMarkerItem>());
        }

        private async Task CreateAnalyseMarkerPages()
        {
            await CreateMarkerPages("AnalyseMarker#", GetPluginStringResource("PDFReportHeadlineText_AnalyseMarker"),
                                    (CurrentRecordData?.RemarkList ?? new List<RemarkItem>()).Where(it => it.MarkerType == MarkerType.AnalyseMarker));
        }
        #endregion

        #region report output
        private async Task<bool> OptionSelectionFinished(PdfOptionsDialogResult dialogResult)
        {
            // The options are saved before anything else, and on Cancel as well.
            VPResX.Settings.Default.PDFSettings = PDFSettings.ToJson();
            VPResX.Settings.Default.Save();
            // The failure result is the default. Cancel keeps it, so PluginFinished reports false
            // for Cancel.
            PluginFinishedResult result = new PluginFinishedResult(false, "");
            try
            {
                Cursor = Cursors.Wait;
                // Only Create and Send build a report; Cancel goes straight to finally.
                if (dialogResult == PdfOptionsDialogResult.Create || dialogResult == PdfOptionsDialogResult.Send)
                {
                    // A report starts from an empty page, so nothing of an earlier one is printed again.
                    ReportWebView.InvokeScript("ResetReport");
                    if (await SetHtmlContent() == false)
                    {
                        new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
                                               GetPluginStringResource("PDFCreationFailedDialogTitle")).Show();
                        // Returning from inside try still runs finally, so the cursor is restored
                        // and PluginFinished is raised with the failure result.
                        return false;
                    }
                    result = new PluginFinishedResult(await GeneratePdfReport(dialogResult), "");
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Generating PDF report failed!", ex);
                new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
                                       GetPluginStringResource("PDFCreationFailedDialogTitle")).Show();
            }
            finally
            {
                Cursor = Cursors.Arrow;
                // Raised once on every path: Cancel, success, a failed page fill, or an exception.
                PluginFinished?.Invoke(this, result);
            }
            return result.SuccessResult;
        }

        /// <summary>
        /// Create: asks where to save the PDF, writes and opens it. Send: writes it to a free name
        /// in the documents folder and opens the mail program with it attached.
        /// </summary>
        private async Task<bool> GeneratePdfReport(PdfOptionsDialogResult userChoice)
        {
            string myDocDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The short date of the current culture. Separators such as '/' are removed by the
            // file name filter below, because '/' is an invalid file name character.
            string currDateString = DateTime.Now.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            string reportFilename = RegexUtil.RgxFilterInvalidFileName.Replace(GetPluginStringResource("ReportFilenameFirstPartText") + " " +
                                                                               CurrentMasterData.AccountNumber + " " + currDateString, "");
            bool bRes = false;
            try
            {
                await PluginShowWaitScreen?.Invoke(this, GetPluginStringResource("WaitScreenMsg_CreatingReport"));
                if (userChoice == PdfOptionsDialogResult.Create)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog()
                    {
                        InitialDirectory = myDocDirectory,
                        Title = GetPluginStringResource("SavePdfReportDialogTitle"),
                        Filter = GetPluginStringResource("SavePdfExportDialogFilter"),
                        FileName = reportFilename
                    };
                    // The dialog is shown again while the chosen file is locked. Cancelling
                    // returns true even though no file was written.
                    while (true)
                    {
                        if (saveFileDialog.ShowDialog() != true)
                        {
                            await Logger.LogDebugAsync("GeneratePdfReport(): Operation cancelled.");
                            return true;
                        }
                        if (FileAndFolderHelper.IsFileLocked(saveFileDialog.FileName))
                        {
                            new MessageDialog(string.Format(GetPluginStringResource("SavePdfReportWarningFileInUseDialogText"), Path.GetFileName(saveFileDialog.FileName)),
                                              GetPluginStringResource("SavePdfReportWarningFileInUseDialogTitle"),
                                              MessageBoxButton.OK, MessageBoxImage.Warning).Show();
                            continue;
                        }
                        bRes = CreateAndWritePdfReport(saveFileDialog.FileName);
                        if (bRes)
                        {
                            // The written PDF is opened through Process.Start.
                            Process.Start(saveFileDialog.FileName);
                        }
                        return bRes;
                    }
                }

                string reportPath = Path.Combine(myDocDirectory, reportFilename + ".pdf");
                // The first name that IsFileLocked does not report as locked is used. If "X.pdf"
                // is locked, "X_2.pdf" is tried next, then "X_3.pdf", and so on.
                for (int i = 2; FileAndFolderHelper.IsFileLocked(reportPath); i++)
                {
                    reportPath = Path.Combine(myDocDirectory, reportFilename + "_" + i + ".pdf");
                }
                bRes = CreateAndWritePdfReport(reportPath);
                if (bRes)
                {
                    MAPI32Wrapper wrapper = new MAPI32Wrapper();
                    wrapper.AddAttachment(reportPath);
                    // The MAPI result code is ignored. bRes reflects only whether the PDF was
                    // written.
                    wrapper.SendMailPopup(GetPluginStringResource("SendReportSubject") + CurrentMasterData.GivenName + " " + CurrentMasterData.FamilyName + " (" + currDateString + ")",
                                          GetPluginStringResource("SendReportText") + Environment.NewLine + Environment.NewLine +
                                          GetPluginStringResource("SendReportAttachmentHint") + "'" + Path.GetFileName(reportPath) + "'" + Environment.NewLine);
                }
                return bRes;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("GeneratePdfReport() failed! Could not create pdf file!", e);
                return false;
            }
            finally
            {
                // The finally block hides the wait screen on every path, including the early
                // return on cancel.
                await PluginHideWaitScreen?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Writes the PDF that the page's buildAllNew() returns as a data URL.
        /// </summary>
        private bool CreateAndWritePdfReport(string reportFilename)
        {
            // buildAllNew returns the PDF as a data URL. The prefix is stripped below before the
            // base64 is decoded.
            string base64Pdf = (string)ReportWebView.InvokeScript("buildAllNew");
            if (string.IsNullOrEmpty(base64Pdf))
            {
                new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
                                       GetPluginStringResource("PDFCreationFailedDialogTitle")).Show();
                return false;
            }
            File.WriteAllBytes(reportFilename, Convert.FromBase64String(base64Pdf.Replace("data:application/pdf;base64,", "")));
            // Success is judged by the file existing after the write.
            return File.Exists(reportFilename);
        }
        #endregion

        #region UI handling
        private bool InitializePluginGui()
        {
            try
            {
                // The page is found relative to the folder of this plug-in's assembly, not the
                // working directory.
                string strFilenameHtml = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources/ReportViewHtml/PdfReport.html");
                ReportWebView.Source = new Uri(strFilenameHtml, UriKind.Absolute);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("InitializePluginGui() failed unexpected!", e);
                return false;
            }
        }

        private void SelectHeaderImageAButton_Click(object sender, RoutedEventArgs e)
        {
            PDFSettings.PdfHeaderItemAImageFile = SelectImageFile(PDFSettings.PdfHeaderItemAImageFile);
            // Raised on the owning property so that bindings to PDFSettings read the new image
            // path.
            NotifyPropertyChanged("PDFSettings");
        }

        private void SelectHeaderImageBButton_Click(object sender, RoutedEventArgs e)
        {
            PDFSettings.PdfHeaderItemBImageFile = SelectImageFile(PDFSettings.PdfHeaderItemBImageFile);
            NotifyPropertyChanged("PDFSettings");
        }

        private string SelectImageFile(string currentFile)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = GetPluginStringResource("SelectHeaderImageDialogFilter"), FileName = currentFile };
            // If the dialog is cancelled, the current file is kept.
            return dialog.ShowDialog() == true ? dialog.FileName : currentFile;
        }

        private async void CreateReportButton_Click(object sender, RoutedEventArgs e)
        {
            await OptionSelectionFinished(PdfOptionsDialogResult.Create);
        }

        private async void SendReportButton_Click(object sender, RoutedEventArgs e)
        {
            await OptionSelectionFinished(PdfOptionsDialogResult.Send);
        }

        /// <summary>
        /// Cancel also passes through OptionSelectionFinished, so the options are saved and
        /// PluginFinished is raised.
        /// </summary>
        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            await OptionSelectionFinished(PdfOptionsDialogResult.Cancel);
        }
        #endregion

        #region helper
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Silences script error dialogs of the embedded browser (repeated on Loaded when the COM
        /// object does not exist yet).
        /// </summary>
        public void HideScriptErrors(WebBrowser wb, bool hide)
        {
            // Reads the private field _axIWebBrowser2 of the WPF WebBrowser through reflection,
            // then sets the COM object's Silent property. The field is null until the control has
            // created its ActiveX object, and in that case the call is repeated on Loaded. If the
            // field does not exist at all, nothing is done.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object objComWebBrowser = fiComWebBrowser?.GetValue(wb);
            if (fiComWebBrowser != null && objComWebBrowser == null)
            {
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide);
                return;
            }
            objComWebBrowser?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
        }

        /// <summary>
        /// Resolves the plug-in's references from its own folder, else from VisuPress's folder.
        /// </summary>
        private static Assembly LoadFromMainAppFolderResolveEventHandler(object sender, ResolveEventArgs args)
        {
            string strPluginfolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Uses the BaseDirectory of the requesting AppDomain. When the sender is not an
            // AppDomain, the grandparent of the plug-in folder is used, so
            // app\Plugins\VPP_PdfReport gives app.
            string strMainAppFolder = (sender as AppDomain)?.BaseDirectory ?? Directory.GetParent(strPluginfolder).Parent.FullName;
            // For example, "Foo.resources, Version=…, Culture=de, …" gives the culture "de" from
            // the third part, and because the name ends in ".resources" the file looked for is
            // "de\Foo.resources.dll".
            string[] nameParts = args.Name.Split(',');
            string fileName = nameParts[0] + ".dll";
            string culture = nameParts.Length < 3 ? "" : nameParts[2].Substring(nameParts[2].IndexOf('=') + 1);
            if (nameParts[0].EndsWith(".resources"))
            {
                fileName = Path.Combine(culture, fileName);
            }
            // The plug-in folder is searched first. If neither folder holds the file, null is
            // returned and resolution falls to other handlers or fails.
            foreach (string folder in new[] { strPluginfolder, strMainAppFolder })
            {
                if (File.Exists(Path.Combine(folder, fileName)))
                {
                    return Assembly.LoadFrom(Path.Combine(folder, fileName));
                }
            }
            return null;
        }
        #endregion
    }
}
