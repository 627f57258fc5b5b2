/*
 * Handles the device-side file work and the live sensor updates of the measurement page, as one
 * part of the partial Measurement class. The device's file list is read as JSON, filtered down to
 * record files and bound to the record grid. Selected files are then downloaded or imported one at
 * a time, after a dialog reports how many of them are already cached in the SQLite store. Loading
 * settings builds the configuration object and fills the inclusion-control panel according to the
 * application ident. Frames decoded from the live connection pass through UpdateSensorValues into
 * the live data stream, which also watches the record file size while recording. Most methods need
 * VisupressAppInterface, m_SensorFileTransfer and m_SeatMatConfig to be set first;
 * LoadAnalyseAndFilterSettings is what sets m_SeatMatConfig.
 */
using FtdiCommunication;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    [Guid("BD3BD9A5-E41D-4FCA-8D47-8A678B2A1F48")]
    public partial class Measurement : SeatMatPageBase, ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin,
        ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin,
        ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin,
        ISupportRecordDataComparisionPlugin
    {

        SensorConnectionStatus m_CurrentConnectionStatus = new SensorConnectionStatus();

        DownloadDataFileReadyStateCtrl m_DownloadDataDialog = null;
        Microsoft.Win32.OpenFileDialog m_DownloadDataAfterConnectedDialog = null;
        int m_CountOfUploadedFilesCopyBtnAvailable = 0;
        bool m_bZeroIdxIsDefChecked = false;
        public bool m_bUseAbsoluteTimeStamps = true;
        /// <summary>
        /// Together with m_bUseAbsoluteTimeStamps, this flag is class state that other parts of the
        /// partial class read; nothing in these methods changes it.
        /// </summary>
        bool m_bUseLastTimeStampSetting = false;

        /// <summary>
        /// Starts false and is not changed by any method here.
        /// </summary>
        bool m_bIsCountOfSensorLinesProgramaticallySet = false;

        #region //-- plugin functions  -----------------------------------------

        /// <summary>
        /// Host application interface. It defaults to null, and the download, import, settings and
        /// live-update paths dereference it without a check, so the host must assign it before
        /// calling any of them.
        /// </summary>
        public IVisuPressAppInterface VisupressAppInterface { get; set; } = null;

        #endregion //-- plugin functions  -----------------------------------------


        /// <summary>
        /// Tears down in a fixed order: live data first, then the connection's event handlers, then
        /// the connection itself. Closing the events before the connection keeps handlers from
        /// firing during shutdown. The result is true whenever no exception escapes, whether or not
        /// a connection existed.
        /// </summary>
        private async Task<bool> CleanupOnClose()
        {
            await CloseLiveData();

            if (IsSeatMatConnectionEstablished() == true)
            {
                await CloseSeatMatConnectionEvents();
                await CloseSeatMatConnection();
            }

            return true;
        }

        /// <summary>
        /// Fills FlagMarkerCanvas with one marker per sensor/flag pair, plus a single reference
        /// marker. For example, 2 sensors with 3 flags each give 6 regular markers and 1 reference,
        /// so 7 children. The canvas is never cleared first, so each further call adds another full
        /// set.
        /// </summary>
        void InitFlagMarker()
        {
            //-- add flag marker to canvas  ---------------------------
            for (int nSensor = 0; nSensor < Constants.NUMBER_OF_SENSORS; nSensor++)
            {
                for (int nFlag = 0; nFlag < Constants.NUMBER_OF_FLAGS; nFlag++)
                {
                    FlagMarker Flag = new FlagMarker();
                    Flag.SensorConfigurationIndex = nSensor;
                    Flag.Flag = nFlag;
                    Flag.IsReference = false;

                    FlagMarkerCanvas.Children.Add(Flag);
                }
            }

            //-- add reference flag marker to canvas  ---------------------------
       
            FlagMarker RefFlag = new FlagMarker();
            // The reference marker is pinned to sensor index 0 and flag 0, and IsReference tells
            // it apart from the regular marker with the same indices.
            RefFlag.SensorConfigurationIndex = 0;
            RefFlag.Flag = 0;
            RefFlag.IsReference = true;

            FlagMarkerCanvas.Children.Add(RefFlag);
        }

        /// <summary>
        /// Repositions every FlagMarker on the canvas from the current rotation angle.
        /// bShowFlagMarker is not read. Any exception is logged rather than passed to the caller.
        /// </summary>
        async Task SwitchFlagMarkerVisibility(bool bShowFlagMarker)
        {
            try
            {
                if (FlagMarkerCanvas != null)
                {
                    // Convert Utils.GetCurrentRotationAngle() (which return Angle for y-Axis rotateing) to z-Axis (+90?)
                    double currAngle = Utils.GetCurrentRotationAngle() + 90;

                    // The angle is offset by 90 twice before it reaches the markers. With a
                    // rotation angle of 0, currAngle is 90 and each marker receives 180. ToList
                    // takes a snapshot of the children, so the canvas can change while the markers
                    // are updated.
                    FlagMarkerCanvas.Children.OfType<FlagMarker>().ToList().ForEach(fm => { fm.UpdateRotatedCanvasPosition(currAngle + 90); });
                }
            }
            catch (Exception e)
            {
                await Logging.Logger.LogExceptionAsync("SwitchFlagMarkerVisibility(...) failed unexpected!", e);
            }
        }

        /// <summary>
        /// Reads the device's file list for filePath, rebuilds the record lists and counters, and
        /// restores the grid selection. It returns true on success. Any exception is logged, the
        /// progress bar is reset, and the result is false.
        /// </summary>
        async Task<bool> GetFileListFromDevice(string filePath)
        {
            try
            {
                // file extensions
                string strRecordFileExt = ".prsr";
                string strInfoFileExt = ".info";
                string strTaraInfoFileExt = ".prtr";

                // clear old cached data
                m_lstSeatMatFiles.Clear();
                m_lstFilteredSeatMatFiles.Clear();

                // update actual file list
                GetFileListProgressCtrl.SetProgress(0);
                // Reads the list file from the device folder into a string, reporting progress
                // through ShowReadFilePercent. The list is then deserialized with the shared
                // logger JSON options.
                string strFileList = await m_SensorFileTransfer.ReadFileFromDevice(filePath, System.IO.Path.Combine(filePath, fileListInfoFileName), 512, 1200, ShowReadFilePercent);

                // get file content
                FileListInfo fileListInfo = JsonSerializer.Deserialize<FileListInfo>(strFileList, VisuPress.Logging.Logger.JsonSerializerOptions);

                // check filter result
                if ((m_bUseFilterForTxFiles == true) && (string.IsNullOrEmpty(m_strFilterExpressionForTxFiles) == false))
                {
                    // Only entries of type "fil" whose extension is ".prsr" count as records. Both
                    // tests ignore case, so "REC1.PRSR" is kept.
                    m_lstSeatMatFiles.AddRange(fileListInfo.FileList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase))
                                                                    .Where(x => System.IO.Path.GetExtension(x.Name).Equals(strRecordFileExt, StringComparison.OrdinalIgnoreCase)));

                    // The wildcard is matched against the device path, not the bare name. filePath
                    // "/data/" with "rec1.prsr" becomes "/data/rec1.prsr" because trailing slashes
                    // are trimmed before "/" is added.
                    m_lstFilteredSeatMatFiles.AddRange(m_lstSeatMatFiles.Where(x => (filePath.TrimEnd(new char[] { '/', '\\' }) + "/" + x.Name).MatchWildCardString(m_strFilterExpressionForTxFiles)));

                    // "D1" prints the count with at least one digit, so an empty result still
                    // shows "0".
                    CustomControlNumberOfRecordsShowFilterdText.Text = m_lstFilteredSeatMatFiles.Count.ToString("D1");
                }
                else
                {
                    // Without an active filter, the same record selection is repeated and every
                    // record passes the "*" pattern, so the filtered list equals the full list.
                    m_lstSeatMatFiles.AddRange(fileListInfo.FileList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase))
                                                                    .Where(x => System.IO.Path.GetExtension(x.Name).Equals(strRecordFileExt, StringComparison.OrdinalIgnoreCase)));

                    m_lstFilteredSeatMatFiles.AddRange(m_lstSeatMatFiles.Where(x => (filePath.TrimEnd(new char[] { '/', '\\' }) + "/" + x.Name).MatchWildCardString("*")));

                    CustomControlNumberOfRecordsShowFilterdText.Text = "All";
                }

                // The total counter always shows all record files, whichever branch ran above.
                CustomControlNumberOfRecordsCompleteText.Text = m_lstSeatMatFiles.Count.ToString("D1");

                // The statistic page, when one is attached, receives the unfiltered record count.
                if (null != m_StaticticPageInterface)
                {
                    m_StaticticPageInterface.SetRecordCount(m_lstSeatMatFiles.Count);
                }

                // tara
                if (m_SeatMatConfig.GetDeviceType() == DeviceType.MEASURING_DEVICE)
                {
                    // Tara files are collected only for the measuring device type. They are "fil"
                    // entries with the ".prtr" extension, compared without regard to case.
                    m_lstTaraFiles.AddRange(fileListInfo.FileList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase))
                                                                 .Where(x => System.IO.Path.GetExtension(x.Name).Equals(strTaraInfoFileExt, StringComparison.OrdinalIgnoreCase)));

                    if (m_lstTaraFiles.Count > 0)
                    {
                        CustomControlIsCurrentTaraAvailable.Visibility = Visibility.Visible;
                        CustomControlIsCurrentTaraAvailable.Text = LanguageManager.Instance["Res.Measurement.TaraFilesAreAvailable"].ToString();
                    }
                    else
                    {
                        CustomControlIsCurrentTaraAvailable.Visibility = Visibility.Collapsed;
                        CustomControlIsCurrentTaraAvailable.Text = LanguageManager.Instance["Res.Measurement.NoTaraAvailable"].ToString();

                        // If no key is named "SwitchTaraButton", FirstOrDefault yields a default
                        // pair whose Value is false, so the toolbar handler is not called. When
                        // the tara button is active but no tara files exist, the button press is
                        // replayed through AnalyseToolbarButtonPressed.
                        if (m_AnalyseToolBarButtons.Where(x => x.Key?.Name == "SwitchTaraButton").FirstOrDefault().Value == true)
                        {
                            await AnalyseToolbarButtonPressed(Tara);
                        }
                    }
                }

                // cache currently displayes file:
                SeatMatFile CurrentDataRecordFile = m_lstSeatMatFiles.Where(x => (filePath.TrimEnd(new char[] { '/', '\\' }) + "/" + x.Name).Equals(CurrentDataRecord?.RecordFilename, StringComparison.OrdinalIgnoreCase) == true).FirstOrDefault();

                ((DataGrid)CustomControlOpenRecordedDataTreeViewII.ItemsSourceDataGridNoConfigLoadCtrl).ItemsSource = m_lstFilteredSeatMatFiles;
                // The open record is found by rebuilding each device path the same way as the
                // filter and comparing it, ignoring case, with CurrentDataRecord.RecordFilename.
                // With no match, or no open record, SelectedIndex -1 leaves the grid with nothing
                // selected.
                if (CurrentDataRecordFile != null)
                {
                    ((DataGrid)CustomControlOpenRecordedDataTreeViewII.ItemsSourceDataGridNoConfigLoadCtrl).SelectedItems.Add(CurrentDataRecordFile);
                }
                else
                {
                    ((DataGrid)CustomControlOpenRecordedDataTreeViewII.ItemsSourceDataGridNoConfigLoadCtrl).SelectedIndex = -1;
                }

                await GetFileListProgressCtrl.SetProgressAsync(0);

                return true;
            }
            catch (Exception e)
            {
                await Logging.Logger.LogExceptionAsync("GetFileListFromDevice(...) failed unexpected!", e);
            }

            await GetFileListProgressCtrl.SetProgressAsync(0);

            return false;
        }

        /// <summary>
        /// Downloads the given device files in order, after the user confirms in a dialog. It
        /// returns false for an empty list or a cancelled dialog, and true once the loop has run,
        /// even if single files failed. Those failures are reported as a warning instead.
        /// </summary>
        async Task<bool> DownloadFilesAsync(List<SeatMatFile> fileList)
        {
            if (fileList.Count == 0)
            {
                return false;
            }

            m_bDownloadAllCanceled = false;

            // Builds full device paths only for ".prsr" entries, so that the SQLite cache can be
            // asked which records it already holds. Other file types are left out of the dialog
            // counts.
            var recFilenames = fileList.Where(x => System.IO.Path.GetExtension(x.Name).Equals(".prsr", StringComparison.OrdinalIgnoreCase) == true).Select(x => m_txtFilePath.TrimEnd(new char[] { '/', '\\' }) + "/" + x.Name).ToList();
            var pdrInfos = SqliteCacheUtils.GetPressureDataRecordInfosCore(recFilenames);

            // The two counts split the record paths by whether the cache holds a matching
            // RecordFilename, ignoring case. For example, 3 record paths with 1 cached give 2 to
            // download and 1 already in the database. A duplicated path is counted once per
            // occurrence.
            int nNumberOfDataRecordsToBeDownloaded = recFilenames.Where(recFilename => pdrInfos.Any(x => x.RecordFilename.Equals(recFilename, StringComparison.OrdinalIgnoreCase) == true) == false).Count();
            int nNumberOfDataRecordsAlreadyInDb = recFilenames.Where(recFilename => pdrInfos.Any(x => x.RecordFilename.Equals(recFilename, StringComparison.OrdinalIgnoreCase) == true) == true).Count();
            DownloadDialog dlgDownloadInfo = new DownloadDialog(nNumberOfDataRecordsToBeDownloaded, nNumberOfDataRecordsAlreadyInDb);
            dlgDownloadInfo.Owner = VisupressAppInterface.VisuPressMainWindow;
            dlgDownloadInfo.ShowDialog();

            if(dlgDownloadInfo.DialogResult == false)
            {
                return false;
            }

            VisupressAppInterface.AppendInfoMessage("Download data started", "SeatmatApplication");
            // The details box stays disabled for the whole download and is enabled again at the
            // end. This keeps record edits out while files are being written.
            DataRecordDetailsBox.IsEnabled = false;

            // Stores the start time of the download in the host's reference time base, in a field
            // shared with the rest of the class.
            m_CurrentItsDownloadBegin = VisupressAppInterface.GetCurrentItsUtcRefNow();

            bool bResAll = true;

            // download all data ...
            for (int i = 0; i < fileList.Count; i++)
            {
                // The index is kept in a field, and each pass reads its entry from
                // m_lstDownloadFiles through that field. That list and fileList therefore have to
                // line up index for index.
                m_CurrentDownloadFileIndex = i;

                // Each file runs through the process button's RunAsync and is awaited before the
                // next index is set. The lambda therefore always sees the index for its own pass.
                await m_btnProcessDownloadFilesEx.RunAsync(new Func<Task>(async () =>
                {
                    // System files take their own download path. Every other entry is handled as a
                    // pressure record, and only a record that fails sets the overall result to
                    // false.
                    if (m_lstDownloadFiles[m_CurrentDownloadFileIndex] is SeatMatSystemFile)
                    {
                        await DownloadSystemFile(m_lstDownloadFiles[m_CurrentDownloadFileIndex]);
                    }
                    else
                    {
                        // Reset before each record download, so the warning check after the loop
                        // sees only the choice made for the last record.
                        UserChoiceOpenJustDownloadedFile = false;
                        // note: after downloadFile(), m_ActualSeatMatDataRecord might be already set ...
                        if (await DownloadRecordData(m_lstDownloadFiles[m_CurrentDownloadFileIndex]) == false)
                        {
                            bResAll = false;
                        }
                    }
                }));
            }

            // A cancel warning is shown only if the user did not choose to open a just-downloaded
            // file. Otherwise, and when there was no cancel, a general warning appears if any
            // record failed.
            if (m_bDownloadAllCanceled == true)
            {
                if (UserChoiceOpenJustDownloadedFile == false)
                {
                    await VisupressAppInterface.VisuPressMainWindow.ShowWarning_Generic("Download all data canceled by user");
                }
            }
            else
            {
                if(bResAll == false)
                {
                    await VisupressAppInterface.VisuPressMainWindow.ShowWarning_Generic("One or more files could not be downloaded. Backup all files before new connection");
                }
            }

            // Clears the app's earlier "SeatmatApplication" info messages before posting the
            // finished note.
            VisupressAppInterface.FreeAppInfoMessage("SeatmatApplication");
            VisupressAppInterface.AppendInfoMessage("Download data finished", "SeatmatApplication");
            DataRecordDetailsBox.IsEnabled = true;

            return true;
        }


        /// <summary>
        /// Imports local files with the same confirm-and-count dialog used for downloads. File
        /// names here are already full paths, so they are looked up in the cache as they are. It
        /// returns false for an empty list or a cancelled dialog, and true otherwise.
        /// </summary>
        private async Task<bool> ImportFilesAsync(List<DeviceFileInfo> fileList)
        {
            if (fileList.Count == 0)
            {
                return false;
            }

            m_bDownloadAllCanceled = false;
           
            var recFilenames = fileList.Where(x => System.IO.Path.GetExtension(x.FileName).Equals(".prsr", StringComparison.OrdinalIgnoreCase) == true).Select(x => x.FileName).ToList();
            var pdrInfos = SqliteCacheUtils.GetPressureDataRecordInfosCore(recFilenames);

            int nNumberOfDataRecordsToBeProcessed = recFilenames.Where(recFilename => pdrInfos.Any(x => x.RecordFilename.Equals(recFilename, StringComparison.OrdinalIgnoreCase) == true) == false).Count();
            int nNumberOfDataRecordsAlreadyInDb = recFilenames.Where(recFilename => pdrInfos.Any(x => x.RecordFilename.Equals(recFilename, StringComparison.OrdinalIgnoreCase) == true) == true).Count();
            DownloadDialog dlgDownloadInfo = new DownloadDialog(nNumberOfDataRecordsToBeProcessed, nNumberOfDataRecordsAlreadyInDb);
            dlgDownloadInfo.Owner = VisupressAppInterface.VisuPressMainWindow;
            // The shared download dialog is relabelled with the localized "Read" text for the
            // button and the title. It is centred on the main window and kept out of the taskbar.
            dlgDownloadInfo.DownloadButton.Content = GetStringKey("Res.StD.DownloadButton.Content.Read");
            dlgDownloadInfo.Title = GetStringKey("Res.StD.DownloadButton.Content.Read");
            dlgDownloadInfo.ShowInTaskbar = false;
            dlgDownloadInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlgDownloadInfo.ShowDialog();

            if (dlgDownloadInfo.DialogResult == false)
            {
                return false;
            }

            VisupressAppInterface.AppendInfoMessage("Import data started", "SeatmatApplication");
            DataRecordDetailsBox.IsEnabled = false;
            // The whole import loop runs inside one RunAsync call, unlike the download loop, which
            // calls RunAsync once per file. The test signals mark the start and end of processing
            // for a test harness, if the main window has one.
            await m_btnProcessImportFiles.RunAsync(new Func<Task>(async () =>
            {
                VisupressAppInterface?.VisuPressMainWindow?.Test?.SignalData(TestSignal.ImportFilesProcessingBegin_Signal);

                // remember original device object ...
                DeviceType Backup_SeatMatConfig_DeviceType = m_SeatMatConfig.GetDeviceType();

                // import all data ...
                for (int i = 0; i < fileList.Count; i++)
                {
                    // The shared index field is updated here too, so state read elsewhere sees the
                    // file currently being imported.
                    m_CurrentDownloadFileIndex = i;

                    UserChoiceOpenJustDownloadedFile = false;
                    
                    // note: after downloadFile(), m_ActualSeatMatDataRecord might be already set ...
                    if (await ImportRecordData(fileList[m_CurrentDownloadFileIndex]) == false)
                    {
                        // A failed import stops the loop unless ImportRecordData set
                        // UserChoiceOpenJustDownloadedFile. In that case the loop moves on to the
                        // next file.
                        if (UserChoiceOpenJustDownloadedFile == false)
                        {
                            break;
                        }
                    }
                }

                VisupressAppInterface?.VisuPressMainWindow?.Test?.SignalData(TestSignal.ImportFilesProcessingFinnish_Signal);
            }));

            VisupressAppInterface.FreeAppInfoMessage("SeatmatApplication");
            VisupressAppInterface.AppendInfoMessage("Import data finished", "SeatmatApplication");
            DataRecordDetailsBox.IsEnabled = true;

            return true;
        }


        /// <summary>
        /// Creates the configuration object for the named app setting, sets the device type from
        /// the application ident, syncs the stored sensor configurations, and rebuilds the
        /// inclusion-control panel.
        /// </summary>
        async Task LoadAnalyseAndFilterSettings(string strSeatMatAppSettingObjName, bool bForceLoadAppSettingFromFile)
        {
            //-- load direction filter file settings  ---------------------
            SeatMatConfigClass2.LastLoadedAppName = strSeatMatAppSettingObjName;

            // LastLoadedAppName is assigned before the configuration object is created.
            // bForceLoadAppSettingFromFile and the folder name are passed through unchanged.
            m_SeatMatConfig = SeatMatConfigClass2.CreateConfigObject(VisupressAppInterface.ConfigFolderName, strSeatMatAppSettingObjName, bForceLoadAppSettingFromFile, null);

            // The two ident checks run one after the other. An ident that contains both "measure"
            // and "seatmat" ends up as SEATMAT_DEVICE, because that check runs second. An ident
            // with neither keeps whatever type CreateConfigObject produced.
            if (VisupressAppInterface.ApplicationIdent.Contains("measure", StringComparison.OrdinalIgnoreCase))
            {
                m_SeatMatConfig.SetDeviceType(DeviceType.MEASURING_DEVICE);
            }

            if (VisupressAppInterface.ApplicationIdent.Contains("seatmat", StringComparison.OrdinalIgnoreCase))
            {
                m_SeatMatConfig.SetDeviceType(DeviceType.SEATMAT_DEVICE);
            }


            // Stale configurations are cleaned out of the global config before the remaining ones
            // are read back. Reading first could load entries that the cleanup then removes.
            m_SeatMatConfig.CleanLostSeatMatConfigurationsInGlobalConfig(); // after creation of this object, it should be ok that all objects are cleared ...

            // Loads the sensor configurations held in the global config into the configuration
            // object.
            m_SeatMatConfig.ReadSeatMatConfigurationsFromGlobalConfig();

            //-- clear m_ConfigInclusionControl ------------------------------------------
            m_ConfigInclusionControl.ConfigListPanel.Children.Clear();

            //-- now fill it with new controls
            if (null != m_SeatMatConfig)
            {
                // The panel is cleared before refilling, so repeated calls do not stack controls.
                // The six foot-region controls are always added for sensor index 0. Then exactly
                // one of the ident branches adds its group: the first ident match wins, and the
                // single matrix control is the fallback.
                GlobalConfig Config = m_SeatMatConfig.GetGlobalConfig();

                AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.HALLUX_CONFIG, Config.HalluxSensorConfigIdent, GetCurrentHalluxConfigOfSensor(0)));
                AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.TOE_CONFIG, Config.ToeSensorConfigIdent, GetCurrentToeConfigOfSensor(0)));
                AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.BALL_CONFIG, Config.BallSensorConfigIdent, GetCurrentBallConfigOfSensor(0)));
                AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.METATARSE_CONFIG, Config.MetatarseSensorConfigIdent, GetCurrentMetatarseConfigOfSensor(0)));
                AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.HEEL_CONFIG, Config.HeelSensorConfigIdent, GetCurrentHeelConfigOfSensor(0)));
                AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.CALCITOT_CONFIG, Config.CalciToeSensorConfigIdent, GetCurrentCalciToeConfigOfSensor(0)));
                if (VisupressAppInterface.ApplicationIdent.Contains("100PlusEx", StringComparison.OrdinalIgnoreCase) || VisupressAppInterface.ApplicationIdent.Contains("100PlusL10Ex", StringComparison.OrdinalIgnoreCase))
                {
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.ARTERIAL_CONFIG, Config.ArterialSensorConfigIdent, GetCurrentArterialConfigOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.VENOUS_CONFIG, Config.VenousSensorConfigIdent, GetCurrentVenousConfigOfSensor()));
                }
                else if(VisupressAppInterface.ApplicationIdent.Contains("Incontinence", StringComparison.OrdinalIgnoreCase) || VisupressAppInterface.ApplicationIdent.Contains("33 cm", StringComparison.OrdinalIgnoreCase))
                {
                    ConfigInclusionControl Ctrl = new ConfigInclusionControl(SensorConfigurationType.ANOVAGINAL_CONFIG, Config.AnovaginalSensorConfigIdent, GetCurrentAnovaginalConfigOfSensor());
                    // The anovaginal slider is enabled only when its config ident has at least one
                    // element, so an empty ident gives a control that cannot be adjusted.
                    Ctrl.EnableSlider(Config.AnovaginalSensorConfigIdent.Length >= 1);
                    AddConfigInclusionControl(Ctrl);
                }
                else if (VisupressAppInterface.ApplicationIdent.Contains("Fall", StringComparison.OrdinalIgnoreCase))
                {
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.ACCELEROMETER_X_CONFIG, Config.AccelerometerXSensorConfigIdent, GetCurrentAccelerometerXConfigOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.ACCELEROMETER_Y_CONFIG, Config.AccelerometerYSensorConfigIdent, GetCurrentAccelerometerYConfigOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.ACCELEROMETER_Z_CONFIG, Config.AccelerometerZSensorConfigIdent, GetCurrentAccelerometerZConfigOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.GYROMETER_X_CONFIG, Config.GyrometerXSensorConfigIdent, GetCurrentGyrometerXConfigOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.GYROMETER_Y_CONFIG, Config.GyrometerYSensorConfigIdent, GetCurrentGyrometerYConfigOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.GYROMETER_Z_CONFIG, Config.GyrometerZSensorConfigIdent, GetCurrentGyrometerZConfigOfSensor()));
                }
                else if ((VisupressAppInterface.ApplicationIdent.Contains("Ergosit", StringComparison.OrdinalIgnoreCase)) || (VisupressAppInterface.ApplicationIdent.Contains("Ergosit Dynamic", StringComparison.OrdinalIgnoreCase))
                        || (VisupressAppInterface.ApplicationIdent.Contains("Ergosit Static", StringComparison.OrdinalIgnoreCase)) || (VisupressAppInterface.ApplicationIdent.Contains("Orange-Medical", StringComparison.OrdinalIgnoreCase)))
                {
                    // Any ident containing "Ergosit", case-insensitive, reaches this branch. It
                    // adds ten matrix controls and six IMU controls in fixed order.
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG, Config.MatrixSensorConfigIdent, GetCurrentMatrixOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG1, Config.MatrixSensorConfigIdent1, GetCurrentMatrix1OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG2, Config.MatrixSensorConfigIdent2, GetCurrentMatrix2OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG3, Config.MatrixSensorConfigIdent3, GetCurrentMatrix3OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG4, Config.MatrixSensorConfigIdent4, GetCurrentMatrix4OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG5, Config.MatrixSensorConfigIdent5, GetCurrentMatrix5OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG6, Config.MatrixSensorConfigIdent6, GetCurrentMatrix6OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG7, Config.MatrixSensorConfigIdent7, GetCurrentMatrix7OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG8, Config.MatrixSensorConfigIdent8, GetCurrentMatrix8OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG9, Config.MatrixSensorConfigIdent9, GetCurrentMatrix9OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.IMU_CONFIG, Config.IMUSensorConfigIdent, GetCurrentIMUOfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.IMU_CONFIG1, Config.IMUSensorConfigIdent1, GetCurrentIMU1OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.IMU_CONFIG2, Config.IMUSensorConfigIdent2, GetCurrentIMU2OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.IMU_CONFIG3, Config.IMUSensorConfigIdent3, GetCurrentIMU3OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.IMU_CONFIG4, Config.IMUSensorConfigIdent4, GetCurrentIMU4OfSensor()));
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.IMU_CONFIG5, Config.IMUSensorConfigIdent5, GetCurrentIMU5OfSensor()));                    
                }
                else
                {
                    // Fallback for idents that match none of the branches above: a single matrix
                    // inclusion control.
                    AddConfigInclusionControl(new ConfigInclusionControl(SensorConfigurationType.MATRIX_CONFIG, Config.MatrixSensorConfigIdent, GetCurrentMatrixOfSensor()));
                }
            }
        }


        #region //-- Download functions  ---------------------------------------

        /// <summary>
        /// Forwards to the file transfer object and returns its success flag unchanged.
        /// </summary>
        async Task<bool> DownloadPlantarDataFile(string downloadPath, string downloadFile, PercentProgressCallbackEx ShowProgressCallback = null)
        {
            return await m_SensorFileTransfer.DownloadPlantarDataFile(downloadPath, downloadFile, ShowProgressCallback);
        }
    

        /// <summary>
        /// Forwards to the file transfer object with false fixed for its fourth argument. The
        /// result is whatever path or text the transfer layer returns.
        /// </summary>
        async Task<string> DownloadPlantarDataFileAsXml(string downloadPath, string downloadFile, PercentProgressCallbackEx ShowProgressCallback = null, bool bDownloadToTmpFile = false)
        {
            return await m_SensorFileTransfer.DownloadPlantarDataFileAsXml(downloadPath, downloadFile, ShowProgressCallback, false, bDownloadToTmpFile);
        }


        /// <summary>
        /// Loads a record's sensor data from the device into seatMatDataRecord. A SeatMat app in
        /// local processing mode parses only the plantar file. Every other case downloads four XML
        /// files in a fixed order: plantar, raw matrix, raw IMU and raw accelerometer. Each one is
        /// loaded into the record before the next download starts.
        /// </summary>
        async Task DownloadRawDataAsBuffer(SeatMatDataRecord seatMatDataRecord)
        { 
            if((m_SeatMatConfig.EditDataRecordType == MeasuringComponents.SeatMatDataRecord.DataRecordType.DataRecordProcessingLocally) && VisupressAppInterface.ApplicationIdent.Contains("SeatMat", StringComparison.OrdinalIgnoreCase))
            {
                // Parsing only, without the XML step, is used only when both the local-processing
                // record type and a "SeatMat" ident hold.
                var PressureSensorDataFile = await m_SensorFileTransfer.DownloadPlantarDataFileParsingOnly(seatMatDataRecord.SeatMatFile.FilePath, seatMatDataRecord.SeatMatFile.Name);
                _ = await seatMatDataRecord.InitializePressureDataRecordWithOriginalSensorConfigurationAsync(PressureSensorDataFile); // this will catch exceptions itself and deliver them by return value
            }
            else
            {
                var PressureSensorDataFile = await m_SensorFileTransfer.DownloadPlantarDataFileAsXml(seatMatDataRecord.SeatMatFile.FilePath, seatMatDataRecord.SeatMatFile.Name);
                _ = await seatMatDataRecord.InitializePressureDataRecordWithOriginalSensorConfigurationAsync(PressureSensorDataFile); // this will catch exceptions itself and deliver them by return value

                var RawMatrixDataFile = await m_SensorFileTransfer.DownloadRawMatrixDataFileAsXml(seatMatDataRecord.SeatMatFile.FilePath, seatMatDataRecord.SeatMatFile.Name);
                await seatMatDataRecord.InitializeRawMatrixDataRecordWithOriginalSensorConfigurationAsync(RawMatrixDataFile); // this will catch exceptions itself and deliver them by return value

                var RawIMUDataFile = await m_SensorFileTransfer.DownloadRawIMUDataFileAsXml(seatMatDataRecord.SeatMatFile.FilePath, seatMatDataRecord.SeatMatFile.Name);
                await seatMatDataRecord.InitializeRawIMUDataRecordWithOriginalSensorConfigurationAsync(RawIMUDataFile); // this will catch exceptions itself and deliver them by return value

                var RawAccelerometerDataFile = await m_SensorFileTransfer.DownloadRawAccelerometerDataFileAsXml(seatMatDataRecord.SeatMatFile.FilePath, seatMatDataRecord.SeatMatFile.Name);
                await seatMatDataRecord.InitializeRawGeneralAccelerometerDataRecordWithOriginalSensorConfigurationAsync(RawAccelerometerDataFile); // this will catch exceptions itself and deliver them by return value
            }
        }


        /// <summary>
        /// attention parent application must return true if filename contains device Sensor Data files (to not be deleted..)
        /// </summary>
        public async Task<List<string>> DeleteAllInfoXmlFilesInCache(PercentProgressCallbackEx ShowProgressCallback = null)
        {
            // The delete button is disabled while the cache is scanned, so it cannot be pressed
            // again during the scan. It is enabled again after the transfer layer returns the list
            // of deleted file names, and that list is passed on to the caller.
            m_btnBtnDeleteXmlFilesInCache.IsEnabled = false;
             var deletedFullXmlFilenamesToBeProcessed = await m_SensorFileTransfer.DeleteAllInfoXmlFilesInCache(ShowProgressCallback);
            m_btnBtnDeleteXmlFilesInCache.IsEnabled = true;
            return deletedFullXmlFilenamesToBeProcessed;
        }

        #endregion //-- Download functions  ---------------------------------------


        #region //-- heat map functions  ---------------------------------------


        /// <summary>
        /// Renders one stored pressure frame as a heat-map JPEG. The sensor values come from
        /// strPressureDataFrameFileToProcess, and the image goes to strExportFilename, which
        /// File.Create overwrites if it exists. bShowPressureFieldSizeLikeSensorExpanded decides
        /// whether the sensor area is drawn.
        /// </summary>
        async Task SaveHeatMapFrameToExplicitFile(string strPressureDataFrameFileToProcess, string strExportFilename, bool bShowPressureFieldSizeLikeSensorExpanded = true)
        {
            float[] afSensorValuesRAW = Utils.LoadPressureDataFromFile(strPressureDataFrameFileToProcess);

            // A missing or empty array ends the export early.
            if (afSensorValuesRAW == null || afSensorValuesRAW.Length == 0)
            {
                return;
            }

            // A temporary record with an empty name, a new device and empty patient data gives the
            // frame the owner it needs. The frame index is 0, and nothing of this record is kept.
            PressureDataFrame pdf = new PressureDataFrame(new SeatMatDataRecord("", new DeviceClass(), new PatientData("")), 0);
            pdf.SetSensorValues(afSensorValuesRAW, false);

            var hmi = new HeatMapImageControl(true, false, false, false);
            hmi.ShowSensorArea = bShowPressureFieldSizeLikeSensorExpanded;
            hmi.SetFrameData(pdf, pdf.SeatMatDataRecord, false);
            // The image must be generated before hmi.Image is read below.
            await hmi.GenerateImageAsync();

            bool bUseMyOwnSaveFileDialog = true;

            if (true == bUseMyOwnSaveFileDialog)
            {
                // The rendered image is wrapped in a single BitmapFrame and written as the only
                // frame of a JPEG encoder.
                System.Windows.Media.Imaging.BitmapFrame bmp = System.Windows.Media.Imaging.BitmapFrame.Create(hmi.Image);

                if (null != bmp)
                {
                    System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                    
                    encoder.Frames.Add(bmp);
                    using (var memStream = System.IO.File.Create(strExportFilename))
                    {
                        encoder.Save(memStream);
                    }
                }
            }

        }


        #endregion //-- heat map functions  ---------------------------------------

        // attention SaveLiveDataAfterRemarkChange() is overridden in SeatmatStandard ...
        async Task UpdateSensorValues(SensorConnectionStatus ConnectionStatus)
        {
            try
            {
                // Each update is written to the transfer log: whether plantar data arrived and how
                // many plantar arrays were decoded.
                await m_SensorFileTransfer.WriteToLogAsync(String.Format("DecodedApplicationFrame: Has one plantar array-value:[{0}]! fsrsensors: and has {1}", ConnectionStatus.DisplayIsPlantarDataAvailable, ConnectionStatus.DecodedApplicationFrame.PlantarSensorValues.Length));

                // New frames are appended only when the decoded frame carries plantar data. Before
                // that, the stored configuration for sensor 0 is compared with the one reported by
                // the sensor, and a mismatch triggers a configuration update read from the sensor.
                if (ConnectionStatus.DisplayIsPlantarDataAvailable == true)
                {
                    //-- change and save config if needed  --------------
                    SensorsConfiguration2 ConfigOfSensor = m_SeatMatConfig.GetSensorsConfigurationOfSensor(0);
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("GetHash: ConfigOfSensor:[{0}]!", ConfigOfSensor.GetHash()));
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("GetHash: CurrentSensorConfigFromSensor:[{0}]!", ConnectionStatus.DecodedApplicationFrame.CurrentSensorConfigFromSensor.GetHash()));

                    if (ConfigOfSensor.IsEqualTo(ConnectionStatus.DecodedApplicationFrame.CurrentSensorConfigFromSensor) == false)
                    {
                        // parse direct from sensor
                        await SeatMatOperation.UpdateConfiguration(true);
                    }

                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("DecodedApplicationFrame: LiveData.CurrentDataFrame:[excluded]!"));
                    
                    // The frame count is capped by both the plantar array length and
                    // NumberOfRawFrames. With 5 arrays and 3 raw frames, 3 frames are added. Each
                    // frame gets its raw data together with the same IMU values.
                    for (int nFrame = 0; (nFrame < ConnectionStatus.DecodedApplicationFrame.PlantarSensorValues.Length) && (nFrame < ConnectionStatus.DecodedApplicationFrame.NumberOfRawFrames); nFrame++)
                    {
                        LiveData.LiveDataStream.AddFrame(ConnectionStatus.DecodedApplicationFrame.PlantarSensorValues[nFrame], SeatMatLogic.MAX_PRESS_CELLS_R2020, 0, ConnectionStatus.DecodedApplicationFrame.CurrentSensorConfigFromSensor, 75.0F, 0, ConnectionStatus.DecodedApplicationFrame.SensorActivityStatus, ConnectionStatus.DecodedApplicationFrame.IsFrameSqueezed);
                        LiveData.LiveDataStream.AddRawFramesAndIMU(ConnectionStatus.DecodedApplicationFrame.RawFrames[nFrame],  ConnectionStatus.DecodedApplicationFrame.RawIMUValues);
                    }
                }

                // The remark set is cloned under the current frame's read lock, so the live stream
                // holds its own copy. If there is no current record, no lock is taken, and the
                // matching exit on 557 is skipped as well.
                CurrentDataRecord?.CurrentDataFrame?.Lock.EnterReadLock();
                {
                    if (IsSeatMatConnectionEstablished() == true)
                    { 
                        LiveData.LiveDataStream.SetCurrentRemarks(m_SeatMatSetupRef.GetCurrentRemarkCollection().Clone());
                    }
                }
                CurrentDataRecord?.CurrentDataFrame?.Lock.ExitReadLock();

                var startIdx = 0;

                // The first pass always runs. It shows NextFrame, then jumps NextFrame to the last
                // stored frame. Further passes run only while NextFrame stays below
                // NumberOfRawFrames. With NextFrame 4, 10 stored frames and 3 raw frames, frame 4
                // is shown, NextFrame becomes 9 and the loop stops. With 2 stored frames and 3 raw
                // frames, frames 0, 1 and 2 are shown.
                while(startIdx == 0 || (LiveData.LiveDataStream.NextFrame < ConnectionStatus.DecodedApplicationFrame.NumberOfRawFrames))
                {
                    // save new decoded data to live data record
                    LiveData.SetPressureDataFrame(LiveData.LiveDataStream.NextFrame);

                    LiveData.LiveDataStream.NextFrame = LiveData.LiveDataStream.NextFrame + 1;

                    if (startIdx == 0)
                    {
                        LiveData.LiveDataStream.NextFrame = Math.Max(0, LiveData.LiveDataStream.NumberOfFrames - 1);
                    }

                    startIdx++;
                }

                // Derived values are recomputed only after the pressure frames have been set
                // above, so they are based on the new data.
                LiveData.GenerateDerivedData();

                //-- determine if live data has value on plantar sensors  ---------
                if (LiveData?.LiveDataStream?.NumberOfFrames > 0)
                {
                    var cpi = ((PressureDataFrame)LiveData.LiveDataStream.CurrentDataFrame)?.CenterOfPressureInformation;
                }

                ContourList contourManager = new ContourList();

                //-- handle Main Data Display  ------------------------
                if (m_MainPageDisplayType == MainPageDisplayType.MAINPAGEDISPLAY_FRAME)
                {
                    // The frame-display branch logs the first sensor value, the sum, the maximum
                    // and the centre-of-pressure coordinates of the current live frame.
                    PressureDataFrame pressureDataFrame = LiveData.GetLivePressureDataFrame(LiveData.LiveDFrame);
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("pressureDataFrame.GetPlantarSensorValue(0):[{0}]!", pressureDataFrame.GetPlantarSensorValue(0)));
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("pressureDataFrame.GetPlantarSensorValuesSum():[{0}]!", pressureDataFrame.GetPlantarSensorValuesSum()));
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("pressureDataFrame.GetMaximumOfPlantarPressure():[{0}]!", pressureDataFrame.GetMaximumOfPlantarPressure()));
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("pressureDataFrame.CenterOfPressureInformation.CenterOfPressure_M_x_mm:[{0}]!", pressureDataFrame.CenterOfPressureInformation.CenterOfPressure_M_x_mm));
                    await m_SensorFileTransfer.WriteToLogAsync(String.Format("pressureDataFrame.CenterOfPressureInformation.CenterOfPressure_M_y_mm:[{0}]!", pressureDataFrame.CenterOfPressureInformation.CenterOfPressure_M_y_mm));

                    {
                        double dAngle = Utils.GetCurrentRotationAngle();
                    }
                }

                //-- copy heat map data for recording operation  ------------------------------------
                if ((IsSeatMatConnectionEstablished() == true))
                {
                    // The file-size check applies only to a SeatMat app in local processing mode
                    // with an open connection.
                    if ((m_SeatMatConfig.EditDataRecordType == MeasuringComponents.SeatMatDataRecord.DataRecordType.DataRecordProcessingLocally) && VisupressAppInterface.ApplicationIdent.Contains("SeatMat", StringComparison.OrdinalIgnoreCase))
                    {
                        //-- check actual file-size on device  -------------
                        await m_SensorFileTransfer.WriteToLogAsync(String.Format("LiveData.LiveDataStream.DataPacketStreamComplete:[{0}]!", LiveData.LiveDataStream.DataPacketStreamComplete));

                        // Once frames exist or the packet stream is complete, the step counter is
                        // reset, and recording stops when NumberOfDataFileBytes reaches
                        // THRESHOLD_RECORD_FILE_SIZE. Until then, each update adds the last logged
                        // packet count to the step counter.
                        if ((LiveData.LiveDataStream.NumberOfFrames > 0) || (true == LiveData.LiveDataStream.DataPacketStreamComplete))
                        {
                            m_CurrentDataFrameRecordingSteps = 0;

                            await m_SensorFileTransfer.WriteToLogAsync(String.Format("LiveData.LiveDataStream.DataPacketStreamComplete(2):[{0}]!", LiveData.LiveDataStream.DataPacketStreamComplete));

                            uint nFileSize = LiveData.LiveDataStream.NumberOfDataFileBytes;
                            await m_SensorFileTransfer.WriteToLogAsync(String.Format("(UInt32)LiveData.LiveDataStream.NumberOfDataFileBytes:[{0}]!", nFileSize));
                            if (nFileSize >= Constants.THRESHOLD_RECORD_FILE_SIZE)
                            {
                                await StopRecording();
                            }
                        }
                        else
                        {
                            m_CurrentDataFrameRecordingSteps += (int)m_nLastLoggedRecordingPacketCount;

                            await m_SensorFileTransfer.WriteToLogAsync(String.Format("m_CurrentDataFrameRecordingSteps(2):[{0}]- m_nLastLoggedRecordingPacketCount:[{1}]!", m_CurrentDataFrameRecordingSteps, m_nLastLoggedRecordingPacketCount));
                            await m_SensorFileTransfer.WriteToLogAsync(String.Format("LiveData.LiveDataStream.DataPacketStreamComplete(3):[{0}]!", LiveData.LiveDataStream.DataPacketStreamComplete));
                        }

                        //-- determine file size ---------------------------
                        if (LiveData.LiveDataStream.NumberOfDataFileBytes > 0)
                        {
                            // The frame count is stored only when the data file has bytes. The
                            // else branch above uses this value on later updates.
                            m_nLastLoggedRecordingPacketCount = (UInt32)LiveData.LiveDataStream.NumberOfFrames;
                        }
                    }
                }


                //-- update Recording Duration  ---------------------
                UpdateRecordingDurationDisplayBinding();

            }// end: try
            catch (Exception e)
            {
                await Logging.Logger.LogExceptionAsync("UpdateSensorValues(...) failed unexpected!", e);
            }
        }


        /// <summary>
        /// BVN-351, BVN-3325 (Change on connection)
        /// </summary>
        /// <returns></returns>
        async Task<bool> CheckSensorConfiguration(SensorConnectionStatus ConnectionStatus)
        {
            //-- change and save config if needed  --------------
            SensorsConfiguration2 ConfigOfSensor = m_SeatMatConfig.GetSensorsConfigurationOfSensor(0);
            // Both configuration hashes go to the transfer log before the comparison, so a
            // mismatch can be traced later.
            await m_SensorFileTransfer.WriteToLogAsync(String.Format("GetHash: ConfigOfSensor:[{0}]!", ConfigOfSensor.GetHash()));
            await m_SensorFileTransfer.WriteToLogAsync(String.Format("GetHash: CurrentSensorConfigFromSensor:[{0}]!", ConnectionStatus.DecodedApplicationFrame.CurrentSensorConfigFromSensor.GetHash()));

            // Returns true only when the configuration of sensor 0 differed from the sensor's own
            // and the update was run. It returns false when they are equal.
            if (ConfigOfSensor.IsEqualTo(ConnectionStatus.DecodedApplicationFrame.CurrentSensorConfigFromSensor) == false)
            {
                await SeatMatOperation.UpdateConfiguration(true);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Public wrapper so that code outside the class can read the private connection check.
        /// </summary>
        public bool TestisSeatMatConnectionEstablished()
        {
            return IsSeatMatConnectionEstablished();
        }
    }
}
