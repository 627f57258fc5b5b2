using Direct2D;
using Direct2D.Controls.PressureVisualization;
using Helpers;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FtdiCommunication;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.Navigation;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
	public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin,
		ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		#region Device Record

		/// <summary>
		/// load device record list from device
		/// </summary>
		/// <returns></returns>
		private async Task<bool> LoadDevRecordList()
		{
			// No list is requested while stream data is being received; the caller then gets false
			// and the current list stays as it is.
			if (ConnectionManager.Measure.IsListeningForStreamData)
				return false;

			// The lock only guards the test and set of the finished flag. The awaits below run
			// outside it, because C# does not allow await inside a lock block.
			lock (AsyncLoadDeviceRecordListLock)
			{
				// A second call made while a load is still running returns false at once instead
				// of starting a parallel load.
				if (IsAsyncLoadDeviceRecordListFinished == false)
					return false; // already started
				else
					IsAsyncLoadDeviceRecordListFinished = false; // flag to block the next activate thread
			}
			try
			{
				if (ConnectionManager.Files.IsFileListInfoSupported)
				{
					DevRecordSelectionList = (List<DeviceFileInfo>)await InitDownloadRecordDataSelection2();
				}

				else
					DevRecordSelectionList = (List<DeviceFileInfo>)await InitDownloadRecordDataSelection();
			}
			catch(Exception e)
			{
				await Logger.LogExceptionAsync($"PlayModeButton_ClickAsync(...) failed! ", e);
			}
			finally
			{
				// This runs on success and on failure, so the flag is always released and a later
				// call can load again. DeviceRecordsLoaded is set even when the load threw.
				DeviceRecordsLoaded = true;
				IsAsyncLoadDeviceRecordListFinished = true;
			}

			// The setter turns null into an empty list, so after an assignment this is true even
			// when the device holds no records.
			return DevRecordSelectionList is object;
		}

		/// <summary>
		/// list of selected dev record items.
		/// </summary>
		public List<DeviceFileInfo> SelectedDevRecordItems { get { return m_lstSelectedDevRecordItems; } 
			set { m_lstSelectedDevRecordItems = value;
				NotifyPropertyChanged();
			} 
		}

		/// <summary>
		/// list of dev record selections
		/// </summary>
		public List<DeviceFileInfo> DevRecordSelectionList
		{
			get { return m_lstDevRecordsSelection; }
			set
			{
				// Readers and ObservableDevRecordSelectionList never get null from an assignment.
				if (value is object)
					m_lstDevRecordsSelection = value;
				else
					m_lstDevRecordsSelection = new List<DeviceFileInfo>();

				NotifyPropertyChanged();
				NotifyPropertyChanged($"{nameof(ObservableDevRecordSelectionList)}");//to notify the datacontext of observablecollection 
				DevRecordListUpdateButtonEnabledState();
			}
		}

		/// <summary>
		/// observable list of dev record items.
		/// </summary>
		public ObservableCollection<DeviceFileInfo> ObservableDevRecordSelectionList
		{
			// A new collection is built on each read, so changes made to it never reach
			// m_lstDevRecordsSelection. New content shows only after a change notification for
			// this property.
			get { return new ObservableCollection<DeviceFileInfo>(m_lstDevRecordsSelection); }
		}

		/// <summary>
		/// event handler of visible changed to update sort items
		/// </summary>
		/// <param name="sender">object sender</param>
		/// <param name="e">routed event args</param>
		private void DevRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// This runs only when the list becomes visible, not when it is hidden.
			if ((bool)e.NewValue == true) // opened dev record list
			{
				NotifyPropertyChanged(nameof(SelectedDevRecordItems));
				if (DevRecordListView.SelectedItem is object)// is the workaround from https://stackoverflow.com/a/1356190/10737659, to prevent selection after new sorting
					DevRecordListView.SelectedIndex = -1;
				// With nothing selected, both action buttons stay disabled until the selection
				// changes.
				if (DevRecordListView.SelectedItems.Count == 0)
				{
					RemoveRecordButton.IsEnabled = false;
					DownloadRecordButton.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// event handler of SelectionChanged to update control enabled state
		/// </summary>
		/// <param name="sender">the object sender</param>
		/// <param name="e">the selection changed event data</param>
		private void DevRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedDevRecordItems is refilled before the labels and tooltips are notified, so
			// they read the current selection.
			DevRecordListUpdateSelection();
			DevRecordListUpdateButtonEnabledState();
			NotifyPropertyChanged(nameof(DownloadRecordButtonLabel));
			NotifyPropertyChanged(nameof(DownloadRecordButtonTooltip));
			NotifyPropertyChanged(nameof(RemoveRecordButtonLabel));
			NotifyPropertyChanged(nameof(RemoveRecordButtonTooltip));
		}

		/// <summary>
		/// update IsEnabled property of DownloadRecordButton and RemoveRecordButton
		/// </summary>
		public void DevRecordListUpdateButtonEnabledState()
        {
			// Seat-mat recordings may only be downloaded when their MasterDataId contains this
			// text as a substring.
			string currentMasterDataId = ((VisuPressApp)Application.Current).CurrentMasterDataCollection.ActiveDataId.ToString();

            if (DevRecordListView.SelectedItems is null || DevRecordListView.SelectedItems.Count == 0)
			{
				RemoveRecordButton.IsEnabled = false;
				DownloadRecordButton.IsEnabled = false;
				return;
			}

			// Remove is enabled for any non-empty selection. Download is disabled when a seat-mat
			// recording has another master data id or a PlantaPress recording is selected.
			bool isErrorInSelection = false;
			foreach (var itm in DevRecordListView.SelectedItems)
            {
                if (itm is SeatMatDeviceFile)
				{
					// System files are not checked against the master data id.
					if (itm is SeatMatSystemFile)
						continue;
					else if (!(((SeatMatDeviceFile)itm).MasterDataId.Contains(currentMasterDataId)))
						isErrorInSelection = true;					
				}
				else if(itm is PlantaPressDeviceFile pressRecord)
				{
					isErrorInSelection = true;
				}
            }
				
			RemoveRecordButton.IsEnabled = true;
			if (isErrorInSelection)
			{
				DownloadRecordButton.IsEnabled = false;
				return;
			}
			DownloadRecordButton.IsEnabled = true;	
		}

		/// <summary>
		/// update selection of device record list
		/// </summary>
		public void DevRecordListUpdateSelection()
		{
			// SelectedDevRecordItems must already hold a list. It is refilled in place rather than
			// replaced, so no change notification is raised here.
			SelectedDevRecordItems.Clear();
			foreach (var itm in DevRecordListView.SelectedItems)
			{
				if (itm is SeatMatDeviceFile seatMatRecord)
					SelectedDevRecordItems.Add(seatMatRecord);
				else if(itm is PlantaPressDeviceFile pressRecord)
				{
					SelectedDevRecordItems.Add(pressRecord);
				}
			}
		}

		/// <summary>
		/// event handler of preview mouse left button down
		/// </summary>
		/// <param name="sender">the object sender</param>
		/// <param name="e">routed event args from drag and drop mouse event</param>
		private void DevHeadlineGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			(DevRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem)?.Focus();
		}

		/// <summary>
		/// true if any dev record list item is selected
		/// </summary>
		private bool IsAnyDevRecordSelected
		{
			get
			{
				if (DevRecordListView.SelectedItems is null)
					return false;
				if (DevRecordListView.SelectedItems.Count == 0)
					return false;
				return true;
			}
		}

		/// <summary>
		/// event handler of key down for select all keys
		/// </summary>
		/// <param name="sender">the object sender</param>
		/// <param name="e">the key down event data</param>
		private async void DevRecordListView_KeyDownAsync(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.A) // CTRL + A toggle all selections
				{
					if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
					{
						// Setting SelectedItem to null clears the whole multi-selection, so Ctrl+A
						// either clears everything or selects everything.
						if (IsAnyDevRecordSelected)
							DevRecordListView.SelectedItem = null;
						else
							DevRecordListView.SelectAll();
					}
				}
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("DevRecordListView_KeyDownAsync() failed!", ex);
			}
		}
		#endregion // Device Record

		#region Measurement event handler

        /// <summary>
        /// event handler of file list info updated
        /// </summary>
        /// <param name="masterDevAddr">master device address</param>
        /// <param name="clientDevAddr">client device address</param>
        /// <param name="updatedFileListInfoFilePath">updated file list info file path</param>
        /// <param name="isError">true if something goes wrong</param>
        private async Task OnFileListInfoUpdatedHandler(ushort masterDevAddr, ushort clientDevAddr,
			string updatedFileListInfoFilePath, bool isError)
		{
			// A null path is logged and dropped; the waiter is not completed, so whoever awaits it
			// keeps waiting.
			if (updatedFileListInfoFilePath is null)
			{
				await Logger.LogErrorAsync($"OnFileListInfoUpdatedHandler({masterDevAddr},{clientDevAddr},updatedFileListInfoFilePath): argument updatedFileListInfoFilePath is null!");
				return;
			}

			try
			{
				// The field is read once into a local, so a concurrent reset between the check and
				// TrySetResult has no effect.
				var fileListInfoUpdatedWaiter = m_FileListInfoUpdatedWaiter;
				// Only a notification from the expected master and client address completes the
				// waiter, with the client address and a success flag. TrySetResult does not throw
				// when a repeated notification arrives for an already completed waiter.
				if (fileListInfoUpdatedWaiter is object && masterDevAddr == m_ExpectedMasterDevAddr
					&& clientDevAddr == m_ExpectedClientDevAddr)
					fileListInfoUpdatedWaiter.TrySetResult((clientDevAddr, !isError));
				else
					await Logger.LogInfoAsync("FileListInfoUpdated von nicht erwartetem Gerät: "
						+ $"{masterDevAddr},{clientDevAddr}");
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("OnFileListInfoUpdatedHandler() failed!", ex);
			}
		}

		#endregion // Measurement event handler

		#region Translations

		/// <summary>
		/// show new slider that allows to drag and drop the min and max values from the color scale
		/// </summary>
		public bool UseColorScaleSlider => VPResX.Settings.Default.UseColorScaleSlider;
		/// <summary>
		/// translation resource name
		/// </summary>
		public string TranslationResourceName { get { return "SeatMatMeasurementPage"; } }

		#endregion

		#region Setter Event Handler

		/// <summary>
		/// This handles validation errors of the min and max scale boxes. While one box holds an
		/// invalid value, it is drawn red and the opposite box is disabled.
		/// </summary>
		private void LimitInput_Error(object sender, ValidationErrorEventArgs e)
		{
			// Type check
			if(sender.GetType() != typeof(TextBox))
			{
				return;
			}

			// Convert sender into a textbox.
			TextBox source = (TextBox)sender;

			// Attach opposing cell references
			TextBox target = null;
			if (MaxScaleValueEdit == source)
				target = MinScaleValueEdit;
			else if (MinScaleValueEdit == source)
				target = MaxScaleValueEdit;

			// check flag
			bool hasError = Validation.GetHasError(source);

			// Visual Representation
			if (e.Error.RuleInError is IConfigValidation)
			{
				string tooltip = ((IConfigValidation)e.Error.RuleInError).ToolTip;
				// Put in the unit
				if (tooltip.Contains("{0}"))
					tooltip = string.Format(tooltip, PressureUnitText);
				// A tooltip may use either placeholder form; both are replaced with the pressure
				// unit text.
				if (tooltip.Contains("#UNIT#"))
					tooltip = tooltip.Replace("#UNIT#", PressureUnitText);
				// Set tooltip
				source.ToolTip = tooltip;
			}

			if (hasError)
            {
				// A non-null Tag marks a box already in the error state. The colour and the
				// opposite box change only on the transition into or out of that state.
				if (source.Tag is null)
                {
					source.Foreground = new SolidColorBrush(Colors.Red);
					target.IsEnabled = false;
                }
				source.Tag = new object();
            }
			else if (!hasError)
            {
				if (!(source.Tag is null))
                {
					source.Foreground = new SolidColorBrush(Colors.Black);
					target.IsEnabled = true;
				}
				source.Tag = null;
			}
		}

		/// <summary>
		/// property from color scale maximum value
		/// </summary>
		public float MAXSCALE
		{
			get { return m_MAXSCALE; }
			set
			{
				try
				{
					// Writing back the same value triggers no scale change and no notification.
					if (m_MAXSCALE != value)
					{
						m_MAXSCALE = value;
						// m_MaxNmScale is kept equal to the stored maximum before the scale change
						// is triggered.
						m_MaxNmScale = value;
						CallScaleChangedWithoutWaiting();
						NotifyPropertyChanged();
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("Setting property MAXSCALE failed unexpected!", ex);
				}
			}
		}

		/// <summary>
		/// property for color scale minimum value
		/// </summary>
		public float MINSCALE
		{
			get { return m_MINSCALE; }
			set
			{
				try
				{
					if (m_MINSCALE != value)
					{
						m_MINSCALE = value;
						// m_MinNmScale is kept equal to the stored minimum before the scale change
						// is triggered.
						m_MinNmScale = value;
						CallScaleChangedWithoutWaiting();
						NotifyPropertyChanged();
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("Setting property MINSCALE failed unexpected!", ex);
				}
			}
		}

		/// <summary>
		/// property from color scale minimum value
		/// </summary>
		public float ScaleStartValue
		{
			get
			{
				// With the slider, the displayed minimum starts the scale; otherwise the stored
				// minimum does.
				return UseColorScaleSlider ? MINSCALE_DISPLAY : MINSCALE;
			}
		}

		/// <summary>
		/// property from displayed color scale minimum value
		/// </summary>
		public float MINSCALE_DISPLAY
		{
			get { return m_MINSCALE_DISPLAY; }
			set
			{
				// Only the displayed minimum changes; m_MINSCALE and m_MinNmScale stay as they
				// are.
				if (m_MINSCALE_DISPLAY != value)
				{
					m_MINSCALE_DISPLAY = value;
					CallScaleChangedWithoutWaiting();
					NotifyPropertyChanged();
				}
			}
		}

		public DeviceSetInfo_SeatMat CurrentDeviceSetInfo
        {
            get
            {
                // While play mode runs or starts, and live mode is not starting, the loaded
                // record's set info is used. If the record is initialized but has no set info,
                // null is returned without falling back to the connection.
                if(IsPlayModeRunning ||StartingPlayMode)
                {
                    if (StartingLiveMode == false)
                    {
						if (IsDataRecordInitialized)
						{
							if (CurrentDataRecord.DeviceSetInfo is object)
								return (DeviceSetInfo_SeatMat)CurrentDataRecord.DeviceSetInfo;
							return null;
						}
                    }
                }
                // In every other case the set comes from the connected device.
                if (!(ConnectionManager is null))
                    return (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet;
                return null;
            }
		}

		#endregion // Setter Event Handler

		#region Data Visualization

		/// <summary>
		/// to cache masspoints with collisions with sensors for the visualization
		/// </summary>
		public Point2F[][] MassPointsOnVisCache { get { return m_arrMassPointsOnVisCache; } }

		/// <summary>
		/// contains the timestamps of the masspoints.
		/// This is needed to display the max values of the masspoints for a fixed period as long as the group of masspoints is displayed.
		/// </summary>
		public List<DateTime>[] VisMasspointTimestamps { get { return m_arrVisMasspointTimestamps; } }

		/// <summary>
		/// direct2d control for new arq visualization
		/// </summary>
		public Direct2DControl[] VisCtrlsCanvas { get { return m_arrVisCtrlsCanvas; } }

		/// <summary>
		/// direct2d control for new arq visualization
		/// </summary>
		public D2DVisualizationCtrlSensor[] VisCtrls { get { return m_arrVisCtrls; } }

		/// <summary>
		/// Remember the state of cop on/off if live was on before and cop was changed.
		/// </summary>
		public bool LiveCopWasActive
		{
			get { return m_bLiveCopWasActive; }
			set { m_bLiveCopWasActive = value; NotifyPropertyChanged(); }
		}
		#endregion

		#region CoP

		/// <summary>
		/// Control of CoP visualization
		/// </summary>
		public Direct2DControl[] CopCtrlsCanvas { get { return m_arrCopCtrlsCanvas; } }

		/// <summary>
		/// data visualization control (Direct2D) first sensor
		/// </summary>
		public D2DVisualizationCtrlCop2Sensors[] CopCtrls { get { return m_arrCopCtrls; } }

		#endregion

		#region charts
		/// <summary>
		/// main control of gaitprofile chart. init at mesurement activate
		/// </summary>
		public Direct2D.Controls.Charts.MatrixSensorChartControl GaitProfileChartCtrl { get { return m_GaitProfileChartCtrl; } }

		/// <summary>
		/// preview control of gaitprofile chart. init at mesurement activate
		/// </summary>
		public Direct2D.Controls.Charts.MatrixSensorPreviewChartControl ChartPreviewCtrl { get { return m_ChartPreviewCtrl; } }
		#endregion

		#region Benchmarking
		public bool DoOutputBenchmarkResults { get; protected set; } = false;
		#endregion

		public MeasuringComponents.SensorInterpolationVariant CurrentSensorInterpolationVariant
		{
			get {  return m_CurrentSensorInterpolationVariant; }
			protected set { m_CurrentSensorInterpolationVariant = value; NotifyPropertyChanged();  }
		}
	}
}
