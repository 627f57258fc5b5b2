/*
 * Connects the measurement page to a sensor device set and prepares the page for the result.
 * StartConnectionSelection clears visualization, IMU data and client state, disconnects the shared
 * seat-mat and setup devices, then opens a selection screen with a pair of callbacks: an init
 * callback that builds the screen parameter and a finished callback that acts on the choice. The
 * live-view handler reads each device's storage state. If a recording is already running, it
 * rebuilds live markers and the record timer from the devices, then switches to Record mode;
 * otherwise it switches to Live mode. The download handler copies property dictionaries into the
 * device set, stops any running recording and starts the download. TryRestoreConnectionSession
 * reuses the live-view handler for a stored session, and SetTaraPressureInit prepares the tara
 * screen from the same device-set state.
 */
using FtdiCommunication;
using Helpers;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using FtdiCommunication.MatrixSensor.Pressure;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using Talmevio.AppConstructionKit.AppPage;
using System.Windows.Controls;
using VisuPress.Logging;
using VisuPress.Serializing;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using System.IO;
using System.Dynamic;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation
    {
        /// <summary>
        /// Builds the open and close storyboards of the command bar from six 10 ms
        /// DoubleAnimations. OpenCmdBar grows MoreButtonOptionGrid and SplitViewPane from their
        /// closed to their opened heights and fades MoreButtonLabel in from 0 to 1. CloseCmdBar
        /// shrinks both back and fades the label from 1 to 0. Each call adds three more children to
        /// each storyboard, so this must run once, before either storyboard is begun.
        /// </summary>
        private void InitializeCmdBarAnimation()
        {
            DoubleAnimation cmdBarMoreOptionOpenAnimation = new DoubleAnimation();
            // The heights come from resources cast to double. A missing key makes FindResource
            // throw, and a resource that is not a boxed double makes the cast fail.
            cmdBarMoreOptionOpenAnimation.From = (double)FindResource("CmdBarOptionHeightClosed");
            cmdBarMoreOptionOpenAnimation.To = (double)FindResource("CmdBarOptionHeightOpened");
            cmdBarMoreOptionOpenAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            // Targets are set by element name, so the storyboard only finds them when it is begun
            // in a scope where these names are registered.
            Storyboard.SetTargetName(cmdBarMoreOptionOpenAnimation, MoreButtonOptionGrid.Name);
            Storyboard.SetTargetProperty(cmdBarMoreOptionOpenAnimation, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation cmdBarMoreOptionCloseAnimation = new DoubleAnimation();
            cmdBarMoreOptionCloseAnimation.From = (double)FindResource("CmdBarOptionHeightOpened");
            cmdBarMoreOptionCloseAnimation.To = (double)FindResource("CmdBarOptionHeightClosed");
            cmdBarMoreOptionCloseAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(cmdBarMoreOptionCloseAnimation, MoreButtonOptionGrid.Name);
            Storyboard.SetTargetProperty(cmdBarMoreOptionCloseAnimation, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation cmdBarSplitViewPaneHeightOpenedAnimation = new DoubleAnimation();
            cmdBarSplitViewPaneHeightOpenedAnimation.From = (double)FindResource("CmdBarHeightClosed");
            cmdBarSplitViewPaneHeightOpenedAnimation.To = (double)FindResource("CmdBarHeightOpened");
            cmdBarSplitViewPaneHeightOpenedAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(cmdBarSplitViewPaneHeightOpenedAnimation, SplitViewPane.Name);
            Storyboard.SetTargetProperty(cmdBarSplitViewPaneHeightOpenedAnimation, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation cmdBarMoreOptionLabelOpenAnimation = new DoubleAnimation();
            cmdBarMoreOptionLabelOpenAnimation.From = 0;
            cmdBarMoreOptionLabelOpenAnimation.To = 1;
            cmdBarMoreOptionLabelOpenAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(cmdBarMoreOptionLabelOpenAnimation, MoreButtonLabel.Name);
            Storyboard.SetTargetProperty(cmdBarMoreOptionLabelOpenAnimation, new PropertyPath(TextBlock.OpacityProperty));


            // Despite its name, this animation drives SplitViewPane's height from the opened to
            // the closed command bar height.
            DoubleAnimation cmdBarMoreOptionLabelCloseAnimation = new DoubleAnimation();
            cmdBarMoreOptionLabelCloseAnimation.To = (double)FindResource("CmdBarHeightClosed");
            cmdBarMoreOptionLabelCloseAnimation.From = (double)FindResource("CmdBarHeightOpened");
            cmdBarMoreOptionLabelCloseAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(cmdBarMoreOptionLabelCloseAnimation, SplitViewPane.Name);
            Storyboard.SetTargetProperty(cmdBarMoreOptionLabelCloseAnimation, new PropertyPath(Grid.HeightProperty));


            // Despite its name, this animation drives MoreButtonLabel's opacity from 1 to 0, the
            // reverse of the open fade.
            DoubleAnimation cmdBarSplitViewPaneHeightClosedAnimation = new DoubleAnimation();
            cmdBarSplitViewPaneHeightClosedAnimation.To = 0;
            cmdBarSplitViewPaneHeightClosedAnimation.From = 1;
            cmdBarSplitViewPaneHeightClosedAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(cmdBarSplitViewPaneHeightClosedAnimation, MoreButtonLabel.Name);
            Storyboard.SetTargetProperty(cmdBarSplitViewPaneHeightClosedAnimation, new PropertyPath(TextBlock.OpacityProperty));

            // Three animations go into each storyboard, so opening and closing each move the
            // option grid, the pane and the label together.
            OpenCmdBar.Children.Add(cmdBarMoreOptionOpenAnimation);
            CloseCmdBar.Children.Add(cmdBarMoreOptionCloseAnimation);
            OpenCmdBar.Children.Add(cmdBarSplitViewPaneHeightOpenedAnimation);
            OpenCmdBar.Children.Add(cmdBarMoreOptionLabelOpenAnimation);
            CloseCmdBar.Children.Add(cmdBarMoreOptionLabelCloseAnimation);
            CloseCmdBar.Children.Add(cmdBarSplitViewPaneHeightClosedAnimation);


        }



        /// <summary>
        /// While the device-set-config feature is off, the getter ignores the stored value and
        /// returns a new default container on every read. A value set while the feature is off only
        /// becomes visible once the feature is enabled.
        /// </summary>
        public virtual DeviceSetConfigContainer CurrentConnectedDeviceSetConfig
        {
            get
            {
                if(IsDeviceSetConfigFeature_Enabled == true)
                {
                    return m_CurrentConnectedDeviceSetConfig;
                }
                // This is a fresh instance on each get, so changes made to it are not kept.
                return new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
            }
            set
            {
                m_CurrentConnectedDeviceSetConfig = value;
                // Raises the change notification on every set, even when the getter would still
                // return the default container.
                NotifyPropertyChanged(nameof(CurrentConnectedDeviceSetConfig));
            }
        }
        #region Measurement Logic

        /// <summary>
        /// Restores a stored connection session by feeding its DeviceSetInfo into the same handler
        /// that finishes a live-view selection. It returns true only when that handler succeeds. It
        /// returns false when sessions are disabled in the settings, when no session is active, or
        /// when anything throws.
        /// </summary>
        private async Task<bool> TryRestoreConnectionSession(bool bForDownloadRecord = false)
        {
            if( VPResX.Settings.Default.ConnectionSessionEnabled == false )
                return false;

            bool bIsRestoredSession = false;
            try
            {
                // An index of -1 means no active session, so nothing is shown and the result stays
                // false.
                if( VisuPressApp.ActiveConnectionSessionIndex != -1 )
                {
                    await ShowWaitScreenAsync( GetPageStringResource( "WaitScreenMsg_RestoreConnection" ) );

                    // The session is looked up by ActiveConnectionSessionId. Its DeviceSetInfo is
                    // passed as selectionResult, so it must be non-null for the live-view handler
                    // to proceed.
                    bIsRestoredSession = await ConnectionSelectionFinishedForLiveViewAsync(( (IConnectionSession<DeviceSetInfo_PlantaPress>) ConnectionManager ).GetSession( VisuPressApp.ActiveConnectionSessionId ).DeviceSetInfo);
                    if( bIsRestoredSession == true )
                    {
                        // After a successful restore, the download, live and history buttons lose
                        // their highlight and both hint flyouts close.
                        DehighlightingButton( DownloadRecordDataButton );
                        DehighlightingButton( LiveViewButton );
                        DehighlightingButton( HistoryViewButton );
                        BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
                        BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
                    }
                }
            }
            catch( Exception ex )
            {
            }
            finally
            {
                // Runs on every path, including the early-out where no wait screen was shown.
                await HideWaitScreenAsync();
            }
            return bIsRestoredSession;
        }

        /// <summary>
        /// Resets all connection-related state and then opens the connection selection. The
        /// live-view or record-download callback pair is chosen by bForDownloadRecord. It returns
        /// whatever the chosen finished callback returns, or false if any step throws.
        /// </summary>
        private async Task<bool> StartConnectionSelection(bool bForDownloadRecord = false)
        {
            try
            {
                // The visualization and IMU reset run through the application dispatcher, and the
                // returned task is awaited so the reset completes before the selection screen
                // opens.
                await System.Windows.Application.Current?.Dispatcher?.Invoke(async () =>
                {
                    await ResetCompleteVisualization();
                    ResetIMUData();
                });

                ResetClientsConnectionInfos();
                ConnectionManager.Connection.Clients.ResetConnectionStateInfos();

                // Both shared devices are disconnected before selection, so a new connection
                // starts without the seat mat or the setup device attached.
                VisuPressApp.SeatMat_ConnectionManager.DisconnectSharedDevice(); // disconnect Seat-Mat as well
                VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();

                if ( bForDownloadRecord == false )
                {
                    return await ShowConnectionSelection( ConnectionSelectionInitForLiveView, ConnectionSelectionFinishedForLiveViewAsync );
                }
                else
                {
                    return await ShowConnectionSelection( ConnectionSelectionInitForRecordDownload, ConnectionSelectionFinishedForRecordDownloadAsync );
                }
            }
            catch
            {
            }
            finally
            {
                // Cleared on every exit path, whether the selection succeeded, failed or threw.
                ReConnectDialogIsOpen = false;
            }
            return false;
        }


        /// <summary>
        /// Init callback for the download flow: the selection screen is the main window's
        /// connection screen, opened in Download mode.
        /// </summary>
        private object ConnectionSelectionInitForRecordDownload()
        {
            return new ConnectionSelectionParameter<ConnectionScreen>() { ScreenType = ConnectionScreenType.Download, Screen = this.ThisPage.MainWindowConnectionScreen };
        }

        /// <summary>
        /// Gets a freshly selected device set ready for a record download. Property dictionaries
        /// are copied in, the pressure unit is updated, and the storage state is checked. A
        /// recording still running on a device is stopped. It returns false only if stopping fails.
        /// Errors are logged and rethrown to ConnectionSelectionFinishedForRecordDownloadAsync.
        /// </summary>
        async Task<bool> PrepareForRecordDownloadAsync()
        {
            try
            {
                // For each sensor connection that CurrentDeviceSetInfo defines, the found client
                // and sensor property dictionaries at the same index are written into both
                // CurrentDeviceSetInfo and the connection's current device set, so the two stay in
                // step. Undefined indexes are skipped.
                for( int idxSensorClients = 0; idxSensorClients < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; idxSensorClients++ )
                {
                    if( CurrentDeviceSetInfo.GetSensorDataByIndex( (int) idxSensorClients ) != null )
                    {
                        CurrentDeviceSetInfo.GetSensorDataByIndex( (int) idxSensorClients ).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[ idxSensorClients ];
                        ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex( (int) idxSensorClients ).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[ idxSensorClients ];

                        CurrentDeviceSetInfo.GetSensorDataByIndex( (int) idxSensorClients ).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[ idxSensorClients ];
                        ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex( (int) idxSensorClients ).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[ idxSensorClients ];
                    }
                }

                // update the pressure unit from remote
                await UpdatePressureUnit();

                // This flag stays true only if StopRecord fails. TimerRecordingAllowed is
                // re-notified in the finally block, so bindings see the final value.
                m_bRecordWasRunningWhileConnecting = false;

                FlashStorageStatus[] arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();

                // A null status array is turned into an exception, so the caller logs it and falls
                // back to mode None.
                if( arrStorageStates == null )
                {
                    throw new Exception( "Could not read FlashStorageStatus from connected devices!" );
                }
                else
                {
                    // Missing, invalid or corrupted storage only shows a warning dialog per
                    // affected device. The download preparation still continues.
                    if( arrStorageStates.IfAny( FlashStorageStatus.NotPresentOrInvalid ) == true ||
                        arrStorageStates.IfAny( FlashStorageStatus.FileCorrupted ) == true )
                    {
                        // Starts as "?" and is replaced only for Left or Right devices, so Both,
                        // None or other positions keep the text from before. Because it is
                        // declared outside the loop, a later device can show an earlier device's
                        // side.
                        String strSensorClientPos = "?";

                        for( int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++ )
                        {
                            if( arrStorageStates[ clientIdx ] == FlashStorageStatus.NotPresentOrInvalid ||
                                arrStorageStates[ clientIdx ] == FlashStorageStatus.FileCorrupted )
                            {
                                switch( ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition( clientIdx ) )
                                {
                                    case HorizontalPosition.Left:
                                        strSensorClientPos = GetPageStringResource( "FramePositionLeftLabel_Text" );
                                        break;
                                    case HorizontalPosition.Right:
                                        strSensorClientPos = GetPageStringResource( "FramePositionRightLabel_Text" );
                                        break;
                                    case HorizontalPosition.Both:
                                    case HorizontalPosition.None:
                                    default: // nothing to set
                                        break;
                                }
                                // Each affected device gets its own dialog, and the awaits run one
                                // after another, so the user dismisses them in turn.
                                await new Talmevio.AppConstructionKit.AppControls.MessageDialog(String.Format(GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos), GetPageStringResource("SDCardInvalidDialogTitle"),
                                                                                               MessageBoxButton.OK, MessageBoxImage.Exclamation).ShowAsync(false);
                            }
                        }
                    }
                    // A device that is still recording is stopped before download. For example,
                    // states [Recording, Ready] with a successful StopRecord lead to a return
                    // value of true and the flag cleared again.
                    if( arrStorageStates.IfAny( FlashStorageStatus.Recording ) == true )
                    {
                        m_bRecordWasRunningWhileConnecting = true;

                        if( await StopRecord() == false )
                        {
                            return false;
                        }

                        m_bRecordWasRunningWhileConnecting = false;
                    }
                }
                return true;
            }
            catch( Exception ex )
            {
                // The exception is logged here and thrown on to the caller, which logs it again
                // and resets the mode.
                await VisuPress.Logging.Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", ex);
                throw ex;
            }
            finally
            {
                NotifyPropertyChanged(nameof(TimerRecordingAllowed));
            }
        }

        /// <summary>
        /// Finished callback for the download selection. A null selection result, or a preparation
        /// that returns false, leads to false. Otherwise it starts either the multi-file record
        /// selection or a direct download of the default record, and returns that result.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForRecordDownloadAsync( object selectionResult )
        {
            try
            {
                // The selection screen is closed up front and again in finally. Both calls run on
                // every path that gets past this line.
                CloseConnectionSelection();
                if (selectionResult != null)
                {
                    if( await PrepareForRecordDownloadAsync() == true )
                    {
                        if( VisuPressApp.PlantaPress_MultiFileRecordingAllowed == true )
                        {
                            return await StartLoadRecordDataSelection();
                        }
                        else
                        {
                            // Passing null here is the single-file case, used when multi-file
                            // recording is not allowed.
                            return await DownloadRecordData( null );
                        }
                    }
                    else
                    {
                        await HideWaitScreenAsync();
                    }
                }
                return false;
            }
            catch( Exception ex )
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", ex);
                // Any failure, including one rethrown from PrepareForRecordDownloadAsync, leaves
                // the page in mode None.
                await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                NotifyPropertyChanged(nameof(TimerRecordingAllowed));
                CloseConnectionSelection();
                // Because this is in finally, the wait screen is hidden only after the awaited
                // download or record selection has returned.
                await HideWaitScreenAsync();
            }
            return false;
        }

        /// <summary>
        /// Init callback for the live-view flow: the main window's connection screen is opened in
        /// LiveView mode.
        /// </summary>
        private object ConnectionSelectionInitForLiveView()
        {
            return new ConnectionSelectionParameter<ConnectionScreen>() { ScreenType = ConnectionScreenType.LiveView, Screen = this.ThisPage.MainWindowConnectionScreen };
        }

        /// <summary>
        /// Finished callback for the live-view selection and for session restore. It loads the last
        /// used device-set config, checks device storage and then sets the visualization mode. If a
        /// recording is running, it rebuilds live markers, the record timestamp and the record
        /// timer from the devices and enters Record mode; otherwise it resets the timer and enters
        /// Live mode. It returns true once either branch completes, even if the mode fell back to
        /// None. It returns false on a null result, a null status array, a failed session check or
        /// an exception.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForLiveViewAsync( object selectionResult )
        {
            try
            {
                CloseConnectionSelection();

                // Waits 100 ms before the feature check, after the selection screen has been
                // closed.
                await Task.Delay(100);
                await CheckDeviceSetConfigFeature();

                DeviceSetConfigContainer localConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
                try
                {
                    // The stored configuration is used only when it has at least one element. If
                    // the container constructor throws on it, the catch falls back to a default
                    // container.
                    if( ( CurrentMasterData.LastUsedDeviceSetConfiguration != null ) && ( CurrentMasterData.LastUsedDeviceSetConfiguration.Length >= 1 ) )
                    {
                        localConfig = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                    }
                }
                catch( Exception )
                {
                    localConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
                }
                finally
                {

                    // In finally, so the config icon is shown and a copy of the chosen or default
                    // config is assigned even when parsing failed.
                    DeviceSetConfigIcon.Visibility = Visibility.Visible;
                    CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(localConfig);
                }


                // Both the selection result and CurrentDeviceSetInfo must be non-null. Otherwise
                // execution drops to the final mode-None reset and returns false.
                if( ( selectionResult != null ) && ( CurrentDeviceSetInfo != null ) )
                {
                    // the unit and the tara the insoles keep
                    await UpdatePressureUnit();
                    FlashStorageStatus[] arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();

                    // Unlike the download path, a null status array here is not an exception. The
                    // page simply returns to mode None.
                    if( arrStorageStates == null )
                    {
                        await SetCurrentMode( VisualizationMode.None );
                        return false;
                    }
                    else
                    {
                        if( arrStorageStates.IfAny( FlashStorageStatus.NotPresentOrInvalid ) == true ||
                            arrStorageStates.IfAny( FlashStorageStatus.FileCorrupted ) == true )
                        {
                            String strSensorClientPos = "?";

                            for( int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++ )
                            {
                                if( arrStorageStates[clientIdx] == FlashStorageStatus.NotPresentOrInvalid ||
                                    arrStorageStates[clientIdx] == FlashStorageStatus.FileCorrupted )
                                {
                                    switch( ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition( clientIdx ) )
                                    {
                                        case HorizontalPosition.Left:
                                            strSensorClientPos = GetPageStringResource( "FramePositionLeftLabel_Text" );
                                            break;
                                        case HorizontalPosition.Right:
                                            strSensorClientPos = GetPageStringResource( "FramePositionRightLabel_Text" );
                                            break;
                                        case HorizontalPosition.Both:
                                        case HorizontalPosition.None:
                                        default: // nothing to set
                                            break;
                                    }
                                    await new Talmevio.AppConstructionKit.AppControls.MessageDialog( String.Format( GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos ), GetPageStringResource("SDCardInvalidDialogTitle"),
                                                                                         MessageBoxButton.OK, MessageBoxImage.Exclamation ).ShowAsync(false);
                                }
                            }
                        }
                        // At least one device reports an active recording, so the running
                        // recording is recovered instead of starting live view.
                        if( arrStorageStates.IfAny( FlashStorageStatus.Recording ) == true )
                        {
                            // Per-connection arrays: the live-marker reload flags start false,
                            // record start timestamps start null, and recording times start at 0
                            // minutes.
                            bool[] arrReloadLiveMarkers = ConnectionManager.Connection.Clients.ResetArrayForAllConnections( false );
                            RecordTimestampHexStringForLiveMarker = null;
                            DateTime?[] arrCurrentRecTS = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<DateTime?>( null );
                            double[] arrRecTimeInMin = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<double>( 0 );

                            for( int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++ )
                            {
                                DateTime? dtOriginalTimeStamp = null;
                                String strTimeStamp = null;
                                String strRecTimeInMs = null;

                                // Each device's record info may carry a hex start timestamp and a
                                // recording time in milliseconds. A missing or empty value leaves
                                // that device's array entry at its default.
                                Dictionary<String, String> dictRecInfo = await ConnectionManager.Record.GetRecordInfo( clientIdx, null );
                                if( ( dictRecInfo != null ) && ( dictRecInfo.Count > 0 ) )
                                {
                                    if( dictRecInfo.TryGetValue( "TimeStamp", out strTimeStamp ) == true )
                                    {
                                        if( ( strTimeStamp != null ) && ( strTimeStamp != ""  ) )
                                        {
                                            // The hex string is turned into bytes and then a
                                            // DateTime, both using the connection's endianness.
                                            byte[] arrBytes = TransferData.HexStringToByteArray( strTimeStamp, ConnectionManager.DeviceSetup.CommunicationEndianess );
                                            if( (arrBytes != null) && (arrBytes.Length >= 1 ) )
                                            {
                                                dtOriginalTimeStamp = TransferData.GetTimestampFromBytes( arrBytes, ConnectionManager.DeviceSetup.CommunicationEndianess );
                                                if( dtOriginalTimeStamp != null )
                                                {
                                                    arrCurrentRecTS[clientIdx] = dtOriginalTimeStamp.Value;
                                                }
                                            }
                                        }
                                    }
                                    if( dictRecInfo.TryGetValue( "RecordingTimeInMs", out strRecTimeInMs ) == true )
                                    {
                                        if( ( strRecTimeInMs != null ) && ( strRecTimeInMs != ""  ) )
                                        {
                                            try
                                            {
                                                double nRecTimeMs = Convert.ToDouble( strRecTimeInMs );
                                                TimeSpan span = TimeSpan.FromMilliseconds( nRecTimeMs );
                                                arrRecTimeInMin[clientIdx] = span.TotalMinutes;
                                            }
                                            catch( Exception ex )
                                            {
                                                await VisuPress.Logging.Logger.LogExceptionAsync( "Reading RecordingTimeInMs from RecordInfo failed unexpected!", ex );
                                            }
                                        }
                                    }
                                }

                                // Live markers are restored only for devices with defined sensor
                                // data and a non-empty client property dictionary, because the
                                // marker file is keyed by the device serial number read from it.
                                if( ( CurrentDeviceSetInfo.IsSensorDataDefined( clientIdx ) == true ) &&
                                    ( ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries != null ) &&
                                    ( ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[ clientIdx ] != null ) &&
                                    ( ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[ clientIdx ].Count > 0 ) )
                                {

                                    byte[] idBytes = null;
                                    string strDeviceSerialNumber = null;
                                    if( ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[ clientIdx ].TryGetValue( BaseConstants.PROP_DEVICE_SERIALNUMBER, out idBytes ) )
                                    {
                                        strDeviceSerialNumber = TransferData.ByteArrayToString( idBytes, true, ConnectionManager.DeviceSetup.CommunicationIsBigEndian );
                                    }
                                    if( ( strDeviceSerialNumber != null ) && ( strDeviceSerialNumber != "" ) )
                                    {
                                        // dtOriginalTimeStamp may still be null here when the
                                        // device reported no usable timestamp.
                                        String strLiveMarkerListFile = GetLiveMarkerFilepath( strDeviceSerialNumber, dtOriginalTimeStamp );

                                        if( File.Exists( strLiveMarkerListFile ) == true )
                                        {
                                            LiveMarkerListContainer liveMarkerContainer = await CustomSerializer.LoadFromFile<LiveMarkerListContainer>( strLiveMarkerListFile, false, false, true );

                                            // When the device gave no timestamp string, the hex
                                            // form is rebuilt from the timestamp stored in the
                                            // marker file as Unix timestamp bytes.
                                            if( strTimeStamp == null )
                                            {
                                                byte[] bytesTimeStampStart = TransferData.GetUnixTimeStampBytes( liveMarkerContainer.TimeStamp.Value, ConnectionManager.DeviceSetup.CommunicationIsBigEndian );

                                                strTimeStamp = TransferData.ByteArrayToHexString( bytesTimeStampStart, ConnectionManager.DeviceSetup.CommunicationIsBigEndian );
                                            }

                                            // The per-connection hex array is created lazily on
                                            // the first device that has a marker file.
                                            if( RecordTimestampHexStringForLiveMarker == null )
                                            {
                                                RecordTimestampHexStringForLiveMarker = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<String>( null );
                                            }
                                            RecordTimestampHexStringForLiveMarker[clientIdx] = strTimeStamp;

                                            if( ( liveMarkerContainer.LiveMarkerList != null ) && ( liveMarkerContainer.LiveMarkerList.Count > 0 ) )
                                            {
                                                // Labels count down from the number of markers. With
                                                // 3 stored markers, the list order gets the numbers
                                                // 3, 2, 1 in LiveMarkerLabelFormat.
                                                int liveMarkerCounter = liveMarkerContainer.LiveMarkerList.Count;
                                                arrReloadLiveMarkers[clientIdx] = true;
                                                foreach( LiveMarkerItem itemLiveMarker in liveMarkerContainer.LiveMarkerList )
                                                {
                                                    var addLiveMarkerItem = new Talmevio.AppConstructionKit.AppControls.LiveMarkerItem(String.Format(this.GetPageStringResource("LiveMarkerLabelFormat"), liveMarkerCounter), itemLiveMarker.Text)
                                                    {
                                                        SymbolText = itemLiveMarker.SymbolText
                                                    };
                                                    addLiveMarkerItem.CreationDateTime = itemLiveMarker.CreationDateTime;
                                                    addLiveMarkerItem.IsMarker = true;

                                                    // A marker whose CreationDateTime already exists in
                                                    // m_LiveMarkerList is skipped, so reconnecting does
                                                    // not duplicate markers.
                                                    var itemContainsLiveMarker =(m_LiveMarkerList.Exists((it)=> { return it.CreationDateTime == addLiveMarkerItem.CreationDateTime; }));
                                                    if( itemContainsLiveMarker==false )
                                                    {
                                                        m_LiveMarkerList.Add(addLiveMarkerItem);
                                                    }
                                                    liveMarkerCounter--;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a marker file, the first device with a known
                                            // start time fills the hex array for all connections
                                            // with its timestamp. Later devices leave it
                                            // unchanged.
                                            if( ( RecordTimestampHexStringForLiveMarker == null ) && ( dtOriginalTimeStamp != null ) )
                                            {
                                                byte[] bytesTimeStamp = TransferData.GetUnixTimeStampBytes( dtOriginalTimeStamp.Value, ConnectionManager.DeviceSetup.CommunicationIsBigEndian );
                                                strTimeStamp = TransferData.ByteArrayToHexString( bytesTimeStamp, ConnectionManager.DeviceSetup.CommunicationIsBigEndian );
                                                RecordTimestampHexStringForLiveMarker = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<String>( strTimeStamp );
                                            }
                                        }
                                        strTimeStamp = null;
                                    }
                                }
                            }
                            if( arrReloadLiveMarkers.IfAny( true ) == true )
                            {
                                // The merged list is re-sorted newest first and the visibility is
                                // refreshed only if some device actually loaded markers.
                                m_LiveMarkerList = m_LiveMarkerList.OrderByDescending(x => x.CreationDateTime ).ToList();
                                UpdateLiveMarkerListVisibility();
                            }

                            // Checks that every device with a known start time reports the same
                            // start and the same non-zero recording time. A device with 0 minutes
                            // is left out of the duration comparison but still takes part in the
                            // start comparison. Any mismatch stops the loop and leaves
                            // RecordTimeInMinutes and the timer untouched.
                            m_bRecordWasRunningWhileConnecting = true;
                            bool bAllRecordingTimesAreEqual = true;
                            DateTime? tsFirst = null;
                            TimeSpan tsRecordingTime = TimeSpan.FromMinutes(0);
                            for( int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++ )
                            {
                                if( arrCurrentRecTS[clientIdx] != null )
                                {
                                    if( arrRecTimeInMin[clientIdx] != 0 )
                                    {
                                        if( tsRecordingTime.TotalMinutes == 0 )
                                        {
                                            tsRecordingTime = TimeSpan.FromMinutes( arrRecTimeInMin[clientIdx] );
                                        }
                                        else
                                        {
                                            if( TimeSpan.FromMinutes( arrRecTimeInMin[clientIdx] ) != tsRecordingTime )
                                            {
                                                bAllRecordingTimesAreEqual = false;
                                                break;
                                            }
                                        }
                                    }
                                    if( tsFirst == null )
                                    {
                                        tsFirst = arrCurrentRecTS[clientIdx];
                                    }
                                    else
                                    {
                                        if( tsFirst != arrCurrentRecTS[clientIdx] )
                                        {
                                            bAllRecordingTimesAreEqual = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // For example, two devices starting at the same instant with 60 and 60
                            // minutes give RecordTimeInMinutes = 60. If every reported time is 0,
                            // the settings maximum is used instead.
                            if( bAllRecordingTimesAreEqual == true )
                            {
                                if( tsRecordingTime.TotalMinutes != 0 )
                                {
                                    RecordTimeInMinutes = tsRecordingTime.TotalMinutes;
                                }
                                else
                                {
                                    RecordTimeInMinutes = VPResX.SettingsPage.MaximumRecordTimeInMinutes;
                                }
                                if( tsFirst != null )
                                {
                                    // The common start time seeds both the live-marker timestamp
                                    // and the connection's current record timestamp before the
                                    // record timer starts.
                                    RecordTimestampForLiveMarkerUtc = new DateTime(tsFirst.Value.Ticks);
                                    ConnectionManager.Record.CurrentRecordTimeStampUtc = new DateTime(tsFirst.Value.Ticks);
                                    CurrentRecordTimer.Start();
                                    await UpdateCurrentRecordTime(bForce:false);
                                }
                            }


                            // If the session check fails, it returns false without changing the
                            // mode. The finally block still closes the selection and hides the
                            // wait screen.
                            if( await VisuPressApp.HandleSession<DeviceSetInfo_PlantaPress>() == false )
                                return false;


                            // If Record mode cannot be entered, the page drops to None rather than
                            // staying in a partial state.
                            if( await SetCurrentMode( VisualizationMode.Record ) != VisualizationMode.Record )
                            {
                                await SetCurrentMode( VisualizationMode.None );
                            }
                        }
                        else
                        {
                            // No device is recording, so the shown record time is reset to zero,
                            // and the timer is stopped if it was running.
                            if( CurrentRecordTimer.IsEnabled == true )
                            {
                                CurrentRecordTime = TimeSpan.FromMinutes( 0 );
                                CurrentRecordTimer.Stop();
                            }
                            else
                            {
                                CurrentRecordTime = TimeSpan.FromMinutes( 0 );
                            }


                            if( await VisuPressApp.HandleSession<DeviceSetInfo_PlantaPress>() == false )
                                return false;

                            // As in the record branch, a failed switch to Live mode falls back to
                            // None.
                            if( await SetCurrentMode( VisualizationMode.Live ) != VisualizationMode.Live )
                            {
                                await SetCurrentMode( VisualizationMode.None );
                            }
                        }
                        return true;
                    }
                }
                await SetCurrentMode(VisualizationMode.None);
                return false;
            }
            catch( Exception ex )
            {
                // Logs the failure, resets to mode None and falls through to return false.
                await VisuPress.Logging.Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", ex);
                await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                NotifyPropertyChanged(nameof(TimerRecordingAllowed));
                CloseConnectionSelection();
                await HideWaitScreenAsync();
            }
            return false;
        }
        /// <summary>
        /// Opens the tara dialog with SetTaraPressureInit as its init callback and
        /// SetTaraPressureFinishedAsync as its finished callback.
        /// </summary>
        private void StartNewTaraDialog()
        {
            ShowSetTaraPressureDialog(SetTaraPressureInit, SetTaraPressureFinishedAsync);
        }

        /// <summary>
        /// Init callback of the tara dialog. It first marks both sides as not tared. Then, for each
        /// defined Left or Right device, it records that the side was found and, if its visualizer
        /// is initialized, shows the tared state from its calibration flag and its border image.
        /// The bool array indexed by the position's integer value is the dialog's init result.
        /// </summary>
        object SetTaraPressureInit()
        {
            bool[] arrFrameFound = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);
            VisuPressMainWindow.TaraScreen.ShowTaredState(HorizontalPosition.Both, false);
            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                if( CurrentDeviceSetInfo.IsSensorDataDefined( clientIdx ) == true )
                {
                    // The position enum is used as an integer index into arrFrameFound, so that
                    // array must be long enough for the Left and Right values.
                    int framePosIdx = (int) CurrentDeviceSetInfo.GetHorizontalPosition( clientIdx );
                    switch (framePosIdx)
                    {
                        case (int)HorizontalPosition.Left:
                        case (int)HorizontalPosition.Right:
                            arrFrameFound[framePosIdx] = true;
                            if (VizViewSingleton.IsVisualizerInitialized(clientIdx))
                            {
                         // A device counts as tared only when its current calibrated threshold
                         // says it was calibrated.
                         if( CurrentCalibratedThresholds[clientIdx].WasCalibrated == true )
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState((HorizontalPosition)framePosIdx, true);
                            }
                            else
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState((HorizontalPosition)framePosIdx, false);
                            }
                                // The image slot is chosen by client index, not by position:
                                // client 0 fills the left image and client 1 the right. Other
                                // indexes set no image.
                                if( clientIdx == 0 )
                                {
                                    VisuPressMainWindow.TaraScreen.LeftDeviceImageSource = VizViewSingleton.GetVisualizer( clientIdx ).BorderImage.Value;
                                }
                                else if( clientIdx == 1 )
                                {
                                    VisuPressMainWindow.TaraScreen.RightDeviceImageSource = VizViewSingleton.GetVisualizer( clientIdx ).BorderImage.Value;
                                }
                            }
                            break;
                        // Devices at position Both or None mark nothing as found and get no tared
                        // state or image.
                        case (int)HorizontalPosition.Both:
                        case (int)HorizontalPosition.None:
                        default:
                            break;
                    }
                }
            }
            return arrFrameFound;
        }
        #endregion
    }
}
