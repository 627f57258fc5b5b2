using Direct2D.Controls.Charts;
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
	/// <summary>
	/// Interaktionslogik für Measurement.xaml
	/// </summary>
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, ISupportGeneralStatisticData2Plugin, ISupportDataVisualization2Plugin
	{
		#region Properties

		/// <summary>
		/// Speichert den Margin des GaitProfileCharts.
		/// </summary>
		public Thickness GaitProfileChartMargin
		{
			get { return m_GaitProfileChartMargin; }
			// FramePositionMargin and PreviewChartMargin are both derived from this margin, so
			// their bindings are notified as well.
			set
			{
				m_GaitProfileChartMargin = value;

				NotifyPropertyChanged("GaitProfileChartMargin");
				NotifyPropertyChanged("FramePositionMargin");
				NotifyPropertyChanged("PreviewChartMargin");
			}
		}

		#region Position during sequential data display (-> FramePositionMarker)

		/// <summary>
		/// Liefert den Margin des Rechtecks FramePositionMarker.
		/// </summary>
		public Thickness FramePositionMargin
		{
			get
			{
				// ActualWidth stays 0 until layout has run, so the fallback margin is used before
				// the page has been measured.
				if (FramePositionMarker != null && GaitProfileChartCtrl != null && FramePositionMarker.ActualWidth > 0)
				{
					//Raum für den linken Listbox-Rand
					var FramePositionMargin = FramePositionMarker.ActualWidth / 2 - (GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
					//auch den rechten Abstand des FramePositionMarker auf den GaitProfileChart-Abstand setzen
					//Raum für den rechten Listbox-Rand
					var FramePositionMargin2 = FramePositionMarker.ActualWidth / 2 - (GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
					// The negative left and right margins let the marker reach half its own width
					// past the chart's render area on each side, minus the chart margin, the Y
					// legend and the border.
					return new Thickness(-FramePositionMargin, -25, -FramePositionMargin2, -40);
				}
				else
				{
					//erreichen wir, wenn die Page noch nicht geladen wurde, 
					//aber der neue FramePositionMarker margin gesetzt wird
					return new Thickness(-16, -25, 0, -40);
				}
			}
		}

		/// <summary>
		/// Liefert den Margin des ControlFramePositionMarker with their given positions
		/// </summary>
		public Thickness PreviewChartMargin
		{
			get
			{
				double left = GaitProfileChartMargin.Left;
				double right = GaitProfileChartMargin.Right;

				if (FramePositionMarker != null && GaitProfileChartCtrl != null && FramePositionMarker.ActualWidth > 0)
				{
					// Subtracting the play button column and adding the chart's left insets lines
					// the preview up with the render area of the gait profile chart.
					left = left - PlayButtonColumn.ActualWidth + (GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
					right = GaitProfileChartMargin.Right;
				}

				return new Thickness(left - 2, 0, right, 0);
			}
		}
		#endregion

		/// <summary>
		/// Stores the slider position on the FramePositionMargin so the slider value is based at 
		/// FramePositionMargin.Left
		/// </summary>
		public double FramePositionSliderXValue
		{
			get { return m_FramePositionSliderXValue; }
			set
			{
				// The value is truncated to int before the comparison, so sub-pixel changes such
				// as 200.4 to 200.7 raise no change notification.
				if (m_FramePositionSliderXValue == (int)value)
					return;
				//Prüfung auf Wertänderung nötig: 2x führt zu Verschiebung nach rechts, 
				//da FramePositionSliderXValue ein float ist, was vermutlich der Fehler war.
				m_FramePositionSliderXValue = (int)value;
				NotifyPropertyChanged("FramePositionSliderXValue");
			}
		}

		#region Slider / Position 

		#region [+] Position during sequential data display (-> FramePositionMarker) 

		/// <summary>
		/// Verschiebt den FramePositionSlider auf einen neuen gegebenen Frameindex.
		/// </summary>
		/// <param name="newFrameIndex"></param>
		private async Task MoveFramePositionSlider(int newFrameIndex)
		{
			if (CurrentDataRecord == null)
				return;

			GetMaxChartFrameIndex();

			var newPos = ValueToFramePos(newFrameIndex);

			// Positions outside the render area leave the slider where it is instead of drawing it
			// beyond the chart.
			if (newPos.X < 0 || newPos.X > GaitProfileChartCtrl.RenderAreaWidth)
				return;

			await CurrentAppDispatcher.InvokeAsync(() =>
			{
				FramePositionSliderXValue = newPos.X;

				m_NewCurrentFrame = newFrameIndex;
			}, DispatcherPriority.Render);
		}

		/// <summary>
		/// Konvertiert gegebenen Frame-Index auf einen Point, der die neue Position im GaitProfileChart anzeigt.
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		private Point ValueToFramePos(int val)
		{
			int chartItemFrame = CalcChartPageAndIndexByFrameIndex(val);

			int maxFrameIndex = GetMaxChartFrameIndex();

			double scaleFactorX = GaitProfileChartCtrl.RenderAreaWidth;
			// This maps the index within the visible chart page linearly onto the render width.
			// Example: chartItemFrame 50, maxFrameIndex 100, width 400 gives x = 200.
			double realWorldPos = Convert.ToDouble((chartItemFrame * scaleFactorX) / (maxFrameIndex));
			double y = 0;

			return new Point(realWorldPos, y);
		}

		/// <summary>
		/// Converts given Point to a real FrameIndex position at GaitProfileChart
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		private int FramePosToValue(Point pos, bool posAtPreviewCtrl = false)
		{
			// A disabled canvas returns -1, and callers pass this value on unchecked as the frame
			// index.
			if (!GaitProfileCanvas.IsEnabled)
				return -1;

			int xValue = System.Convert.ToInt32(pos.X);
			int yValue = System.Convert.ToInt32(pos.Y);

			double renderAreaMarginLeft = 0;
			double renderAreaWidth = 0;
			var maxFrameIndex = CurrentDataRecord.FrameCount - 1;
			var lastFrameIndex = maxFrameIndex;
			var newFrameIndex = CurrentFrame;
			if (posAtPreviewCtrl)
			{
				renderAreaMarginLeft = ChartPreviewCtrl.Margin + ChartPreviewCtrl.YLegendWidth + ChartPreviewCtrl.BorderWith;
				renderAreaWidth = ChartPreviewCtrl.RenderAreaWidth;
				// Integer arithmetic is used here, so the result truncates toward zero, and a
				// click left of the render area gives a negative index that is clamped to 0 below.
				newFrameIndex = maxFrameIndex * (xValue - (int)renderAreaMarginLeft) / (int)renderAreaWidth;
			}
			else
			{
				renderAreaMarginLeft = GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith;
				renderAreaWidth = GaitProfileChartCtrl.RenderAreaWidth;

				var renderAreaHeight = GaitProfileChartCtrl.RenderAreaHeight;
				lastFrameIndex = GetMaxChartFrameIndex();
				switch (UpdateMode)
				{
					case Direct2D.Controls.Charts.ChartUpdateMode.Strip:
					case Direct2D.Controls.Charts.ChartUpdateMode.Scope:
						// In Strip and Scope mode the visible window starts at StartChartIndex, so
						// the click offset is added to that start rather than to a page offset.
						newFrameIndex = StartChartIndex + ((lastFrameIndex * (xValue - (int)renderAreaMarginLeft)) / (int)renderAreaWidth);
						break;
					case Direct2D.Controls.Charts.ChartUpdateMode.Complete:
					case Direct2D.Controls.Charts.ChartUpdateMode.Step:
					default:
						// In Complete and Step mode the chart is paged in blocks of
						// m_ChartItemsSize frames, so m_ChartPage * m_ChartItemsSize is the first
						// frame of the visible page.
						newFrameIndex = (m_ChartItemsSize * m_ChartPage) + ((lastFrameIndex * (xValue - (int)renderAreaMarginLeft)) / (int)renderAreaWidth);
						break;
				}
			}

			// Both clamps keep the result within 0..FrameCount-1, whichever chart or mode produced
			// the raw value.
			if (newFrameIndex < 0)
				newFrameIndex = 0;

			if (newFrameIndex > maxFrameIndex)
				newFrameIndex = maxFrameIndex;

			return newFrameIndex;
		}

		#endregion

		private async Task<bool> SetFramePositionMarker(int frameIndex)
		{
			if (GaitProfileCanvas == null)
				return false;

			if (GaitProfileCanvas.ActualHeight == 0 )
				return false ;

			if (GaitProfileChartCtrl == null)
				return false;

			if (CurrentDataRecord == null)
				return false;
			
			// An index past the last frame is rejected here instead of being clamped, and the
			// caller gets false.
			if (frameIndex > CurrentDataRecord.FrameCount-1)
				return false;

			try
			{
				ChartUpdateMode mode = UpdateMode;
				// When one chart page holds the whole recording, Complete mode is forced whatever
				// UpdateMode is set to.
				if (m_ChartItemsSize == CurrentDataRecord.FrameCount)
					mode = ChartUpdateMode.Complete;

				switch (mode)
				{
					case ChartUpdateMode.Complete:
						await UpdateChart_CompleteMode(frameIndex);
						break;
					case ChartUpdateMode.Scope:
						await UpdateChart_ScopeMode(frameIndex);
						break;
					case ChartUpdateMode.Strip:
						await UpdateChart_StripMode(frameIndex);
						break;
					case ChartUpdateMode.Step:
					default:
						await UpdateChart_ScopeMode(frameIndex);
						break;
				}

				await CurrentAppDispatcher.InvokeAsync(new Func<Task>(async () =>
			   {
				   if (CurrentDataRecord != null)
				   {
					   FramePositionValues.Visibility = Visibility.Visible;
					   await MoveFramePositionSlider(m_ChartItemIndex);
					   NotifyPropertyChanged("TimeKeyLabelText");
				   }
			   }), DispatcherPriority.Render);
			}
			catch (Exception)
			{
				//do not log, when chart is closing
			}
			return true;
		}
		#endregion

		#region Chart Preview

		private void TimeKeyLabel_MouseLeave(object sender, MouseEventArgs e)
		{
			var MouseSensitiveCtrl = (TextBlock)sender;
			MouseSensitiveCtrl.Foreground = new SolidColorBrush(Colors.Black);
		}

		private void TimeKeyLabel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ShowRelativeTimeKey == true)
				ShowRelativeTimeKey = false;
			else
				ShowRelativeTimeKey = true;
		}

		/// <summary>
		/// Handle loaded event from ChartPreview Control 
		/// -> Register mouse events in loaded state
		/// We need to register some mouse events in loaded state too, because no mouse down event was generated after the first initialized mouse handling (because it was shown after the mouse event ?!?).
		/// </summary>
		private void ChartPreview_Loaded(object sender, RoutedEventArgs e)
		{
			// Handlers are removed before they are added, so repeated Loaded events never register
			// them twice.
			if (ChartPreviewCanvas != null)
			{
				//remove the mouse handling -> prevent 2-times mouse handling! 
				ChartPreviewCanvas.MouseEnter -= ChartPreview_MouseEntered;
				ChartPreviewCanvas.MouseLeave -= ChartPreview_MouseLeave;
				ChartPreviewCanvas.PreviewMouseLeftButtonDown -= ChartPreview_MouseLeftButtonDown;
				ChartPreviewCanvas.PreviewMouseLeftButtonUp -= ChartPreview_MouseLeftButtonUp;
				ChartPreviewCanvas.MouseMove -= ChartPreview_MouseMove;

				ChartPreviewCanvas.MouseEnter += ChartPreview_MouseEntered;
				ChartPreviewCanvas.MouseLeave += ChartPreview_MouseLeave;
				ChartPreviewCanvas.PreviewMouseLeftButtonDown += ChartPreview_MouseLeftButtonDown;
				ChartPreviewCanvas.PreviewMouseLeftButtonUp += ChartPreview_MouseLeftButtonUp;
				ChartPreviewCanvas.MouseMove += ChartPreview_MouseMove;
			}
		}

		private void ChartPreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerReleased(sender, e);
		}

		/// <summary>
		/// Handle mouse down event if no mouse down has been emitted yet in this window!!!
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void ChartPreview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			// With the preview window hidden, a click only checks for a note marker, which
			// switches to the gait profile analysis at that frame; no dragging or seeking happens.
			if (ChartPreviewCtrl.ShowPreviewWindow == false)
			{
				var clickPos = e.GetPosition(ChartPreviewCanvas);
				MarkerPoint markerPoint = ChartPreviewCtrl.TryGetMarkerPoint(clickPos);
				if (markerPoint != null)
				{
					//click on an existing note marker!
					m_CurrentFrame = markerPoint.Index;
					await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
				}

				return;
			}

			ChartPreviewCtrl.OnPointerPressed(sender, e);
			// Playback is paused before seeking so the player does not move the frame on again at
			// once.
			if (ShallPlayingData)
			{
				Pause_PlayView();
			}

			var pos = e.GetPosition(ChartPreviewCanvas);
			int frameIndexOfMarker = -1;

			{
				MarkerPoint markerPoint = ChartPreviewCtrl.TryGetMarkerPoint(pos);
				// Only markers with a non-empty Id can be matched to an entry in RemarkList.
				if (markerPoint != null && markerPoint.Id != Guid.Empty)
				{
					ListViewItem item = null;

					//NoteItem selection by note-marker click
					var remarkClicked = RemarkList.FirstOrDefault(it => it.Id == markerPoint.Id);
					if (remarkClicked != null)
					{
						// Only remarks flagged as markers give a frame to jump to; other remarks
						// are selected in the list but the frame is taken from the click position.
						if (remarkClicked.IsMarker)
							frameIndexOfMarker = GetFrameIndexFromMarker(remarkClicked);

						//to get this working we must select the item firstly
						RemarkListView.SelectedItem = remarkClicked;
						RemarkListView.ScrollIntoView(remarkClicked);
						item = (ListViewItem)RemarkListView.ItemContainerGenerator.ContainerFromItem(remarkClicked);

						if (item != null) { item.Focus();}
						else
						{
							//This is important for some items if ItemsSource is populated dynamically 
							//because there is no generator container available before binding complete
							await RemarkListView.Dispatcher.BeginInvoke(new Action(() =>
							{
								item = (ListViewItem)RemarkListView.ItemContainerGenerator.ContainerFromItem(remarkClicked);
								if (item != null)
									item.Focus();
							}), DispatcherPriority.Background);
						}
					}
				}
			}

			//Aktuellen FramePositionMarker setzen:
			//Wenn per Klick im Preview-Chart auf einen beliebigen Abdruck dort geklickt wird: Im Preview-Chart wird der FramePositionMarker bewegt. 
			//Gleichzeitig springt der Gaitprofile-Chart zum Abdruck und zeigt ihn.
			if (frameIndexOfMarker == -1)
			{
				await SetCurrentFrameAsync(FramePosToValue(pos, true), false);
			}
			else
			{
				await SetCurrentFrameAsync(frameIndexOfMarker, false);
			}
		}

		private async void ChartPreview_MouseMove(object sender, MouseEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerMove(sender, e);

			// Seeking on mouse move happens only while the preview control reports a drag, so
			// hovering alone never changes the frame.
			if (ChartPreviewCtrl.IsDragging)
			{
				var pos = e.GetPosition(ChartPreviewCanvas);
				await SetCurrentFrameAsync(FramePosToValue(pos, true), false);
			}
		}

		private void ChartPreview_MouseEntered(object sender, MouseEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerEntered(sender, e);
		}

		private void ChartPreview_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerExited(sender, e);
		}

		private void ClearGaitProfilePreview()
		{
			ChartPreviewCtrl.ClearPreview();
		}

		/// <summary>
		/// Prüft Daten, die im aktuellen DataRecord vorliegen.
		/// Auf Basis der Daten werden dann die Messwerte ermittelt und für die Visualisierung aufbereitet.
		/// </summary>
		/// <param name="previewWindowItemSize">Größe des Vorschaufensters in Frames</param>
		private void SetGaitProfilePreview(int previewWindowItemSize)
		{
			try
			{
				if (CurrentDataRecord == null)
					return;

				if (m_arrClientFrameGaitProfileTaredValuesLine == null)
					return;
				if (m_arrClientFrameGaitProfileRawValuesLine == null)
					return;

				int recordedFramesCount = CurrentDataRecord.FrameCount;
				int sensorCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
				// Integer division, so any remainder of VisualizationCount that does not divide
				// evenly among the sensors is dropped.
				int sensorElementCount = (int)(VizViewSingleton.VisualizationCount / sensorCount);

				//Grundfall: Anzeige nur des tatsächlich vorhandenen SensorConnectionCount 
				float[][] valuesLine = new float[sensorCount * sensorElementCount][];
				for (int sensorIndex = 0; sensorIndex < sensorCount; sensorIndex++)
				{
					if (CurrentDeviceSetInfo.IsSensorDataDefined(sensorIndex) == true)
					{
						//nur jeweils die 0-te Messstelle im Sensor ist vorerst nötig!!!
						var sensorElementIndex = 0;
						// The lines are indexed by each sensor's horizontal position rather than
						// by its sensor index, and sensors without defined data leave null
						// entries.
						var elementIndex = (int)(CurrentDeviceSetInfo.GetHorizontalPosition(sensorIndex));
						// This array is replaced straight away by the tared or raw line below.
						valuesLine[elementIndex] = new float[recordedFramesCount];
						if (ShowTara == true)
						{
							valuesLine[elementIndex] = m_arrClientFrameGaitProfileTaredValuesLine[sensorIndex][sensorElementIndex];
						}
						else
						{
							valuesLine[elementIndex] = m_arrClientFrameGaitProfileRawValuesLine[sensorIndex][sensorElementIndex];
						}
					}
				}

				ChartPreviewCtrl.CalculatePreview(valuesLine, previewWindowItemSize);
			}
			catch (Exception ex)
			{
				Logger.LogException("Error: SetGaitProfilePreview(...) failed!", ex);
				return;
			}
		}

		#endregion

		#region ChooseRecordHandling-Dialog

		/// <summary>
		/// Zeigt das Dialog-Control zur Auswahl der Aktion an Aufnahmedaten
		/// </summary>
		private void StartChooseRecordHandlingDialog(bool canDownloadOnly)
		{
			if (!canDownloadOnly)
				ShowChooseRecordHandlingDialog(new InitSelection(ChooseRecordHandlingInit), new SelectionFinished(ChooseRecordHandlingFinishedAsync));
			else
				ShowChooseRecordHandlingDialog(new InitSelection(ChooseDownloadHandlingInit), new SelectionFinished(ChooseRecordHandlingFinishedAsync));
		}

		/// <summary>
		/// Entry point for displaying ChooseDialog if no data where found at the record-file.
		/// </summary>
		private object ChooseRecordHandlingInit()
		{
			//parameter to fix the chooseDialog to message without download button
			return false;
		}

		/// <summary>
		/// Entry point for displaying ChooseDialog if no data where found at the record-file.
		/// </summary>
		private object ChooseDownloadHandlingInit()
		{
			//parameter to fix the chooseDialog to message with download button
			return true;
		}

		/// <summary>
		/// Callback der vom ChooseRecordHandling-Dialog aufgerufen wird, wenn dieser schließt.
		/// Wird der aktuell empfangene Datensatz gespeichert oder der Datensatz erst von der Device heruntergeladen.
		/// </summary>
		/// <param name="selectionResult"></param>
		/// <returns></returns>
		private async Task<bool> ChooseRecordHandlingFinishedAsync(object selectionResult)
		{
			try
			{
				if (selectionResult == null)
					return false;

				ChooseRecordHandlingResult handlingResult = (ChooseRecordHandlingResult)selectionResult;

				//hier kann der ChooseDialog geschlossen werden, obwohl das speichern der Messdaten noch aussteht
				CloseChooseRecordHandlingDialog();
				
				if (handlingResult == ChooseRecordHandlingResult.FastSave)
				{
					// Without an initialized fast record there is nothing to save, so the page
					// goes back to Live mode.
					if (IsFastDataRecordInitialized)
					{
						//hier sollen die aktuellen Messdaten gespeichert werden
						CurrentDataRecord = CurrentFastDataRecord;
						CurrentDataRecord.RecordDescription = CurrentLoadedRecordDescription;

						//restore the OriginalTimeStamp here
						if (CurrentDataRecord.OriginalTimeStamp.HasValue == false)
						{
							var info = CurrentFastDataRecord.TimeStamp;
							CurrentDataRecord.OriginalTimeStamp = CurrentFastDataRecord.TimeStamp;
						}

						//remove scan frequency properties
						for (int i = 0; i < CurrentDataRecord.StreamCount; i++)
						{
							if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i) == true)
							{
								if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).ClientProperties == null)
									continue;
								if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).ClientProperties.ContainsKey(BaseConstants.PROP_DEVICE_USEDSCANFREQ) == true)
									CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).ClientProperties.Remove(BaseConstants.PROP_DEVICE_USEDSCANFREQ);
								if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).ClientProperties.ContainsKey(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ) == true)
									CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).ClientProperties.Remove(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ);
							}
						}

						await SetCurrentMode(VisualizationMode.Play);
					}
					else
					{
						await HideWaitScreenAsync(false);
						await SetCurrentMode(VisualizationMode.Live);
					}
				}
				else if (handlingResult == ChooseRecordHandlingResult.DownloadAndSave)
				{
					//hier sollen die Messdaten erst aus dem Datensatz heruntergeladen und gespeichert werden
					await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0));
					#region [+] Neuer Download 

					// Per-transfer state is reset before the download starts, so values left from
					// an earlier transfer cannot leak into this record.
					m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
					m_OnEndRecordTransferData_OriginalTimeStamp = null;
					m_OnEndRecordTransferData_RecordGuid = null;

					m_arrReadCountRecordDataFramesSensor = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(0L);
					StreamRecordEnded = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(false);
					StreamRecordFinishResult = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(false);
					DownloadingRecordsSuccessStates.Clear();
					DownloadingRecordsHandleStates.Clear();
					DownloadingRecord = true;

					ProgressMessages = null;
					ProcessRecordData.Start();

					//start the download process
					var bSuccess = await ConnectionManager.Record.DownloadRecordData(await PlantaPressDeviceFile.CurrentRecordOfClientsAsync(ConnectionManager), OnDownloadRecordFinished, OnProgressFileTransferData);

					// Only a failed start of the download is reported here, while completion and
					// progress arrive through the callbacks.
					if (bSuccess == false)
					{
						await CurrentAppDispatcher.InvokeAsync(async () =>
						{
							await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"), GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None).ShowAsync(false);
						});
					}
					#endregion
				}
				else
				{
					await HideWaitScreenAsync(false);
					await SetCurrentMode(VisualizationMode.Live);
				}
				return true;
			}
			catch (Exception exc)
			{
				await Logger.LogExceptionAsync("Aufnahme konnte nicht gespeichert werden!", exc);
			}
			finally
			{
				CloseChooseRecordHandlingDialog();
				// The signal is always set, even after an exception or a null result, so a waiter
				// on the dialog outcome never blocks.
				SignalEvent_ChooseRecordHandlingFinished.Set();

				await HideWaitScreenAsync(false);
			}

			return false;
		}

		#region RecordSelection

		/// <summary>
		/// Kennzeichnet, ob ein Record ausgewählt wurde.
		/// </summary>
		private bool m_RecordSelected;
		/// <summary>
		/// Kennzeichnet, ob die Auswahl eines Records abgebrochen wurde.
		/// </summary>
		private bool m_RecordSelectionCanceled;

		/// <summary>
		/// Liefert einen Wert ob ein Record ausgewählt wurde
		/// </summary>
		public bool IsRecordSelected
		{
			get { return m_RecordSelected; }
		}

		/// <summary>
		/// Liefert einen Wert, ob durch den User die Auswahl eines Records abgebrochen wurde
		/// </summary>
		public bool IsRecordSelectionCanceled
		{
			get { return m_RecordSelectionCanceled; }
		}

		/// <summary>
		/// Beginnt mit der Präsentation der Records in der Detailview
		/// </summary>
		private void StartRecordSelection()
		{
			ShowRecordSelection(new InitSelection(RecordSelectionInit), new SelectionFinishedExt(RecordSelectionFinished));
		}

		/// <summary>
		/// Entry point for RecordSelection user control
		/// </summary>
		/// <returns>Liefert die anzuzeigenden Records</returns>
		private object RecordSelectionInit()
		{
			m_RecordSelected = false;
			m_RecordSelectionCanceled = false;

			return RecordInfo.SortParentsWithChildren(RecordList);
		}
		#endregion

		#endregion
		#endregion
	}
}
