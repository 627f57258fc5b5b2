/*
 * Fills an HTML report page, hosted in a web view, with option flags, texts, images and analysis
 * pages by calling page script functions. SetHtmlContent runs as one async pass in a fixed order:
 * it shows a wait screen and sends the option flags chosen by record version. It then sends footer
 * and header images, sensor table headers, the colour scale, and the analysis, remark, marker and
 * comparison pages for the options that are checked. Statistics and images come from awaited
 * delegate members for the current record and, in comparison mode, for a reference record. Any
 * exception is logged and turned into a false result, and the wait screen is always hidden.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel.Composition;
using System.Windows.Media.TextFormatting;
using Talmevio.AppConstructionKit.AppControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MeasuringComponents;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using Helpers;
using Helpers.Extensions;
using FtdiCommunication.MatrixSensor.Pressure;

namespace VPP_PdfReport
{
    public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns true once every step has run and false as soon as any step throws; the exception
        /// goes to the logger, not to the caller. The steps run in sequence: each awaited delegate
        /// call finishes before the next script call, so page functions see their data in the order
        /// written here.
        /// </summary>
        private async Task<bool> SetHtmlContent()
        {
            try
            {
                // The wait screen goes up before any work. Its hide call sits in the finally
                // block, so it also runs when a later step throws.
                await PluginShowWaitScreen?.Invoke(this, GetPluginStringResource("WaitScreenMsg_ProvidingReport"), 0);

                // Holds the base64 text of the image being sent. It is reused for the footer, both
                // headers and the scale image, and it is reset to an empty string before each
                // header. A header file with an unknown extension therefore sends an empty string,
                // not the previous image.
                string imageBase64;

                System.Windows.Size logoASize = new System.Windows.Size(40d, 20d);
                System.Windows.Size headerImageASize = new System.Windows.Size(50d, 25d);
                System.Windows.Size headerImageBSize = new System.Windows.Size(50d, 25d);

                // One entry per visualization, first filled with the enum value -1 and then
                // overwritten by the loop below. The comparison headline choices further down read
                // entries 0 and 1 to detect a SeatMat.
                VisuPressSensorTypes = ArrayHelper.CreateAndInitArray(VisualizationCount, (VisuPressSensorType)(-1));

                for (int i = 0; i < VisualizationCount; i++)
                {
                    // Each sensor type id comes from the device set info by index and is cast to
                    // the enum. It is also published to the page as its own variable. With
                    // VisualizationCount 2, the page receives SensorType_0 and SensorType_1.
                    VisuPressSensorTypes[i] = (VisuPressSensorType)CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(i).SensorTypeId;
                    this.SetDynJsVariable("SensorType_" + i.ToString(), VisuPressSensorTypes[i]);
                }

                // The "d" format gives the short date pattern of the current culture, so the text
                // written into the element "datum" follows the user's regional settings.
                string sErstelldatum = DateTime.Now.ToString("d", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                SetInnerHtmlById("datum", "Erstellt am " + sErstelldatum);


                // Records below version 1.0 take only three flags from PDFSettings, and the
                // remaining page flags sent to the page are false. Only these flags change;
                // PDFSettings keeps its values, and the page-building checks further down read
                // PDFSettings. This branch sends no diagnosis, header image, signature or
                // comparison variables.
                if (this.CurrentRecordData.Version < 1.0)
                {
                    SetPDFOption("PersonalDataRemarksIsChecked", PDFSettings.PersonalDataRemarksIsChecked);
                    SetPDFOption("ActualFrameCheckBoxIsChecked", PDFSettings.ActualFrameCheckBoxIsChecked);
                    SetPDFOption("AnalyseRemarksIsChecked", PDFSettings.AnalyseRemarksIsChecked);

                    SetPDFOption("LiveMarkerFramesIsChecked", false);
                    SetPDFOption("AnalyseMarkerFramesIsChecked", false);


                    SetPDFOption("MaxFrameCheckBoxIsChecked", false);
                    SetPDFOption("AvgFrameCheckBoxIsChecked", false);

                    SetPDFOption("DiffFrameCheckBoxIsChecked", false);
                    SetPDFOption("MasspointCheckBoxIsChecked", false);
                    SetPDFOption("ButterflyCheckBoxIsChecked", false);
                }
                else
                {
                    // Records from version 1.0 on send every flag from PDFSettings, except for the
                    // two flags that are forced off below.
                    SetPDFOption("PersonalDataRemarksIsChecked", PDFSettings.PersonalDataRemarksIsChecked);
                
                    // False is written into PDFSettings itself, not only into the page flag. The
                    // current-selection page block further down tests this setting, so it never
                    // runs for these records.
                    PDFSettings.ActualFrameCheckBoxIsChecked = false;
                    SetPDFOption("ActualFrameCheckBoxIsChecked", PDFSettings.ActualFrameCheckBoxIsChecked);


                    SetPDFOption("AnalyseRemarksIsChecked", PDFSettings.AnalyseRemarksIsChecked);
                    SetPDFOption("DiagnosisRemarksIsChecked", PDFSettings.DiagnosisRemarkIsChecked);

                    SetPDFOption("LiveMarkerFramesIsChecked", PDFSettings.LiveMarkerFramesCheckBoxIsChecked);
                    SetPDFOption("AnalyseMarkerFramesIsChecked", PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked);

                    SetPDFOption("MaxFrameCheckBoxIsChecked", PDFSettings.MaxFrameCheckBoxIsChecked);
                    SetPDFOption("AvgFrameCheckBoxIsChecked", PDFSettings.AvgFrameCheckBoxIsChecked);
                    // The same applies to the difference page. Setting PDFSettings to false here
                    // means the difference page block further down is skipped for every record of
                    // this version.
                    PDFSettings.DiffFrameCheckBoxIsChecked = false;
                    SetPDFOption("DiffFrameCheckBoxIsChecked", PDFSettings.DiffFrameCheckBoxIsChecked);
                    SetPDFOption("MasspointCheckBoxIsChecked", PDFSettings.MasspointCheckBoxIsChecked);
                    SetPDFOption("ButterflyCheckBoxIsChecked", PDFSettings.ButterflyCheckBoxIsChecked);

                    SetPDFOption("PdfHeaderItemAImageIsChecked", PDFSettings.PdfHeaderItemAImageIsChecked);
                    SetPDFOption("PdfHeaderItemBImageIsChecked", PDFSettings.PdfHeaderItemBImageIsChecked);

                    SetPDFOption("PdfHeaderItemASignatureIsChecked", PDFSettings.PdfHeaderItemASignatureIsChecked);
                    SetPDFOption("PdfHeaderItemBSignatureIsChecked", PDFSettings.PdfHeaderItemBSignatureIsChecked);

                    // Comparison state goes to the page as dynamic script variables. The left and
                    // right foot flags may later be set back to false when a comparison page
                    // cannot be built for that side.
                    this.SetDynJsVariable("IsComparisionModeRunning", IsComparisionModeRunning);

                    this.SetDynJsVariable("CompareLeftFootCheckboxIsChecked", PDFSettings.CompareLeftFootCheckboxIsChecked);
                    this.SetDynJsVariable("CompareRightFootCheckboxIsChecked", PDFSettings.CompareRightFootCheckboxIsChecked);

                    this.SetDynJsVariable("CompareMaxFrameCheckBoxIsChecked", PDFSettings.CompareMaxFrameCheckBoxIsChecked);
                    this.SetDynJsVariable("CompareAvgFrameCheckBoxIsChecked", PDFSettings.CompareAvgFrameCheckBoxIsChecked);

                    this.SetDynJsVariable("CompareReferenceMarkerCheckBoxIsChecked", PDFSettings.CompareReferenceMarkerCheckBoxIsChecked);
                    this.SetDynJsVariable("CompareReferenceMarkerTextCheckBoxIsChecked", PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked);

                    this.SetDynJsVariable("ReferenceMarkerCheckBoxIsChecked", PDFSettings.ReferenceMarkerCheckBoxIsChecked);
                    this.SetDynJsVariable("ReferenceMarkerTextCheckBoxIsChecked", PDFSettings.ReferenceMarkerTextCheckBoxIsChecked);
                }



                // Runs for both version branches. Each personal info option becomes a flag named
                // after its id plus "IsChecked"; for example, the option "PatientImage" becomes
                // "PatientImageIsChecked".
                foreach (var option in PDFSettings.PersonalInfosOptionsForReport)
                {
                    if (option.OptionId == "PatientImage")
                    {
                        // Only the patient image option is also copied into PDFSettings, so the
                        // setting follows the per-report option list.
                        PDFSettings.PersonalDataImageIsChecked = option.OptionState;
                    }

                    SetPDFOption(option.OptionId + "IsChecked", option.OptionState);
                }


                // The version text is read from the executing assembly and put inside single
                // quotes in an eval script, like the other string arguments sent this way.
                string VisuPressVersion = "VisuPress v" + GetVisuPressVersionFromExecutingAssembly();

                ReportWebView.InvokeScript("eval", new string[] { "setVisuPressVersion('" + VisuPressVersion + "')" });

                string PageCounterText = GetPluginStringResource("PageCounterText");

                ReportWebView.InvokeScript("eval", new string[] { "setPageCounterText('" + PageCounterText + "')" });

                // Numbers are turned into strings and sent as quoted script arguments, so the page
                // functions receive text, not numbers.
                ReportWebView.InvokeScript("eval", new string[] { "setVisualizationCount('" + VisualizationCount.ToString() + "')" });

                ReportWebView.InvokeScript("eval", new string[] { "setVisualizationOffset('" + VPResX.Settings.Default.LeftToRightOffset.ToString() + "')" });
                
                // The compression mode enum is cast to UInt32 and written as a decimal string; an
                // enum value of 2 gives "2". The same string is passed to the footer and to both
                // header image calls.
                var imageCompression = System.Convert.ToString((UInt32)PDFSettings.ImageCompressionModePDF);

                ReportWebView.InvokeScript("eval", new string[] { "setImageCompression('" + imageCompression + "')" });

                // Footer

                {
                    // The footer logo comes from an embedded resource and is always encoded as
                    // PNG. Its own Width and Height replace the default size and are truncated to
                    // int when sent, so a width of 120.7 is sent as 120.
                    BitmapImage imageSrc = (BitmapImage)ImageUtil.GetImageSourceFromResource("logoA.png");
                    logoASize.Width = imageSrc.Width;
                    logoASize.Height = imageSrc.Height;
                    imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.PngEncoderId);

                    ReportWebView.InvokeScript("eval", new string[] { "setFooterImage('" + imageBase64 + "'," + ((int)logoASize.Width).ToString() + "," + ((int)logoASize.Height).ToString() + ",'" + imageCompression + "')" });
                }

                // Header A

                {
                    // The signature is split on the platform newline with StringSplitOptions.None,
                    // so empty lines stay in place: "Line1\r\n\r\nLine3" gives three entries with
                    // an empty middle one. The signature is sent only when the header image loads,
                    // so with no image file, neither image nor signature reaches the page.
                    imageBase64 = "";
                    var fileName = PDFSettings.PdfHeaderItemAImageFile;
                    var arrayOfSignatureTexts = PDFSettings.PdfHeaderItemASignature.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);

                    // A null or empty file name skips header A entirely; no dialog is shown.
                    if (fileName != null && fileName.Length > 0)
                    {
                        var imageSrc = (BitmapImage)ImageUtil.GetImageSourceFromLocalFile(fileName);
                        if (imageSrc != null)
                        {
                            headerImageASize.Width = imageSrc.Width;
                            headerImageASize.Height = imageSrc.Height;

                            // The encoder is chosen by file extension, ignoring case: .jpg and
                            // .jpeg give JPEG, .png gives PNG, .bmp gives BMP. Any other extension
                            // leaves the base64 text empty, but setHeaderImageA is still called
                            // with the image size.
                            if (".jpg" == Path.GetExtension(fileName).ToLower() || ".jpeg" == Path.GetExtension(fileName).ToLower())
                            {
                                imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.JpegEncoderId);
                            }
                            else if (".png" == Path.GetExtension(fileName).ToLower())
                            {
                                imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.PngEncoderId);
                            }
                            else if (".bmp" == Path.GetExtension(fileName).ToLower())
                            {
                                imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.BmpEncoderId);
                            }

                            ReportWebView.InvokeScript("eval", new string[] { "setHeaderImageA('" + imageBase64 + "'," + ((int)headerImageASize.Width).ToString() + "," + ((int)headerImageASize.Height).ToString() + ",'" + imageCompression + "')" });

                            // InvokeScript is called with the function name and the string array,
                            // so each signature line is passed as its own argument to
                            // SetSignatureTextA.
                            ReportWebView.InvokeScript("SetSignatureTextA", arrayOfSignatureTexts);
                        }
                        else
                        {
                            // If the file cannot be loaded as an image, an error dialog names the
                            // file and the report goes on without header A. This does not make the
                            // method return false.
                            MessageDialog errorMessageDialog = new ErrorMessageDialog(string.Format(GetPluginStringResource("LoadImageFailedDialog_Text"), fileName), GetPluginStringResource("LoadImageFailedDialog_Title"));
                            errorMessageDialog.Show();
                        }
                    }
                }

                //Header B

                {
                    // Header B follows the same steps as header A, using the B settings and the B
                    // script functions. A change to one of these blocks usually needs the same
                    // change in the other.
                    imageBase64 = "";
                    var fileName = PDFSettings.PdfHeaderItemBImageFile;
                    var arrayOfSignatureTexts = PDFSettings.PdfHeaderItemBSignature.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);

                    if (fileName != null && fileName.Length > 0)
                    {
                        var imageSrc = (BitmapImage)ImageUtil.GetImageSourceFromLocalFile(fileName);
                        if (imageSrc != null)
                        {
                            headerImageBSize.Width = imageSrc.Width;
                            headerImageBSize.Height = imageSrc.Height;

                            if (".jpg" == Path.GetExtension(fileName).ToLower() || ".jpeg" == Path.GetExtension(fileName).ToLower())
                            {
                                imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.JpegEncoderId);
                            }
                            else if (".png" == Path.GetExtension(fileName).ToLower())
                            {
                                imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.PngEncoderId);
                            }
                            else if (".bmp" == Path.GetExtension(fileName).ToLower())
                            {
                                imageBase64 = ImageUtil.GetBase64FromImage(imageSrc, ImageUtil.BmpEncoderId);
                            }

                            ReportWebView.InvokeScript("eval", new string[] { "setHeaderImageB('" + imageBase64 + "'," + ((int)headerImageBSize.Width).ToString() + "," + ((int)headerImageBSize.Height).ToString() + ",'" + imageCompression + "')" });

                            ReportWebView.InvokeScript("SetSignatureTextB", arrayOfSignatureTexts);
                        }
                        else
                        {
                            MessageDialog errorMessageDialog = new ErrorMessageDialog(string.Format(GetPluginStringResource("LoadImageFailedDialog_Text"), fileName), GetPluginStringResource("LoadImageFailedDialog_Title"));
                            errorMessageDialog.Show();
                        }
                    }
                }

                // Builds the sensor table headers in the form "type size letter", a newline, then
                // the serial number. Sensors on the left write TableHeaderLeft, and sensors on the
                // right write TableHeaderRight, both from the text variables named Left. If two
                // sensors share a side, the higher index overwrites the lower one.
                if (CurrentRecordData != null && CurrentRecordData.DeviceSetInfo != null)
                {
                    for (int i = 0; i < VisualizationCount; i++)
                    {
                        var TableHeaderLeftText = GetSensorTypeText(i, false) + " " + GetSensorSizeText(i, false);
                        // Two variants are built for each sensor. The plain one passes false to
                        // the text helpers, and the comparison one passes
                        // IsComparisionModeRunning, so both texts are equal when comparison mode
                        // is off.
                        var TableHeaderLeftTextForComparision = GetSensorTypeText(i, IsComparisionModeRunning) + " " + GetSensorSizeText(i, IsComparisionModeRunning);
                        var TableHeaderLeftSerialText = GetSensorSerialNumberText(i, false);
                        var TableHeaderLeftSerialTextForComparision = GetSensorSerialNumberText(i, IsComparisionModeRunning);

                        if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(i))
                        {
                            var horizontalPosition = CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(i);

                            if (horizontalPosition == HorizontalPosition.Left)
                            {
                                // A SeatMat sensor on the left gets no side letter in its header,
                                // while every other left sensor gets one. The right side always
                                // gets its letter.
                                if (VisuPressSensorTypes[i] == VisuPressSensorType.SeatMat)
                                {
                                    TableHeaderLeft = TableHeaderLeftText + " " + System.Environment.NewLine + TableHeaderLeftSerialText;

                                    TableHeaderLeftForComparision = TableHeaderLeftTextForComparision + " " + System.Environment.NewLine + TableHeaderLeftSerialTextForComparision;
                                }
                                else
                                {
                                    // The side letter is the first character of the LeftText
                                    // resource; if that resource held "Left", the header would
                                    // read "… L" followed by the serial line.
                                    TableHeaderLeft = TableHeaderLeftText + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + TableHeaderLeftSerialText;

                                    TableHeaderLeftForComparision = TableHeaderLeftTextForComparision + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + TableHeaderLeftSerialTextForComparision;
                                }
                            }
                            else if (horizontalPosition == HorizontalPosition.Right)
                            {
                                // A right-side sensor always gets the first character of the
                                // RightText resource, whatever its sensor type.
                                TableHeaderRight = TableHeaderLeftText + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + TableHeaderLeftSerialText;

                                TableHeaderRightForComparision = TableHeaderLeftTextForComparision + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + TableHeaderLeftSerialTextForComparision;
                            }

                        }
                    }

                }

                // The colour scale image is requested at 800 by 120 with a fourth argument of 4,
                // then encoded as PNG and sent to setHeatmapImage.
                imageBase64 = ImageUtil.GetBase64FromImage(await GetVisualizationScaleImage?.Invoke(this, 800, 120, 4), ImageUtil.PngEncoderId);

                ReportWebView.InvokeScript("eval", new string[] { "setHeatmapImage('" + imageBase64 + "')" });

                // F2 gives two decimals in the current culture, so 0.5 becomes "0.50 N/cm²", or
                // "0,50 N/cm²" where a comma is the decimal separator.
                string sScaleMinimum = (string.Format("{0:F2}", ScaleMinimum)) + " N/cm²";
                string sScaleMaximum = (string.Format("{0:F2}", ScaleMaximum)) + " N/cm²";

                ReportWebView.InvokeScript("eval", new string[] { "SetScaleValues('" + sScaleMinimum + "','" + sScaleMaximum + "')" });

                // One border image per visualization. Null entries are skipped, so setBorderImage
                // is called only for sensors that have a border, with the index passed as a quoted
                // string.
                BitmapSource[] pressureVisualizerBorderImageSource = await GetVisualizationBorderImage?.Invoke(this);

                var borderImageBase64PngSensor = ArrayHelper.CreateAndInitArray(VisualizationCount, "");

                for (int i = 0; i < VisualizationCount; i++)
                {
                    if (pressureVisualizerBorderImageSource[i] != null)
                    {
                        borderImageBase64PngSensor[i] = ImageUtil.GetBase64FromImage(pressureVisualizerBorderImageSource[i], ImageUtil.PngEncoderId);

                        ReportWebView.InvokeScript("eval", new string[] { "setBorderImage('" + borderImageBase64PngSensor[i] + "','" + i.ToString() + "')" });
                    }
                }

                // The patient details page is built before any analysis page and is awaited, so
                // its script calls come first.
                await CreatePatientDetailsPage();

                // Average and maximum statistics are fetched once, whether or not their pages are
                // checked. The max set is reused by the top values page and the max comparison.
                // The average set is reused by the average, centre-point, butterfly and average
                // comparison pages.
                MeasuringComponents.FrameStatistic[] frameAvgStatistics =
                    await GetStatisticFrames?.Invoke(this, VisuPressPlugins.StatisticFrameType.AveragePressure,  IsTaraSelected);

                MeasuringComponents.FrameStatistic[] frameMaxStatistics =
                    await GetStatisticFrames?.Invoke(this, VisuPressPlugins.StatisticFrameType.MaxPressure, IsTaraSelected);

                // The first argument of CreateAnalysePage is a fixed page slot: 2 for current
                // selection, 3 for top values, 4 for averages, 5 for difference, 6 for centre
                // points. Current-selection statistics are fetched only inside this block and are
                // dropped after use.
                if (PDFSettings.ActualFrameCheckBoxIsChecked)
                {
                    MeasuringComponents.FrameStatistic[] frameStatistics =
                        await GetStatisticFrames?.Invoke(this, VisuPressPlugins.StatisticFrameType.CurrentSelected, IsTaraSelected);

                    
                    BitmapSource[] imgSrcs
                        = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameStatistics), false);

                    CreateAnalysePage(2, GetPluginStringResource("PDFReportHeadlineText_CurrentSelection"), ref frameStatistics, ref imgSrcs);

                    frameStatistics = null;
                }

                if (PDFSettings.MaxFrameCheckBoxIsChecked)
                {
                    // Only the top values page passes true as the last argument, the same flag the
                    // comparison blocks name bWithMaxPressureMarker; the other single-record pages
                    // pass false.
                    BitmapSource[] imgSrcs
                        = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameMaxStatistics), true);

                    CreateAnalysePage(3, GetPluginStringResource("PDFReportHeadlineText_TopValues"), ref frameMaxStatistics, ref imgSrcs);
                }

                if (PDFSettings.AvgFrameCheckBoxIsChecked)
                {
                    BitmapSource[] imgSrcs
                        = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), false);

                    CreateAnalysePage(4, GetPluginStringResource("PDFReportHeadlineText_AvgValues"), ref frameAvgStatistics, ref imgSrcs);
                }

                // Difference statistics are fetched only when this page is built, with the same
                // tara flag as the other current-record pages.
                if (PDFSettings.DiffFrameCheckBoxIsChecked)
                {
                    var frameStatistics = await GetStatisticFrames?.Invoke(this, VisuPressPlugins.StatisticFrameType.DifferencePressure, IsTaraSelected);
                    var imgSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameStatistics), false);

                    CreateAnalysePage(5, GetPluginStringResource("PDFReportHeadlineText_DiffImage"), ref frameStatistics, ref imgSrcs);

                    frameStatistics = null;
                }

                if (PDFSettings.MasspointCheckBoxIsChecked)
                {
                    // The centre-point page reuses the average statistics and passes
                    // IsTaraSelected to the history image helper.
                    var imgSrcs = await GetVisualizationImagesWithMasspointHistory(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), IsTaraSelected);

                    CreateAnalysePage(6, GetPluginStringResource("PDFReportHeadlineText_CPImage"), ref frameAvgStatistics, ref imgSrcs);
                }


                // The butterfly page needs exactly two non-null average statistics. With a single
                // sensor, or with one side missing, the page flag is set to false so the value
                // sent earlier is overridden. PDFSettings itself is not changed.
                if (PDFSettings.ButterflyCheckBoxIsChecked && frameAvgStatistics != null && frameAvgStatistics.Length == 2
                    && frameAvgStatistics[0] != null && frameAvgStatistics[1] != null)
                {
                    var imgSrc = await GetVisualizationCopImage(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), IsTaraSelected);
                    CreateCOPAnalysePage(7, GetPluginStringResource("PDFReportHeadlineText_COPImage"), ref frameAvgStatistics, ref imgSrc);
                }
                else
                {
                    this.SetPDFOption("ButterflyCheckBoxIsChecked", false);
                }


                // One call covers both remark kinds. The diagnosis flag is passed so the remark
                // pages know whether to include diagnosis remarks, and analysis remarks alone also
                // reach this call.
                if (PDFSettings.AnalyseRemarksIsChecked || PDFSettings.DiagnosisRemarkIsChecked)
                {
                    CreateAnalyseRemarkPages(PDFSettings.DiagnosisRemarkIsChecked);
                }

                if (PDFSettings.LiveMarkerFramesCheckBoxIsChecked)
                {
                    // Live marker pages are awaited before analysis marker pages, so their page
                    // scripts run in that order.
                    await CreateLiveMarkerPages();
                }

                if (PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked)
                {
                    await CreateAnalyseMarkerPages();
                }

                // Comparison mode builds max, average and reference-marker comparison pages
                // against a reference record. Otherwise only the reference-marker comparison
                // within the current record is built.
                if (this.IsComparisionModeRunning)
                {
                    // The reference scale image uses the same 800 by 120 size and argument 4 as
                    // the current one, so both scales match in the report.
                    imageBase64 = ImageUtil.GetBase64FromImage(await GetVisualizationScaleImageFromReference?.Invoke(this, 800, 120, 4), ImageUtil.PngEncoderId);
                    ReportWebView.InvokeScript("eval", new string[] { "setHeatmapImageReference('" + imageBase64 + "')" });

                    // The reference record's tara flag is read once and used for every reference
                    // statistic in the max and average comparisons.
                    var isTaraSelectedInReferenceRecord = IsTaraSelectedInReference;

                    // The reference max statistics are fetched first, and reference images are
                    // made only when those statistics are not null. Current images come from the
                    // max statistics fetched earlier. Either side can stay null when its delegate
                    // is not set.
                    if (PDFSettings.CompareMaxFrameCheckBoxIsChecked)
                    {
                        bool bWithMaxPressureMarker = true;

                        BitmapSource[] arrayOfRefRecVisImageSrcs = null;

                        MeasuringComponents.FrameStatistic[] frameStatistics = null;

                        if (GetStatisticFramesFromReference != null)
                        {
                            frameStatistics
                                = await GetStatisticFramesFromReference?.Invoke(this, StatisticFrameType.MaxPressure, 
                                    isTaraSelectedInReferenceRecord);

                            if (GetVisualizationImagesFromReference != null && frameStatistics != null)
                            {
                                arrayOfRefRecVisImageSrcs = await GetVisualizationImagesFromReference
                                    (this, GetValuesFromFrameStatistics(ref frameStatistics), bWithMaxPressureMarker);
                            }
                        }

                        BitmapSource[] arrayOfVisImageSrcs = null;

                        if (GetVisualizationImages != null && frameMaxStatistics != null)
                        {
                            arrayOfVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics
                                (ref frameMaxStatistics), bWithMaxPressureMarker);
                        }

                        // Comparison pages for this mode are built only when all four arrays are
                        // present. Otherwise neither side is built, and the foot flags sent
                        // earlier stay as they were.
                        if (frameMaxStatistics != null && arrayOfVisImageSrcs != null && frameStatistics != null && arrayOfRefRecVisImageSrcs != null)
                        {
                            // The left pair uses index 0 of every array: slot 0 holds the
                            // reference value and slot 1 the current one. The result is statistics
                            // {ref[0], cur[0]} and images {refImg[0], curImg[0]}.
                            if (PDFSettings.CompareLeftFootCheckboxIsChecked)
                            {
                                var statistics = new MeasuringComponents.FrameStatistic[2];
                                var images = new BitmapSource[2];

                                if (frameStatistics != null && frameStatistics.Length >= 1)
                                    statistics[0] = frameStatistics[0];
                                if (frameMaxStatistics != null && frameMaxStatistics.Length >= 1)
                                    statistics[1] = frameMaxStatistics[0];

                                if (arrayOfRefRecVisImageSrcs != null && arrayOfRefRecVisImageSrcs.Length >= 1)
                                    images[0] = arrayOfRefRecVisImageSrcs[0];
                                if (arrayOfVisImageSrcs != null && arrayOfVisImageSrcs.Length >= 1)
                                    images[1] = arrayOfVisImageSrcs[0];

                                // If any of the four entries is missing, no page is built and the
                                // page variable for the left comparison is set back to false.
                                if (statistics != null && images != null && statistics.Length == 2 && images.Length == 2
                                    && statistics[0] != null && images[0] != null && statistics[1] != null && images[1] != null)
                                {
                                    // When the first sensor is a SeatMat, a headline without a side
                                    // is used, because such a sensor carries no left or right mark
                                    // in its header.
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length != 0 && VisuPressSensorTypes[0] == VisuPressSensorType.SeatMat)
                                        CreateComparisionPage("ComparisionLeftMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionMax"), ref statistics, ref images);
                                    else
                                        CreateComparisionPage("ComparisionLeftMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionLeftMax"), ref statistics, ref images);
                                }
                                else
                                {
                                    this.SetDynJsVariable("CompareLeftFootCheckboxIsChecked", false);
                                }
                            }

                            // The right pair uses index 1 and needs arrays of length 2 or more.
                            // With a single-sensor record the slots stay null, so the right
                            // comparison variable is set back to false.
                            if (PDFSettings.CompareRightFootCheckboxIsChecked)
                            {
                                var statistics = new MeasuringComponents.FrameStatistic[2];
                                var images = new BitmapSource[2];

                                if (frameStatistics != null && frameStatistics.Length >= 2)
                                    statistics[0] = frameStatistics[1];
                                if (frameMaxStatistics != null && frameMaxStatistics.Length >= 2)
                                    statistics[1] = frameMaxStatistics[1];

                                if (arrayOfRefRecVisImageSrcs != null && arrayOfRefRecVisImageSrcs.Length >= 2)
                                    images[0] = arrayOfRefRecVisImageSrcs[1];
                                if (arrayOfVisImageSrcs != null && arrayOfVisImageSrcs.Length >= 2)
                                    images[1] = arrayOfVisImageSrcs[1];

                                if (statistics != null && images != null && statistics.Length == 2 && images.Length == 2
                                    && statistics[0] != null && images[0] != null && statistics[1] != null && images[1] != null)
                                {
                                    // The headline without a side is chosen by the type of sensor
                                    // 1, which needs at least two entries; otherwise the
                                    // right-side max headline is used.
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length > 1 && VisuPressSensorTypes[1] == VisuPressSensorType.SeatMat)
                                        CreateComparisionPage("ComparisionRightMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionMax"), ref statistics, ref images);
                                    else
                                        CreateComparisionPage("ComparisionRightMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionRightMax"), ref statistics, ref images);
                                }
                                else
                                {
                                    this.SetDynJsVariable("CompareRightFootCheckboxIsChecked", false);
                                }
                            }
                        }
                    }


                    // The average comparison repeats the max comparison with average statistics
                    // and the Avg page ids and headlines. It also passes true as the marker flag
                    // for both records.
                    if (PDFSettings.CompareAvgFrameCheckBoxIsChecked)
                    {
                        bool bWithMaxPressureMarker = true;

                        BitmapSource[] arrayOfRefRecVisImageSrcs = null;

                        MeasuringComponents.FrameStatistic[] frameStatistics = null;

                        if (GetStatisticFramesFromReference != null)
                        {
                            frameStatistics = await GetStatisticFramesFromReference?.Invoke(this, VisuPressPlugins.StatisticFrameType.AveragePressure, isTaraSelectedInReferenceRecord);

                            if (GetVisualizationImagesFromReference != null && frameStatistics != null)
                            {
                                arrayOfRefRecVisImageSrcs = await GetVisualizationImagesFromReference(this, GetValuesFromFrameStatistics(ref frameStatistics), bWithMaxPressureMarker);
                            }
                        }

                        BitmapSource[] arrayOfVisImageSrcs = null;

                        if (GetVisualizationImages != null && frameAvgStatistics != null)
                        {
                            arrayOfVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), bWithMaxPressureMarker);
                        }

                        if (frameAvgStatistics != null && arrayOfVisImageSrcs != null && frameStatistics != null && arrayOfRefRecVisImageSrcs != null)
                        {
                            if (PDFSettings.CompareLeftFootCheckboxIsChecked)
                            {
                                var statistics = new MeasuringComponents.FrameStatistic[2];
                                var images = new BitmapSource[2];

                                if (frameStatistics != null && frameStatistics.Length >= 1)
                                    statistics[0] = frameStatistics[0];
                                if (frameAvgStatistics != null && frameAvgStatistics.Length >= 1)
                                    statistics[1] = frameAvgStatistics[0];

                                if (arrayOfRefRecVisImageSrcs != null && arrayOfRefRecVisImageSrcs.Length >= 1)
                                    images[0] = arrayOfRefRecVisImageSrcs[0];
                                if (arrayOfVisImageSrcs != null && arrayOfVisImageSrcs.Length >= 1)
                                    images[1] = arrayOfVisImageSrcs[0];

                                if (statistics != null && images != null && statistics.Length == 2 && images.Length == 2
                                    && statistics[0] != null && images[0] != null && statistics[1] != null && images[1] != null)
                                {
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length != 0 && VisuPressSensorTypes[0] == VisuPressSensorType.SeatMat)
                                        CreateComparisionPage("ComparisionLeftAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionAvg"), ref statistics, ref images);
                                    else
                                        CreateComparisionPage("ComparisionLeftAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionLeftAvg"), ref statistics, ref images);
                                }
                                else
                                {
                                    this.SetDynJsVariable("CompareLeftFootCheckboxIsChecked", false);
                                }
                            }

                            if (PDFSettings.CompareRightFootCheckboxIsChecked)
                            {
                                var statistics = new MeasuringComponents.FrameStatistic[2];
                                var images = new BitmapSource[2];

                                if (frameStatistics != null && frameStatistics.Length >= 2)
                                    statistics[0] = frameStatistics[1];
                                if (frameAvgStatistics != null && frameAvgStatistics.Length >= 2)
                                    statistics[1] = frameAvgStatistics[1];

                                if (arrayOfRefRecVisImageSrcs != null && arrayOfRefRecVisImageSrcs.Length >= 2)
                                    images[0] = arrayOfRefRecVisImageSrcs[1];
                                if (arrayOfVisImageSrcs != null && arrayOfVisImageSrcs.Length >= 2)
                                    images[1] = arrayOfVisImageSrcs[1];

                                if (statistics != null && images != null && statistics.Length == 2 && images.Length == 2
                                    && statistics[0] != null && images[0] != null && statistics[1] != null && images[1] != null)
                                {
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length > 1 && VisuPressSensorTypes[1] == VisuPressSensorType.SeatMat)
                                        CreateComparisionPage("ComparisionRightAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionAvg"), ref statistics, ref images);
                                    else
                                        CreateComparisionPage("ComparisionRightAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionRightAvg"), ref statistics, ref images);
                                }
                                else
                                {
                                    this.SetDynJsVariable("CompareRightFootCheckboxIsChecked", false);
                                }
                            }

                        }
                    }

                    // Reference-marker comparison runs in three passes. Marker A of each pair is
                    // evaluated against the reference record into Item1, and marker B against the
                    // current record into Item2. A final pass then builds a page for every pair
                    // that has both markers.
                    if (PDFSettings.CompareReferenceMarkerCheckBoxIsChecked)
                    {
                        Talmevio.AppConstructionKit.AppControls.CompareModel[] arrCompareModels = null;

                        if (GetCompareModels != null)
                        {
                             arrCompareModels = await GetCompareModels(this);
                        }

                        if (arrCompareModels != null)
                        {
                            bool isTaraSelectedInReferenceRecord_ReferenceMarker = IsTaraSelectedInReference;
                            bool isTaraSelectedInCurrentRecord_ReferenceMarker = IsTaraSelected;

                            var numOfComparePairs = arrCompareModels.Length;

                            // Tuple arrays are indexed by pair number. Their entries stay null for
                            // a pair whose marker is missing or has a type other than Type0 or
                            // Type1.
                            var arrayTableHeaderForComparision = new (string, string) [numOfComparePairs];

                            var arrayCompareFrameStatistics = new (FrameStatistic, FrameStatistic)[numOfComparePairs];
                            var arrayCompareImageSrcs = new (BitmapSource, BitmapSource)[numOfComparePairs];


                            if (GetStatisticFramesForReferenceMarkerFromReference != null && GetVisualizationImagesFromReference != null)
                            {
                                for (int i = 0; i < numOfComparePairs; i++)
                                {
                                    if (arrCompareModels[i].SelectedA != null)
                                    {
                                        var statistics = new MeasuringComponents.FrameStatistic[2];
                                        var arrayOfRefMarkerItemsLeftRightTmp = new Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem[2];

                                        // The marker type decides which slot is filled: slot 0 for
                                        // Left (Type0) and slot 1 for Right (Type1). The other slot is set to
                                        // null, so only one side is drawn and its image is read
                                        // from the same index.
                                        if (arrCompareModels[i].SelectedA.ReferenceMarkerType == ReferenceMarkerType.Type0)
                                        {
                                            // The A header uses sensor index 0 with the comparison
                                            // text flag true, which matches the reference record.
                                            // The B pass below uses false for the current record.
                                            arrayTableHeaderForComparision[i].Item1 = GetSensorTypeText(0, true) + " " + GetSensorSizeText(0, true) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(0, true);

                                            statistics[0] = await GetStatisticFramesForReferenceMarkerFromReference?.Invoke(this, arrCompareModels[i].SelectedA, isTaraSelectedInReferenceRecord_ReferenceMarker);
                                            statistics[1] = null;

                                            // A clone of the marker goes to the image renderer,
                                            // while the final pass hands the original markers to
                                            // the page builder.
                                            arrayOfRefMarkerItemsLeftRightTmp[0] = arrCompareModels[i].SelectedA.TypedClone();
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = null;

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarkerFromReference != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarkerFromReference(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            // A new FrameStatistic built from the returned one and
                                            // a Clone of the image are stored, so the pair keeps
                                            // its own objects after the loop moves on.
                                            arrayCompareFrameStatistics[i].Item1 = new MeasuringComponents.FrameStatistic(statistics[0]);
                                            arrayCompareImageSrcs[i].Item1 = imgs[0].Clone();
                                        }
                                        else if (arrCompareModels[i].SelectedA.ReferenceMarkerType == ReferenceMarkerType.Type1)
                                        {
                                            arrayTableHeaderForComparision[i].Item1 = GetSensorTypeText(1, true) + " " + GetSensorSizeText(1, true) + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(1, true);

                                            statistics[0] = null;
                                            statistics[1] = await GetStatisticFramesForReferenceMarkerFromReference?.Invoke(this, arrCompareModels[i].SelectedA, isTaraSelectedInReferenceRecord_ReferenceMarker);

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = null;
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = arrCompareModels[i].SelectedA.TypedClone();

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarkerFromReference != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarkerFromReference(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item1 = new MeasuringComponents.FrameStatistic(statistics[1]);
                                            arrayCompareImageSrcs[i].Item1 = imgs[1].Clone();
                                        }
                                    }
                                }
                            }

                            // Marker B is evaluated against the current record with the current
                            // record's tara flag; the side handling is the same as in the A pass.
                            if (GetStatisticFramesForReferenceMarker != null && GetVisualizationImages != null)
                            {
                                for (int i = 0; i < numOfComparePairs; i++)
                                {
                                    if (arrCompareModels[i].SelectedB != null)
                                    {
                                        var statistics = new MeasuringComponents.FrameStatistic[2];
                                        var arrayOfRefMarkerItemsLeftRightTmp = new Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem[2];

                                        if (arrCompareModels[i].SelectedB.ReferenceMarkerType == ReferenceMarkerType.Type0)
                                        {
                                            arrayTableHeaderForComparision[i].Item2 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(0, false);

                                            statistics[0] = await GetStatisticFramesForReferenceMarker?.Invoke(this, arrCompareModels[i].SelectedB, isTaraSelectedInCurrentRecord_ReferenceMarker);
                                            statistics[1] = null;

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = arrCompareModels[i].SelectedB.TypedClone();
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = null;

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarker != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item2 = new MeasuringComponents.FrameStatistic( statistics[0]);
                                            arrayCompareImageSrcs[i].Item2 = imgs[0].Clone();
                                        }
                                        else if (arrCompareModels[i].SelectedB.ReferenceMarkerType == ReferenceMarkerType.Type1)
                                        {
                                            arrayTableHeaderForComparision[i].Item2 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(1, false);

                                            statistics[0] = null;
                                            statistics[1] = await GetStatisticFramesForReferenceMarker?.Invoke(this, arrCompareModels[i].SelectedB, isTaraSelectedInCurrentRecord_ReferenceMarker);

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = null;
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = arrCompareModels[i].SelectedB.TypedClone();

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarker != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item2 = new MeasuringComponents.FrameStatistic(statistics[1]);
                                            arrayCompareImageSrcs[i].Item2 = imgs[1].Clone();
                                        }
                                    }

                                }
                            }


                            // Counts the pages actually built, and that count becomes
                            // NumOfComparePairs. Page ids use the pair index, so gaps can occur.
                            // For example, with three pairs where pair 1 has no B, the pages are
                            // "ComparisionRefMarker#0" and "#2", and NumOfComparePairs is 2.
                            int nRet = 0;
                            for (int i = 0; i < numOfComparePairs; i++)
                            {
                                if (arrCompareModels[i].SelectedA != null && arrCompareModels[i].SelectedB != null)
                                {
                                    var arrayOfRefMarkerItemsLeftRightTmp = new Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem[2];
                                    var compareFrameStatistics = new FrameStatistic[2];
                                    var compareImageSrcs = new BitmapSource[2];

                                    arrayOfRefMarkerItemsLeftRightTmp[0] = arrCompareModels[i].SelectedA;
                                    arrayOfRefMarkerItemsLeftRightTmp[1] = arrCompareModels[i].SelectedB;

                                    compareFrameStatistics[0] = arrayCompareFrameStatistics[i].Item1;
                                    compareFrameStatistics[1] = arrayCompareFrameStatistics[i].Item2;

                                    compareImageSrcs[0] = arrayCompareImageSrcs[i].Item1;
                                    compareImageSrcs[1] = arrayCompareImageSrcs[i].Item2;

                                    // The comparison table headers are overwritten before every
                                    // page call, replacing the values set from the sensor loop.
                                    // After the loop they hold the headers of the last pair that
                                    // reached this point.
                                    TableHeaderLeftForComparision = arrayTableHeaderForComparision[i].Item1;
                                    TableHeaderRightForComparision = arrayTableHeaderForComparision[i].Item2;

                                    if (CreateReferenceMarkerComparisionPage("ComparisionRefMarker#" + i.ToString(), GetPluginStringResource("PDFReportHeadlineText_ComparisionRefMarker"), ref arrayOfRefMarkerItemsLeftRightTmp, ref compareFrameStatistics, ref compareImageSrcs))
                                    {
                                        nRet++;
                                    }
                                }
                            }

                            this.SetDynJsVariable("NumOfComparePairs", nRet);
                        }

                    }
                }
                else
                {
                    // Without comparison mode, both markers of a pair are evaluated against the
                    // current record. The same three-pass layout fills Item1 from A and Item2 from
                    // B.
                    if (PDFSettings.ReferenceMarkerCheckBoxIsChecked)
                    {
                        Talmevio.AppConstructionKit.AppControls.CompareModel[] arrCompareModels = null;

                        if (GetCompareModels != null)
                        {
                            arrCompareModels = await GetCompareModels(this);
                        }

                        if (arrCompareModels != null)
                        {

                            // Despite its name, this variable holds the current record's tara
                            // flag, and both passes below use it.
                            bool isTaraSelectedInReferenceRecord_ReferenceMarker = IsTaraSelected;

                            var numOfComparePairs = arrCompareModels.Length;

                            var arrayTableHeaderForComparision = new (string, string)[numOfComparePairs];

                            var arrayCompareFrameStatistics = new (FrameStatistic, FrameStatistic)[numOfComparePairs];
                            var arrayCompareImageSrcs = new (BitmapSource, BitmapSource)[numOfComparePairs];


                            if (GetStatisticFramesForReferenceMarker != null && GetVisualizationImages != null)
                            {
                                for (int i = 0; i < numOfComparePairs; i++)
                                {
                                    if (arrCompareModels[i].SelectedA != null)
                                    {
                                        var statistics = new MeasuringComponents.FrameStatistic[2];
                                        var arrayOfRefMarkerItemsLeftRightTmp = new Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem[2];

                                        if (arrCompareModels[i].SelectedA.ReferenceMarkerType == ReferenceMarkerType.Type0)
                                        {
                                            // The header goes to whichever sensor, index 0 first
                                            // and then 1, is defined on the side the marker type
                                            // stands for. If neither matches, the header stays
                                            // null.
                                            if (CurrentRecordData != null && CurrentRecordData.DeviceSetInfo != null)
                                            {
                                                if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0) == HorizontalPosition.Left)
                                                {
                                                    arrayTableHeaderForComparision[i].Item1 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(0, false);
                                                }
                                                else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1) == HorizontalPosition.Left)
                                                {
                                                    arrayTableHeaderForComparision[i].Item1 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(1, false);
                                                }
                                                                    
                                            }

                                            statistics[0] = await GetStatisticFramesForReferenceMarker?.Invoke(this, arrCompareModels[i].SelectedA, isTaraSelectedInReferenceRecord_ReferenceMarker);
                                            statistics[1] = null;

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = arrCompareModels[i].SelectedA.TypedClone();
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = null;

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarker != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item1 = new MeasuringComponents.FrameStatistic(statistics[0]);
                                            arrayCompareImageSrcs[i].Item1 = imgs[0].Clone();
                                        }
                                        else if (arrCompareModels[i].SelectedA.ReferenceMarkerType == ReferenceMarkerType.Type1)
                                        {
                                            // A Type1 marker looks for the sensor on the right
                                            // side, checking index 0 before index 1.
                                            if (CurrentRecordData != null && CurrentRecordData.DeviceSetInfo != null)
                                            {
                                                if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0) == HorizontalPosition.Right)
                                                {
                                                    arrayTableHeaderForComparision[i].Item1 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(0, false);
                                                }
                                                else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1) == HorizontalPosition.Right)
                                                {
                                                    arrayTableHeaderForComparision[i].Item1 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(1, false);
                                                }

                                            }

                                            statistics[0] = null;
                                            statistics[1] = await GetStatisticFramesForReferenceMarker?.Invoke(this, arrCompareModels[i].SelectedA, isTaraSelectedInReferenceRecord_ReferenceMarker);

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = null;
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = arrCompareModels[i].SelectedA.TypedClone();

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarker != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item1 = new MeasuringComponents.FrameStatistic(statistics[1]);
                                            arrayCompareImageSrcs[i].Item1 = imgs[1].Clone();
                                        }
                                    }
                                }
                            }

                            // The B pass matches the A pass in this branch and writes Item2. Its
                            // table header is also looked up by side.
                            if (GetStatisticFramesForReferenceMarker != null && GetVisualizationImages != null)
                            {
                                for (int i = 0; i < numOfComparePairs; i++)
                                {
                                    if (arrCompareModels[i].SelectedB != null)
                                    {
                                        var statistics = new MeasuringComponents.FrameStatistic[2];
                                        var arrayOfRefMarkerItemsLeftRightTmp = new Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem[2];

                                        if (arrCompareModels[i].SelectedB.ReferenceMarkerType == ReferenceMarkerType.Type0)
                                        {
                                            if (CurrentRecordData != null && CurrentRecordData.DeviceSetInfo != null)
                                            {
                                                if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0) == HorizontalPosition.Left)
                                                {
                                                    arrayTableHeaderForComparision[i].Item2 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(0, false);
                                                }
                                                else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1) == HorizontalPosition.Left)
                                                {
                                                    arrayTableHeaderForComparision[i].Item2 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(1, false);
                                                }

                                            }

                                            statistics[0] = await GetStatisticFramesForReferenceMarker?.Invoke(this, arrCompareModels[i].SelectedB, isTaraSelectedInReferenceRecord_ReferenceMarker);
                                            statistics[1] = null;

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = arrCompareModels[i].SelectedB.TypedClone();
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = null;

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarker != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item2 = new MeasuringComponents.FrameStatistic(statistics[0]);
                                            arrayCompareImageSrcs[i].Item2 = imgs[0].Clone();
                                        }
                                        else if (arrCompareModels[i].SelectedB.ReferenceMarkerType == ReferenceMarkerType.Type1)
                                        {
                                            if (CurrentRecordData != null && CurrentRecordData.DeviceSetInfo != null)
                                            {
                                                if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0) == HorizontalPosition.Right)
                                                {
                                                    arrayTableHeaderForComparision[i].Item2 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(0, false);
                                                }
                                                else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1) == HorizontalPosition.Right)
                                                {
                                                    arrayTableHeaderForComparision[i].Item2 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + System.Environment.NewLine + GetSensorSerialNumberText(1, false);
                                                }

                                            }
                                            statistics[0] = null;
                                            statistics[1] = await GetStatisticFramesForReferenceMarker?.Invoke(this, arrCompareModels[i].SelectedB, isTaraSelectedInReferenceRecord_ReferenceMarker);

                                            arrayOfRefMarkerItemsLeftRightTmp[0] = null;
                                            arrayOfRefMarkerItemsLeftRightTmp[1] = arrCompareModels[i].SelectedB.TypedClone();

                                            BitmapSource[] imgs = null;

                                            if (GetVisualizationImagesWithReferenceMarker != null)
                                            {
                                                imgs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref statistics), arrayOfRefMarkerItemsLeftRightTmp);
                                            }

                                            arrayCompareFrameStatistics[i].Item2 = new MeasuringComponents.FrameStatistic(statistics[1]);
                                            arrayCompareImageSrcs[i].Item2 = imgs[1].Clone();
                                        }
                                    }
                                }
                            }


                            // Builds one page for each pair with both markers and counts the
                            // builds that return true, as in the comparison-mode branch.
                            int nRet = 0;
                            for (int i = 0; i < numOfComparePairs; i++)
                            {
                                if (arrCompareModels[i].SelectedA != null && arrCompareModels[i].SelectedB != null)
                                {
                                    var arrayOfRefMarkerItemsLeftRightTmp = new Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem[2];
                                    var compareFrameStatistics = new FrameStatistic[2];
                                    var compareImageSrcs = new BitmapSource[2];

                                    arrayOfRefMarkerItemsLeftRightTmp[0] = arrCompareModels[i].SelectedA;
                                    arrayOfRefMarkerItemsLeftRightTmp[1] = arrCompareModels[i].SelectedB;

                                    compareFrameStatistics[0] = arrayCompareFrameStatistics[i].Item1;
                                    compareFrameStatistics[1] = arrayCompareFrameStatistics[i].Item2;

                                    compareImageSrcs[0] = arrayCompareImageSrcs[i].Item1;
                                    compareImageSrcs[1] = arrayCompareImageSrcs[i].Item2;

                                    TableHeaderLeftForComparision = arrayTableHeaderForComparision[i].Item1;
                                    TableHeaderRightForComparision = arrayTableHeaderForComparision[i].Item2;

                                    if (CreateReferenceMarkerComparisionPage("ComparisionRefMarker#" + i.ToString(), GetPluginStringResource("PDFReportHeadlineText_ComparisionRefMarker"), 
                                        ref arrayOfRefMarkerItemsLeftRightTmp, ref compareFrameStatistics, ref compareImageSrcs))
                                    {
                                        nRet++;
                                    }
                                }

                            }

                            this.SetDynJsVariable("NumOfComparePairs", nRet);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the steps above ends the method here. Pages already sent to
                // the web view stay in place, and the caller gets false.
                await Logger.LogExceptionAsync("SetHtmlContent() failed!", e);

                return false;
            }
            finally
            {
                // Runs after both the success path and the exception path, so the wait screen
                // shown at the start is always hidden.
                await PluginHideWaitScreen?.Invoke(this, false);
            }

            return true;
        }

    }


}
