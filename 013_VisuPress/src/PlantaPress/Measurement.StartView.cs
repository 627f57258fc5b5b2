/*
 * Drives the measurement start view: a list of records stored in the database, a list of records
 * held on the connected device, and the device connection screen shown beside them. InitStartView
 * shows the view, runs StartConnectionView to reconnect devices and then fills the database list
 * through LoadDBRecordList, while LoadDevRecordList fills the device list. Button handlers share
 * one busy flag, PlantaPress_IsAsyncStartViewBtnClickFinished, taken under AsyncStartViewBtnLock,
 * so only one start-view action runs at a time. Selection changes copy the list view's selection
 * into SelectedDBRecordItems or SelectedDevRecordItems, set which buttons are enabled and raise
 * change notifications for the singular or plural button labels.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using MasterDataComponents;
using MeasuringComponents;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    #region Page

    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles,
        ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin,
        ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin,
        ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Read from the application settings on every access; each visibility getter below returns
        /// its hidden state whenever this is false.
        /// </summary>
        public bool UseMeasurementStartView => VPResX.Settings.Default.UseMeasurementStartView;

        /// <summary>
        /// Visible only when the start view setting is on and the play control is showing, which is
        /// the case while a stored record is open.
        /// </summary>
        public Visibility CloseRecordButtonVisibility
        {
            get
            {
                if (UseMeasurementStartView == true && PlayControlVisibility == Visibility.Visible)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Needs the setting on and the start view page hidden, and then either the live control
        /// showing or no visualization mode at all. For example, the setting on, the start view
        /// collapsed and the mode None gives Visible.
        /// </summary>
        public Visibility CloseLiveViewButtonVisibility
        {
            get
            {
                if (UseMeasurementStartView == true && StartViewPage_Visibility != Visibility.Visible)
                    if (LiveControlVisibility == Visibility.Visible || (CurrentVisualizationMode == VisualizationMode.None && StartViewPage_Visibility != Visibility.Visible))
                        return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the button keeps its layout space while the start
        /// view covers the page.
        /// </summary>
        public Visibility MoreButtonVisibility
        {
            get
            {
                if (UseMeasurementStartView && StartViewPage_Visibility == Visibility.Visible)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns off the record and device buttons while the view is being rebuilt; the selection
        /// handlers below switch them back on to match the current selection.
        /// </summary>
        private void DisableStartViewButtons()
        {
            CmdCloseLiveViewButton_IsEnabled = false;
            OpenRecordButton.IsEnabled = false;
            DeleteRecordButton.IsEnabled = false;
            ExportRecordButton.IsEnabled = false;
            RemoveRecordButton.IsEnabled = false;
            DownloadRecordButton.IsEnabled = false;
            StartLiveViewButton.IsEnabled = false;
            RefreshDevRecordListButton.IsEnabled = false;
        }

        /// <summary>
        /// Cleared by InitStartView and set by LoadDevRecordList when its attempt ends, whether or
        /// not that attempt succeeded.
        /// </summary>
        public bool DeviceRecordsLoaded { get; set; }

        #region DB Records

        /// <summary>
        /// Sets up the start view: disables its buttons, prepares the connection screen, runs the
        /// connection sequence and then reloads the database record list. Passing true for
        /// bForceCompleteReconnect forwards a request for a full reconnect to StartConnectionView.
        /// </summary>
        private async Task<bool> InitStartView(bool bForceCompleteReconnect = false)
        {
            DisableStartViewButtons();
            // Clears the shared busy flag, so the button handlers guarded by AsyncStartViewBtnLock
            // accept clicks again after a re-initialisation.
            PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            StartViewConnectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
            StartViewConnectionScreen.RSSIFlag_Visibility = Visibility.Visible;
            StartViewConnectionScreen.SOCIFlag_Visibility = Visibility.Visible;

            // An instance running as the reference side of a comparison keeps the start view
            // collapsed. Every other instance shows it.
            if (VisuPressApp.IsComparisionModeRunning == true &&
                VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
            {
                StartViewPage_Visibility = Visibility.Collapsed;
            }
            else
            {
                StartViewPage_Visibility = Visibility.Visible;
            }

            // CloseLiveViewButtonVisibility depends on StartViewPage_Visibility, and nothing else
            // raises its change notification.
            NotifyPropertyChanged("CloseLiveViewButtonVisibility");

            // Marks the device list as not yet loaded until LoadDevRecordList completes.
            DeviceRecordsLoaded = false;

            // Starts the connection sequence on the application dispatcher, because
            // StartConnectionView touches UI elements such as DeviceSetLabel and the wait screens.
            await Helpers.CurrentAppDispatcher.InvokeAsync(async () =>
            {
                return await StartConnectionView(bForceCompleteReconnect);
            });

            // The database list is loaded after the connection step has been started, and the
            // headline is refreshed afterwards so it shows the current master data.
            await LoadDBRecordList();
            NotifyPropertyChanged("DBHeadlineText");

            return true;
        }

        /// <summary>
        /// Loads database records through InitRecordList using this view's wait screen, then takes
        /// the list that RecordSelectionInit returns. Because the DBRecordSelectionList setter
        /// replaces null with an empty list, the result in practice depends on bInitOk.
        /// </summary>
        private async Task<bool> LoadDBRecordList()
        {
            bool bInitOk = await InitRecordList(true, DBRecordListWaitScreen);
            // The cast assumes RecordSelectionInit returns a List of RecordInfo. Any other type
            // would throw here.
            DBRecordSelectionList = (List<RecordInfo>)RecordSelectionInit();

            return (bInitOk && (DBRecordSelectionList != null));
        }

        /// <summary>
        /// Fills the page resource format string with the current master data's display text, or
        /// with "???" when no master data is set.
        /// </summary>
        public string DBHeadlineText
        {
            get
            {
                if (CurrentMasterData != null)
                    return string.Format(GetPageStringResource("DBHeadlineText"), CurrentMasterData.MasterDataFullDisplayString);
                else
                    return string.Format(GetPageStringResource("DBHeadlineText"), "???");
            }
        }


        /// <summary>
        /// Opens one database record. It shows the wait screen, stops device connection work on a
        /// pool thread and cancels any running device file list read, then hands the record over on
        /// the dispatcher. It returns true once the hand-over has completed, false for a null
        /// record or when an exception was logged.
        /// </summary>
        private async Task<bool> OpenRecordAsync(RecordInfo selectedItem)
        {
            try
            {
                if (selectedItem != null)
                {
                    await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_LoadingRecord"));

                    // Stopping device operations runs off the UI thread so the wait screen stays
                    // responsive while the connection shuts down.
                    await Task.Run(() =>
                    {
                        VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                    });
                    // Cancels a device file list read that may still be running, so it does not
                    // keep going after the record view takes over.
                    m_ReadDeviceFileListCancellationTokenSource.Cancel();

                    // The start view is hidden on the dispatcher before the record is handed over,
                    // so the record view replaces it; the record has loaded when this returns.
                    await await Dispatcher.InvokeAsync(async () =>
                    {
                        StartViewPage_Visibility = Visibility.Collapsed;
                        return await RecordSelectionFinished(selectedItem, RecordSelectionScreenAction.Open);
                    });


                    // The bool from RecordSelectionFinished is not used here. Reaching this line
                    // alone yields true.
                    return true;

                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenSelectedRecordAsync() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Focuses the first list item on any left click. ContainerFromIndex gives null for an
        /// empty or not yet generated list, and the null-conditional call then does nothing.
        /// </summary>
        private void DBRecordListGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = DBRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
            item?.Focus();
        }

        /// <summary>
        /// True when the list view reports at least one selected item. A null SelectedItems
        /// collection counts as no selection.
        /// </summary>
        private bool IsAnyDBRecordSelected
        {
            get
            {
                if (DBRecordListView.SelectedItems == null)
                    return false;

                if (DBRecordListView.SelectedItems.Count == 0)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Return opens the record held by the focused list item. Ctrl+A toggles: when anything is
        /// already selected it clears the selection, otherwise it selects all rows.
        /// </summary>
        private async void DBRecordListView_KeyDownAsync(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if ((sender as ListViewItem).Content is RecordInfo SelectedRecord)
                    {
                        await OpenRecordAsync(SelectedRecord);
                        return;
                    }
                }
                else if (e.Key == Key.A)
                {
                    // Either Ctrl key counts. Keyboard.IsKeyDown reads the key state at the moment
                    // the A key arrives.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                        Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // Setting SelectedItem to null clears the whole multi-selection.
                        if (IsAnyDBRecordSelected)
                        {
                            DBRecordListView.SelectedItem = null;
                        }
                        else
                        {
                            DBRecordListView.SelectAll();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("DBRecordListView_KeyDownAsync() failed!", ex);
            }
        }

        /// <summary>
        /// Opens the record under the double-clicked list item, guarded by the shared busy flag.
        /// </summary>
        private async void ItemDoubleClickAsync(object sender, MouseButtonEventArgs e)
        {
            // Test and set of the busy flag happen under the lock, so a second click that arrives
            // while an action is still awaiting returns at once instead of starting a parallel
            // open.
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                if ((sender as ListViewItem).Content is RecordInfo SelectedRecord)
                {
                    await OpenRecordAsync(SelectedRecord);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ItemDoubleClickAsync() failed!", ex);
            }
            finally
            {
                // Releasing the flag in finally keeps the start view usable even when opening the
                // record throws.
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Opens the single selected record. The button is enabled only when exactly one row is
        /// selected, as set in DBRecordListUpdateButtonEnabledState.
        /// </summary>
        private async void OpenRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                // With several rows selected, SelectedItem is the first selected row.
                if (DBRecordListView.SelectedItem != null)
                {
                    RecordInfo SelectedRecord = DBRecordListView.SelectedItem as RecordInfo;
                    await OpenRecordAsync(SelectedRecord);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }

        }

        /// <summary>
        /// Starts a comparison when exactly two database records are selected. Any other count
        /// leaves the click without effect apart from taking and releasing the busy flag.
        /// </summary>
        private async void CompareRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                // Checks the list view's own selection, while the records passed on come from
                // SelectedDBRecordItems, the copy kept by DBRecordListUpdateSelection.
                if ((DBRecordListView.SelectedItems != null) && (DBRecordListView.SelectedItems.Count == 2))
                {
                    //2 Records sind selektiert
                    m_ReadDeviceFileListCancellationTokenSource.Cancel();
                    await CompareRecordsAsync(SelectedDBRecordItems);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Converts both records to their core form, registers the comparison with the newer record
        /// first, then opens that newer record in this instance. It returns false unless exactly
        /// two records are given or when an exception was logged.
        /// </summary>
        private async Task<bool> CompareRecordsAsync(List<RecordInfo> selectedItems)
        {
            try
            {
                if ((selectedItems != null) && (selectedItems.Count == 2))
                {
                    await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_LoadingRecord"));

                    // The comparison is flagged as starting before the record conversions and the
                    // StartComparision call.
                    VisuPressApp.IsComparisionModeStarting = true;

                    RecordInfoCore recInfoCoreA = await RecordInfo.ToCore(selectedItems[0]);
                    RecordInfoCore recInfoCoreB = await RecordInfo.ToCore(selectedItems[1]);

                    // Orders the two records by OriginalTimeStamp. For example, A stamped 100 and
                    // B stamped 200 gives StartComparision(id, B, A) and opens B. When both stamps
                    // are equal, the else branch treats A as the newer one.
                    if (recInfoCoreA.OriginalTimeStamp.Value < recInfoCoreB.OriginalTimeStamp.Value)
                    {
                        //Record A old
                        VisuPressApp.StartComparision(CurrentMasterData.Id, recInfoCoreB, recInfoCoreA);
                        // OpenRecordAsync takes a RecordInfo, so the core form is converted back
                        // before the record is opened.
                        RecordInfo recInfoB = await RecordInfo.FromCore(recInfoCoreB);
                        await OpenRecordAsync(recInfoB);
                    }
                    else
                    {
                        //Record A new
                        VisuPressApp.StartComparision(CurrentMasterData.Id, recInfoCoreA, recInfoCoreB);
                        RecordInfo recInfoA = await RecordInfo.FromCore(recInfoCoreA);
                        await OpenRecordAsync(recInfoA);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenSelectedRecordAsync() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Uses the plural resource when more than one database record is selected, the singular
        /// one otherwise.
        /// </summary>
        public string DeleteRecordButtonLabel
        {
            get
            {
                if ((DBRecordListView.SelectedItems != null) &&
                    (DBRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("DeleteRecordsButtonLabel");

                return GetPageStringResource("DeleteRecordButtonLabel");
            }
        }

        public string DeleteRecordButtonTooltip
        {
            get
            {
                if ((DBRecordSelectionList != null) &&
                    (DBRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("DeleteRecordsButtonTooltip");

                return GetPageStringResource("DeleteRecordButtonTooltip");
            }
        }

        /// <summary>
        /// Deletes the selected database records and then reloads the list, both on the dispatcher,
        /// under the shared busy flag.
        /// </summary>
        private async void DeleteRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }

            try
            {
                await await Dispatcher.InvokeAsync(async () =>
                {
                    // Points RecordListWaitScreenCtrl at this view's wait screen before
                    // RecordSelectionFinished runs the delete.
                    RecordListWaitScreenCtrl = DBRecordListWaitScreen;

                    await RecordSelectionFinished(SelectedDBRecordItems, RecordSelectionScreenAction.Delete);


                    // Reloading right after the delete keeps the list from showing rows that no
                    // longer exist.
                    await LoadDBRecordList();

                });
            }
            catch (Exception ex)
            {
                Logger.LogException("DeleteRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        public string ExportRecordButtonLabel
        {
            get
            {
                if ((DBRecordListView.SelectedItems != null) &&
                    (DBRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("ExportRecordsButtonLabel");

                return GetPageStringResource("ExportRecordButtonLabel");
            }
        }

        public string ExportRecordButtonTooltip
        {
            get
            {
                if ((DBRecordListView.SelectedItems != null) &&
                (DBRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("ExportRecordsButtonTooltip");

                return GetPageStringResource("ExportRecordButtonTooltip");
            }
        }


        /// <summary>
        /// Exports every selected database record. The check on SelectedItem only makes sure that
        /// at least one row is selected.
        /// </summary>
        private async void ExportRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                if (DBRecordListView.SelectedItem != null)
                {
                    await await Dispatcher.InvokeAsync(async () =>
                    {
                        // Keeps the start view visible during the export, unlike opening a record,
                        // which collapses it.
                        StartViewPage_Visibility = Visibility.Visible;
                        await RecordSelectionFinished(SelectedDBRecordItems, RecordSelectionScreenAction.Export);
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ExportRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }


        /// <summary>
        /// Reloads the database record list under the shared busy flag, so a refresh cannot overlap
        /// another start-view action.
        /// </summary>
        private async void RefreshDBRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await LoadDBRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("RefreshDBRecordListButton_Click() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Holds the copy of the database list view's selection that DBRecordListUpdateSelection
        /// refills on every selection change.
        /// </summary>
        public List<RecordInfo> SelectedDBRecordItems
        {
            get
            {
                return m_lstSelectedDBRecordItems;
            }

            set
            {
                m_lstSelectedDBRecordItems = value;
                base.NotifyPropertyChanged("SelectedDBRecordItems");
            }
        }

        /// <summary>
        /// Setting null stores an empty list instead, so code that reads this after a set can
        /// enumerate it without a null check. Both list notifications are raised so bindings to
        /// either form refresh.
        /// </summary>
        public List<RecordInfo> DBRecordSelectionList
        {
            get
            {
                return m_lstDBRecordSelection;
            }

            set
            {
                // Null is replaced here by an empty list.
                if (value != null)
                    m_lstDBRecordSelection = value;
                else
                    m_lstDBRecordSelection = new List<RecordInfo>();

                base.NotifyPropertyChanged("DBRecordSelectionList");
                NotifyPropertyChanged("ObservableDBRecordSelectionList");

            }
        }

        /// <summary>
        /// Builds a new ObservableCollection from the stored list on every read. Changes made to a
        /// returned collection do not reach the underlying list.
        /// </summary>
        public ObservableCollection<RecordInfo> ObservableDBRecordSelectionList
        {
            get
            {
                return new ObservableCollection<RecordInfo>(m_lstDBRecordSelection);
            }
        }


        /// <summary>
        /// Clears the selection whenever the list's visibility changes in either direction, so an
        /// old selection is not shown again when the view returns.
        /// </summary>
        private void DBRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DBRecordListView.SelectedItem != null)
            {
                DBRecordListView.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Refreshes the selection copy first, because the button state and the label getters read
        /// the current selection.
        /// </summary>
        private void DBRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DBRecordListUpdateSelection();
            DBRecordListUpdateButtonEnabledState();
            // The label and tooltip getters depend on the selection count, and they are only
            // re-read when these notifications are raised.
            NotifyPropertyChanged("DeleteRecordButtonLabel");
            NotifyPropertyChanged("DeleteRecordButtonTooltip");
            NotifyPropertyChanged("ExportRecordButtonLabel");
            NotifyPropertyChanged("ExportRecordButtonTooltip");
        }

        /// <summary>
        /// Enables buttons by selection count. With 0, all four are off. With 1, Open, Delete and
        /// Export are on. With 2, everything except Open is on. With 3 or more, Delete and Export
        /// are on, while Open and Compare are off.
        /// </summary>
        public void DBRecordListUpdateButtonEnabledState()
        {
            if ((DBRecordListView.SelectedItems == null) || (DBRecordListView.SelectedItems.Count == 0))
            {
                OpenRecordButton.IsEnabled = false;
                DeleteRecordButton.IsEnabled = false;
                ExportRecordButton.IsEnabled = false;
                CompareRecordButton.IsEnabled = false;
            }
            else if ((DBRecordListView.SelectedItems.Count == 1))
            {
                OpenRecordButton.IsEnabled = true;
                DeleteRecordButton.IsEnabled = true;
                ExportRecordButton.IsEnabled = true;
                CompareRecordButton.IsEnabled = false;
            }
            else if ((DBRecordListView.SelectedItems.Count > 1))
            {
                OpenRecordButton.IsEnabled = false;
                DeleteRecordButton.IsEnabled = true;
                ExportRecordButton.IsEnabled = true;

                if ((DBRecordListView.SelectedItems.Count == 2))
                {
                    CompareRecordButton.IsEnabled = true;
                }
                else
                {
                    CompareRecordButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds SelectedDBRecordItems in place from the list view's SelectedItems. Items that
        /// are not RecordInfo are added as null by the as cast.
        /// </summary>
        public void DBRecordListUpdateSelection()
        {
            SelectedDBRecordItems.Clear();

            foreach (var item in DBRecordListView.SelectedItems)
            {
                SelectedDBRecordItems.Add(item as RecordInfo);
            }
        }

        /// <summary>
        /// Stops device connection operations and then forces a complete reconnect. This handler
        /// does not take the shared busy flag.
        /// </summary>
        private async void RefreshConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();

                await StartConnectionView(true);
            }
            catch (Exception ex)
            {
                Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
            }
        }
        /// <summary>
        /// Reconnects devices when the page is in live mode, or in any other mode except None when
        /// restoring the previous connection session fails. Before connecting it resets the
        /// visualization, the client connection infos and both shared device connections, then runs
        /// the combined connection screen.
        /// </summary>
        private async Task<bool> StartConnectionView(bool bForceCompleteReconnect = false)
        {
            try
            {
                // UpdateLayout applies the hidden state of the label at once, before the awaited
                // connection work starts.
                DeviceSetLabel.Visibility = Visibility.Hidden;
                DeviceSetLabel.UpdateLayout();

                // Short-circuit order matters here: in live mode no session restore is tried, and
                // with mode None the block is skipped entirely.
                if ((CurrentVisualizationMode == VisualizationMode.Live) ||
                    ((CurrentVisualizationMode != VisualizationMode.None) && await TryRestoreConnectionSession(false) == false))
                {
                    try
                    {
                        await ShowElementWaitScreen(ConnectionViewWaitScreen, GetPageStringResource("WaitScreenMsg_Connecting"));

                        // The visualization and IMU data are reset on the application dispatcher,
                        // because they are tied to UI state.
                        await Application.Current?.Dispatcher?.Invoke(async () =>
                        {
                            await ResetCompleteVisualization();
                            ResetIMUData();
                        });

                        // Connection state is cleared both for this page's clients and for the
                        // clients on the connection manager.
                        ResetClientsConnectionInfos();
                        ConnectionManager.Connection.Clients.ResetConnectionStateInfos();

                        // The seat mat and setup connection managers each release their shared
                        // device before ConnectDevices connects again.
                        VisuPressApp.SeatMat_ConnectionManager.DisconnectSharedDevice();
                        VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();
                    }
                    catch (Exception ex)
                    {
                        await Logger.LogExceptionAsync("StartConnectionView(): resetting connections failed!", ex);
                    }
                    finally
                    {
                        HideElementWaitScreen(ConnectionViewWaitScreen);
                    }

                    // Removing the handler before adding it keeps only one subscription, however
                    // often this method runs.
                    StartViewConnectionScreen.OnConnectionStageChanged -= StartViewConnectionScreen_OnConnectionStageChanged;
                    StartViewConnectionScreen.OnConnectionStageChanged += StartViewConnectionScreen_OnConnectionStageChanged;

                    // The bForceCompleteReconnect flag is passed on, so ConnectDevices decides
                    // between a full and a partial reconnect.
                    await VisuPressMainWindow.ConnectDevices(StartViewConnectionScreen, ConnectionScreenType.Combined, bForceCompleteReconnect);
                }
            }
            catch (Exception ex)
            {
                HideElementWaitScreen(ConnectionViewWaitScreen);
                await Logger.LogExceptionAsync("StartConnectionView() failed!", ex);
            }
            finally
            {
                // Runs on every path, including when no reconnect was needed or the attempt threw.
                ReConnectDialogIsOpen = false;
            }

            return false;
        }

        /// <summary>
        /// The plural resource needs a device list, a non-null selection and more than one selected
        /// device record. Any other case falls back to the singular text.
        /// </summary>
        public string DownloadRecordButtonLabel
        {
            get
            {
                if ((DevRecordSelectionList != null) && (DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("DownloadDevRecordsButtonLabel");

                return GetPageStringResource("DownloadDevRecordButtonLabel");
            }
        }

        public string DownloadRecordButtonTooltip
        {
            get
            {
                if ((DevRecordSelectionList != null) && (DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("DownloadDevRecordsButtonTooltip");

                return GetPageStringResource("DownloadDevRecordButtonTooltip");
            }
        }


        public string RemoveRecordButtonLabel
        {
            get
            {
                if ((DevRecordSelectionList != null) && (DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("RemoveDevRecordsButtonLabel");

                return GetPageStringResource("RemoveDevRecordButtonLabel");
            }
        }

        public string RemoveRecordButtonTooltip
        {
            get
            {
                if ((DevRecordSelectionList != null) && (DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
                    return GetPageStringResource("RemoveDevRecordsButtonTooltip");

                return GetPageStringResource("RemoveDevRecordButtonTooltip");
            }
        }


        /// <summary>
        /// Reloads the device record list under the shared busy flag. LoadDevRecordList also
        /// applies its own guard.
        /// </summary>
        private async void RefreshDevRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
                    return;

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await LoadDevRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Fills the device record list, or returns false without any change while stream data is
        /// being received or another load is still running. The method picks the detailed file list
        /// read when the device supports file list info.
        /// </summary>
        private async Task<bool> LoadDevRecordList()
        {
            // Reading the file list is skipped while a measurement stream is active, since both
            // would use the same device connection.
            if (ConnectionManager.Measure.IsListeningForStreamData == true)
                return false;

            // Uses a separate flag and lock from the button guard, so loads started from elsewhere
            // are also kept from overlapping.
            lock (AsyncLoadDeviceRecordListLock)
            {
                if (IsAsyncLoadDeviceRecordListFinished == false)
                    return false;

                IsAsyncLoadDeviceRecordListFinished = false;
            }

            try
            {
                // InitDownloadRecordDataSelection2 is used when the device reports file list info
                // support, InitDownloadRecordDataSelection otherwise. Each result is cast to a
                // List of DeviceFileInfo.
                if (ConnectionManager.Files.IsFileListInfoSupported)
                    DevRecordSelectionList = (List<DeviceFileInfo>)await InitDownloadRecordDataSelection2();
                else
                    DevRecordSelectionList = (List<DeviceFileInfo>)await InitDownloadRecordDataSelection();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("PlayModeButton_ClickAsync(...) failed! ", ex);
            }
            finally
            {
                // Both flags are set even after a failure, so the loaded state is reported and a
                // later load is allowed.
                DeviceRecordsLoaded = true;
                IsAsyncLoadDeviceRecordListFinished = true;
            }

            // A list that was set earlier, even to an empty one through the setter, counts as
            // success here.
            return (DevRecordSelectionList != null);
        }

        #endregion DB Records

        #region Device Records



        /// <summary>
        /// Holds the copy of the device list view's selection, kept by
        /// DevRecordListUpdateSelection.
        /// </summary>
        public List<DeviceFileInfo> SelectedDevRecordItems
        {
            get
            {
                return m_lstSelectedDevRecordItems;
            }
            set
            {
                m_lstSelectedDevRecordItems = value;
                base.NotifyPropertyChanged("SelectedDevRecordItems");
            }
        }

        /// <summary>
        /// Like the database list, null is stored as an empty list. Setting the list also
        /// recomputes the Remove and Download button states right away.
        /// </summary>
        public List<DeviceFileInfo> DevRecordSelectionList
        {
            get
            {
                return m_lstDevRecordsSelection;
            }

            set
            {
                if (value != null)
                    m_lstDevRecordsSelection = value;
                else
                    m_lstDevRecordsSelection = new List<DeviceFileInfo>();

                base.NotifyPropertyChanged("DevRecordSelectionList");
                NotifyPropertyChanged("ObservableDevRecordSelectionList");
                DevRecordListUpdateButtonEnabledState();
            }
        }

        /// <summary>
        /// Creates a new ObservableCollection from the stored device list on each read, so bindings
        /// get a fresh snapshot after each notification.
        /// </summary>
        public ObservableCollection<DeviceFileInfo> ObservableDevRecordSelectionList
        {
            get
            {
                return new ObservableCollection<DeviceFileInfo>(m_lstDevRecordsSelection);
            }
        }

        /// <summary>
        /// Runs only when the list becomes visible. It refreshes the selection binding, clears any
        /// selection and disables the two device buttons when nothing is selected.
        /// </summary>
        private void DevRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                NotifyPropertyChanged("SelectedDevRecordItems");

                if (DevRecordListView.SelectedItem != null)
                {
                    DevRecordListView.SelectedIndex = -1;
                }

                if (DevRecordListView.SelectedItems.Count == 0)
                {
                    RemoveRecordButton.IsEnabled = false;
                    DownloadRecordButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Same order as the database list: selection copy, then button state, then the label and
        /// tooltip notifications.
        /// </summary>
        private void DevRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevRecordListUpdateSelection();
            DevRecordListUpdateButtonEnabledState();
            NotifyPropertyChanged("DownloadRecordButtonLabel");
            NotifyPropertyChanged("DownloadRecordButtonTooltip");
            NotifyPropertyChanged("RemoveRecordButtonLabel");
            NotifyPropertyChanged("RemoveRecordButtonTooltip");
        }

        /// <summary>
        /// Remove is enabled for any selection. Download is enabled only when no selected item
        /// belongs to other master data.
        /// </summary>
        public void DevRecordListUpdateButtonEnabledState()
        {
            // Compared as text below, through Contains on each file's MasterDataId.
            string strActiveDataId = ((VisuPressApp)Application.Current).CurrentMasterDataCollection.ActiveDataId.ToString();
            if ((DevRecordListView.SelectedItems == null) || (DevRecordListView.SelectedItems.Count == 0))
            {
                RemoveRecordButton.IsEnabled = false;
                DownloadRecordButton.IsEnabled = false;
            }
            else
            {
                // Becomes true for a seat mat file, or for a device file whose master data id does
                // not contain the active id. Selected items of any other type leave it unchanged.
                bool blnMasterdataIsDifferent = false;
                foreach (var item in DevRecordListView.SelectedItems)
                {
                    if (item is PlantaPressDeviceFile)
                    {
                        // Items that are also PlantaPressSystemFile are skipped, so a selection of
                        // only system files still allows Download.
                        if (item is PlantaPressSystemFile)
                        {
                            continue;
                        }
                        else
                        {
                            if ((item as PlantaPressDeviceFile).MasterDataId.Contains(strActiveDataId) == false)
                            {
                                blnMasterdataIsDifferent = true;
                            }
                        }
                    }
                    else if (item is SeatMatDeviceFile)
                    {
                        blnMasterdataIsDifferent = true;
                    }
                }

                // Remove is enabled for any non-empty selection, whatever master data the files
                // belong to.
                RemoveRecordButton.IsEnabled = true;

                // For example, two selected device files where one has a MasterDataId without the
                // active id disable Download, while Remove stays enabled.
                if (blnMasterdataIsDifferent)
                {
                    DownloadRecordButton.IsEnabled = false;
                }
                else
                {
                    DownloadRecordButton.IsEnabled = true;
                }
            }
        }

        #endregion Device Records
    }

    #endregion Page
}
