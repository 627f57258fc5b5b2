using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using Helpers.Space3D;
using MeasuringComponents;
using Microsoft.Win32;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPressPlugins;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace VisuPress.SeatMat
{
	public partial class Measurement :
		SeatMatPageBase,
		ISupportDataVisualization2Plugin,
		ISupportDataVisualizationPlugin,
		ISupportGeneralStatisticData2Plugin,
		ISupportGeneralStatisticDataPlugin,
		ISupportPageMenuIntegrationPlugin,
		ISupportMasterDataOperationPlugin,
		ISupportRecordDataOperationPlugin,
		ISupportRecordDataComparisionPlugin
	{
		private async Task< object > InitDownloadRecordDataSelection2()
		{
			if ( this.ConnectionManager == null )
				return null;

			if ( !this.CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet ||
				this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo == null ||
				this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId == null ||
				this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId == "" )
			{
				// No master selected/set
				return new List< DeviceFileInfo >();
			}

			if ( StartingPlayMode ||
				 StartingLiveMode ||
				 VisualizationMode.Play == this.CurrentVisualizationMode )
			{
				return new List< DeviceFileInfo >();
			}

			if ( this.DevRecordListWaitScreen == null )
				await ShowWaitScreenAsync( GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordList" ), 0 );
			else
				await ShowElementWaitScreen( this.DevRecordListWaitScreen, GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordList" ), 0 );

			this.DictDeviceRecordFiles.Clear();

			m_ReadDeviceFileListCancellationTokenSource = new CancellationTokenSource();
			for ( int i = 0; i < ( int )this.ConnectionManager.Connection.Clients.ConnectionCount; ++i )
			{
				// Update and read file list info from selected device.
				ReadFileListInfoResult readFileListResult = await this.UpdateAndReadFileListInfoAsync( i, this.ConnectionManager.Record.RecordsFolderOnDevice, this.DevRecordListWaitScreen, m_ReadDeviceFileListCancellationTokenSource.Token );

				switch( readFileListResult )
				{
					case ReadFileListInfoResult.Success:
						break;

					case ReadFileListInfoResult.OperationCanceled:
						break;

					default:
						if ( readFileListResult != ReadFileListInfoResult.IncompatibleOrNoDevice &&
							 readFileListResult != ReadFileListInfoResult.PathNotFound )
						{
							ErrorMessageDialog misMatchMessageDialog =
								new ErrorMessageDialog( string.Format( VPResX.VisuPressMainWindow.UpdateAndReadFileListInfoDialogText, readFileListResult.Stringified() ),
								VPResX.VisuPressMainWindow.UpdateAndReadFileListInfoDialogTitle );
							await misMatchMessageDialog.ShowAsync();
						}
						break;
				}
			}

			List< DeviceFileInfo > lstResultFiles = this.DictDeviceRecordFiles.Values.ToList();

			if ( lstResultFiles.Count >= VPResX.Settings.Default.TooMuchRecordsLimit &&
				 VPResX.Settings.Default.DontShowAgain_TooMuchRecords == false )
			{
				MessageDialogEx TooMuchRecordsQuestion = new MessageDialogEx(
					string.Format( this.GetPageStringResource( "TooMuchRecordsQuestionText" ), lstResultFiles.Count ),
					this.GetPageStringResource( "TooMuchRecordsQuestionTitle" ),
					MessageBoxButton.OK,
					MessageBoxImage.Information,
					MessageBoxResult.OK,
					this.GetPageStringResource( "DontShowAgainInformationText" ),
					false );
				await TooMuchRecordsQuestion.ShowAsync();
				VPResX.Settings.Default.DontShowAgain_TooMuchRecords = TooMuchRecordsQuestion.CheckboxChecked;
			}

			if ( VPResX.Settings.Default.ShowHardwareLogFiles )
			{
				// Read additional Hadware Logs and add to record list
				lstResultFiles.AddRange( await this.GetDeviceSystemFileList( VPResX.Settings.Default.HardwareLogFilesFolder, VPResX.Settings.Default.HardwareLogFilesExtension, this.DevRecordListWaitScreen ) );
			}

			// Sort newest record file first
			return lstResultFiles.OrderByDescending( x => x.TimestampUTC ).ToList();
		}

		private async Task OnDownloadRecordProgress( ConnectionManagerFtdiBase sender,
			int nSensorConnectionIndex, string filename, int percentDone )
		{
			await this.TackMainWindow.ChangeWaitScreenMessageAsync( string.Format( VPResX.VisuPressMainWindow.WaitScreenMsg_ReadFileData,
				percentDone ), -1 );
		}

		/// <summary>
		/// Get file list info from device.
		/// </summary>
		/// <param name="filePath">Path of file list on device.</param>
		protected async Task< ReadFileListInfoResult > UpdateAndReadFileListInfoAsync( int clientIdx, string filePath, WaitScreenCtrl waitScreenCtrl = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Variables.
			int nFileCount;
			List< string > lstAllFilenames;

			if ( waitScreenCtrl == null )
				await this.ShowWaitScreenAsync( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordList" ), 0 );
			else
				await this.ShowElementWaitScreen( waitScreenCtrl, this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordList" ), 0 );

			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				// Change mouse pointer.
				this.Cursor = Cursors.Wait;

				using ( Logger.LogInfoWhenExecutionTakesAtLestTimeSpanAsync( $"{nameof( this.UpdateAndReadFileListInfoAsync )}( {filePath} ) finished!" ) )
				{
					// Update file list info.
					if ( clientIdx == 0 )
						this.DictDeviceRecordFiles.Clear(); // To get latest files.
					nFileCount = await this.ConnectionManager.Files.GetNumberOfFiles( this.ConnectionManager.Connection.Clients.ClientAddressFromIndex( clientIdx ), filePath );

					// Check for success.
					if ( nFileCount > 0 )
					{
						// Variables.
						lstAllFilenames = new List< string >();

						// Read all file names first
						for ( int i = 0; i < nFileCount; i++ )
						{
							cancellationToken.ThrowIfCancellationRequested();

							// Read file data.
							string strFilename = await this.ConnectionManager.Files.GetFilenameByIndex( this.ConnectionManager.Connection.Clients.ClientAddressFromIndex( clientIdx ), filePath, i );
							lstAllFilenames.Add( strFilename );
						}

						// Here are my records!
						var res1 = lstAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == ".bin" ).ToList();
						var res2 = lstAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == ".info" ).ToList();
						var res3 = lstAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == ".tara" ).ToList();

						int iPerc = 0;
						for ( int i = 0; i < res1.Count; ++i )
						{
							cancellationToken.ThrowIfCancellationRequested();

							string stringy = res1[i];
							if ( stringy != null && stringy != "" && Path.GetExtension( stringy ).ToLower() == ".bin" )
							{
#if SECURE
								string serialnumber;
								if ( this.CurrentMasterData != null )
								{
									serialnumber = this.CurrentConnectionManager.Connection.GetConnectedDeviceInfo( clientIdx ).SerialNumber;
									if ( this.CurrentMasterData.IsConnectedDeviceAllowed( clientIdx, serialnumber ) == false )
									{
										// Current connected device is not allowed to connect for this master data.
										continue;
									}
								}
								else if ( VisuPress.Constants.SupportUnknownDevice == false )
								{
									// Unknown devices not allowed
									continue;
								}
#endif

								// Build info filename
								int iFileIndex_info = res2.IndexOf( stringy.Replace( Path.GetExtension( stringy ), ".info" ) );
								int iFileIndex_tara = res3.IndexOf( stringy.Replace( Path.GetExtension( stringy ), ".tara" ) );

								if ( iFileIndex_info != -1 ) // Info file exist
								{
									try
									{
#pragma warning disable 0162
										if ( Path.GetFileName( stringy ).StartsWith( InternalRecordFileNamePrefix ) )
										{
											bool bRecordExist = false;
											SeatMatDeviceFile info = new SeatMatDeviceFile( stringy, null, clientIdx );
											info.IsFromSupportedSensor = true;
											if ( info.IsInitialized )
											{
												if ( this.DictDeviceRecordFiles.ContainsKey( info.TimestampUTC ) )
												{
													this.DictDeviceRecordFiles[ info.TimestampUTC ].SetRecordExistOnClient( clientIdx, true );
												}
												else
												{
													Dictionary< string, string > dictRecInfo = await this.ConnectionManager.Record.GetRecordInfo( clientIdx, stringy );
													string RecordGuid = null;
													string PatientId = null;
													if ( dictRecInfo != null && dictRecInfo.TryGetValue( "RecordGuid", out RecordGuid ) && dictRecInfo.TryGetValue( "PatientId", out PatientId ) )
													{
														Guid MasterDataGuid = Guid.Empty;
														Guid RecordGuidGuid = Guid.Empty;

														if ( Guid.TryParse( info.MasterDataId, out MasterDataGuid ) &&
															 Guid.TryParse( RecordGuid, out RecordGuidGuid ) )
														{
															// Check if record is already in DB or record folder
															if ( this.VisuPressApp.UseDataBaseServer )
															{
																// Build RecordId
																string RecordId = RecordInfo.CreateRecordId( info.TimestampUTC, RecordGuidGuid );

																// Check if record already added to DB
																bRecordExist = await this.RecordAlreadyExist( MasterDataGuid, RecordId );
															}
															else
															{
																// Check if filename is already in record folder
																string strRecordFileName = info.FileNameLocal;
																bRecordExist = await RecordAlreadyExist( MasterDataGuid, null, strRecordFileName );
															}
														}
													}

													info.RecordExistLocally = bRecordExist;
													this.DictDeviceRecordFiles.Add( info.TimestampUTC, info );
												}
											}
										}
										else if ( Path.GetFileName( stringy ).StartsWith( VPResX.Settings.Default.PlantaPress_InternalRecordFileNamePrefix ) )
										{
											PlantaPressDeviceFile info = new PlantaPressDeviceFile( stringy, null, clientIdx );
											Guid MasterDataGuid = Guid.Empty;
											bool bRecordExist = false;
											if ( Guid.TryParse( info.MasterDataId, out MasterDataGuid ) )
											{
												if ( VisuPressApp.UseDataBaseServer )
													bRecordExist = await RecordAlreadyExist( MasterDataGuid, info.FileNameLocal, null );
												else
													bRecordExist = await RecordAlreadyExist( MasterDataGuid, null, info.FileNameLocal );
											}
											info.RecordExistLocally = bRecordExist;

											if ( info.IsInitialized )
											{
												if ( this.DictDeviceRecordFiles.ContainsKey( info.TimestampUTC ) )
												{
													this.DictDeviceRecordFiles[ info.TimestampUTC ].SetRecordExistOnClient( clientIdx, true );
												}
												else
												{
													this.DictDeviceRecordFiles.Add( info.TimestampUTC, info );
												}
											}
										}
#pragma warning restore 0162

										res1[i] = null;
										res2[iFileIndex_info] = null;
										if ( iFileIndex_tara != -1 )
										{
											res3[iFileIndex_tara] = null;
										}

										// Update wait screen message
										int iPercNew = ( 100 * i ) / res1.Count;
										if ( iPercNew > iPerc )
										{
											if ( waitScreenCtrl == null )
												await this.ChangeWaitScreenMessageAsync( string.Format( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordListProgress" ), iPercNew ), 0 );
											else
												await this.ChangeElementWaitScreenMessage( waitScreenCtrl, string.Format( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordListProgress" ), iPercNew ), 0 );
										}
										iPerc = iPercNew;
									}
									catch ( Exception e )
									{
										VisuPress.Logging.Logger.LogException( string.Format( "{0}( filePath:'{1}', waitScreenCtrl:'{2}' ) Create FileInfo failed unexpected!", nameof( this.UpdateAndReadFileListInfoAsync ), filePath, waitScreenCtrl ), e );
									}
								}
							}
						}
					}
				}
			}
			catch ( Exception e )
			{
				VisuPress.Logging.Logger.LogException( $"{nameof( this.UpdateAndReadFileListInfoAsync )}( filePath:'{filePath}', waitScreenCtrl:'{waitScreenCtrl}' ) failed unexpected!", e );
			}
			finally
			{
				// Restore mouse pointer.
				await Task.Delay( 10 ); // Workaround, because mouse pointer is restored without this delay.
				this.Cursor = Cursors.Arrow;

				// Hide wait screen.
				if ( waitScreenCtrl == null )
					await this.HideWaitScreenAsync();
				else
					this.HideElementWaitScreen( waitScreenCtrl );
			}

			// Done.
			return ReadFileListInfoResult.Success;
		}

		public List< DeviceFileInfo > DownloadFileList
		{
			get { return m_lstDownloadFiles; }
		}

		public int CurrentDownloadFileIndex
		{
			get { return m_CurrentDownloadFileIndex; }
		}

		public void FileDownloadAbortedByUser( object sender, string optionalFileTransferId )
		{
			// Abort all transfers
			if ( this.ConnectionManager != null )
			{
				this.ConnectionManager.Measure.CancelListeningData();
				this.ConnectionManager.Record.CancelProcessingDownloadData();
			}
		}

		protected async Task< bool > RemoveFiles( List< DeviceFileInfo > filesToRemove, bool doReloadListAfterRemoved = true )
		{
			bool bResult = false;

			await this.ShowWaitScreenAsync( this.GetPageStringResource( "WaitScreenMsg_RemoveFiles" ) );
			try
			{
				var cm = this.CurrentConnectionManager;

				if ( cm != null )
				{
					foreach ( DeviceFileInfo file in filesToRemove )
					{
						ushort clientAddr = cm.Connection.Clients.ClientAddressFromIndex( file.FirstFoundOnClientIndex );
						await cm.Files.DeleteFile( clientAddr, file.FilePathDevice );
					}
				}
				bResult = true;
			}
			catch ( Exception e )
			{
				VisuPress.Logging.Logger.LogException( $"{nameof( this.RemoveFiles )}() failed!", e );
				bResult = false;
			}
			finally
			{
				// Waitscreen is hidden within ReloadOriginalData!
				if ( doReloadListAfterRemoved )
				{
					await this.CurrentMasterDataCollection.ReloadOriginalData( this.CurrentMasterData.Id );
					// the mats' record list is read again
					await this.LoadDevRecordList();
				}
			}

			return bResult;
		}

		private async Task< bool > SelectionFinishedForDownload( object selectionResult, object selectionParameter )
		{
			bool bRes = false;

			try
			{
				FileSelectionResultType nextSelMode = FileSelectionResultType.Unknown;
				if ( selectionParameter != null && selectionParameter.GetType() == typeof( FileSelectionResultType ) )
				{
					nextSelMode = ( FileSelectionResultType )selectionParameter;
				}

				if ( nextSelMode != FileSelectionResultType.Unknown )
				{
					switch( nextSelMode )
					{
						case FileSelectionResultType.Load:
							if ( selectionResult != null && selectionResult.GetType() == typeof( List< DeviceFileInfo > ) )
							{
								List< DeviceFileInfo > lstDevFiles = ( List< DeviceFileInfo > )selectionResult;
								bRes = await this.StartFileDownload( lstDevFiles );
							}
							break;

						case FileSelectionResultType.Remove:
							if ( selectionResult != null && selectionResult.GetType() == typeof( List< DeviceFileInfo > ) )
							{
								List< DeviceFileInfo > lstDevFiles = ( List< DeviceFileInfo > )selectionResult;
								bRes = await this.RemoveFiles( lstDevFiles, false );
							}
							break;

						case FileSelectionResultType.RemoveAndReload:
							if ( selectionResult != null && selectionResult.GetType() == typeof( List< DeviceFileInfo > ) )
							{
								List< DeviceFileInfo > lstDevFiles = ( List< DeviceFileInfo > )selectionResult;
								bRes = await this.RemoveFiles( lstDevFiles );
							}
							break;

						case FileSelectionResultType.Cancel:
							await this.CurrentMasterDataCollection.ReloadOriginalData( this.CurrentMasterData.Id );
							await this.RefreshHasRecordState();
							this.CloseDownloadSelection();
							break;
					}
				}
			}
			catch ( Exception e )
			{
				await Logger.LogExceptionAsync( $"{nameof( this.SelectionFinishedForDownload )}(...) failed!", e );
			}
			finally
			{
				await this.HideWaitScreenAsync( false );
			}

			return bRes;
		}

		/// <summary>
		/// Get file list from device.
		/// </summary>
		/// <param name="filePath">Path of file list on device.</param>
		protected async Task< List< DeviceFileInfo > > GetDeviceFileList( string filePath, WaitScreenCtrl waitScreenCtrl = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Variables.
			int nFileCount;
			Dictionary< DateTime, DeviceFileInfo > tmpDictRecFiles = null;

			try
			{
				if ( waitScreenCtrl == null )
					await this.ShowWaitScreenAsync( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordList" ), 0 );
				else
					await this.ShowElementWaitScreen( waitScreenCtrl, this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordList" ), 0 );

				cancellationToken.ThrowIfCancellationRequested();

				// Change mouse pointer.
				this.Cursor = Cursors.Wait;

				// Get device file list.
				tmpDictRecFiles = new Dictionary< DateTime, DeviceFileInfo >();

				int iCustomRecPrefixLength = VPResX.Settings.Default.CustomRecordFileNamePrefixLength;
				int iCustomRecSuffixLength = VPResX.Settings.Default.CustomRecordFileNameSuffixLength;
				int iCustomRecFileDelimeterLength = VPResX.Settings.Default.CustomPrefixAndSuffixDelimeter.Length;

				string strRecordFileExt = ".bin";

				string strInfoFileExt = ".info";

				string strTaraInfoFileExt = ".tara";

				for ( int i = 0; i < ( int )this.ConnectionManager.Connection.Clients.ConnectionCount; ++i )
				{
					cancellationToken.ThrowIfCancellationRequested();

					if ( !this.ConnectionManager.Connection.IsCompatibleClientConnected( i ) )
						continue;

					ushort clientAddr = this.ConnectionManager.Connection.Clients.ClientAddressFromIndex( i );
					nFileCount = await this.ConnectionManager.Files.GetNumberOfFiles( clientAddr, filePath );

					if ( nFileCount > 0 )
					{
						string[] arrAllFilenames = new string[ nFileCount ];

						// Read all file names first
						for ( int j = 0; j < nFileCount; j++ )
						{
							cancellationToken.ThrowIfCancellationRequested();

							// Read file data.
							string strFilename = await this.ConnectionManager.Files.GetFilenameByIndex( clientAddr, filePath, j );

							arrAllFilenames[ j ] = strFilename;
						}
						for ( int j = 0; j < nFileCount; j++ )
						{
							cancellationToken.ThrowIfCancellationRequested();

							if ( arrAllFilenames[ j ] == null )
							{
								string strFilename = await this.ConnectionManager.Files.GetFilenameByIndex( clientAddr, filePath, j );

								if ( strFilename != null )
								{
									arrAllFilenames[ j ] = strFilename;
								}
							}
						}

						bool bCleanUpPossible = arrAllFilenames.IfAny( ( String ) null ) == false;


						List< string > lstPinshotFiles = arrAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == strRecordFileExt ).ToList();
						List< string > lstPinshotInfoFiles = arrAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == strInfoFileExt ).ToList();
						List< string > lstPinshotTaraFiles = arrAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == strTaraInfoFileExt ).ToList();

						int iPerc = 0;
						for ( int j = 0; j < lstPinshotFiles.Count; j++ )
						{
							cancellationToken.ThrowIfCancellationRequested();

							string strFilename = lstPinshotFiles[ j ];

							if ( strFilename != null && strFilename != "" && Path.GetExtension( strFilename ).ToLower() == strRecordFileExt )
							{
								// Build info filename
								string strInfoFileName = strFilename.Replace( Path.GetExtension( strFilename ), strInfoFileExt );
								string strTaraInfoFileName = strFilename.Replace( Path.GetExtension( strFilename ), strTaraInfoFileExt );
								{
									int iFileIndex_info = ( lstPinshotInfoFiles.IndexOf( strInfoFileName ) );
									int iFileIndex_tara = ( lstPinshotTaraFiles.IndexOf( strTaraInfoFileName ) );

									if ( iFileIndex_info != -1 ) // Info file exist
									{
										try
										{
											if ( Path.GetFileName( strFilename ).StartsWith( InternalRecordFileNamePrefix ) )
											{
												bool bRecordExist = false;
												SeatMatDeviceFile recInfo = new SeatMatDeviceFile( strFilename, null, i );
												recInfo.IsFromSupportedSensor = true;
												if ( recInfo.IsInitialized )
												{
													if ( tmpDictRecFiles.ContainsKey( recInfo.TimestampUTC ) )
													{
														tmpDictRecFiles[ recInfo.TimestampUTC ].SetRecordExistOnClient( i, true );
													}
													else
													{
														Dictionary< string, string > dictRecInfo = await this.ConnectionManager.Record.GetRecordInfo( i, strFilename );
														string RecordGuid = null;
														string PatientId = null;
														if ( dictRecInfo != null && dictRecInfo.TryGetValue( "RecordGuid", out RecordGuid ) && dictRecInfo.TryGetValue( "PatientId", out PatientId ) )
														{
															Guid MasterDataGuid = Guid.Empty;
															Guid RecordGuidGuid = Guid.Empty;

															if ( Guid.TryParse( recInfo.MasterDataId, out MasterDataGuid ) &&
																 Guid.TryParse( RecordGuid, out RecordGuidGuid ) )
															{
																// Check if record is already in DB or record folder
																if ( this.VisuPressApp.UseDataBaseServer )
																{
																	// Build RecordId
																	string RecordId = RecordInfo.CreateRecordId( recInfo.TimestampUTC, RecordGuidGuid );

																	// Check if record already added to DB
																	bRecordExist = await RecordAlreadyExist( MasterDataGuid, RecordId );
																}
																else
																{
																	// Check if filename is already in record folder
																	string strRecordFileName = recInfo.FileNameLocal;
																	bRecordExist = await RecordAlreadyExist( MasterDataGuid, null, strRecordFileName );
																}
															}
														}

														recInfo.RecordExistLocally = bRecordExist;
														tmpDictRecFiles.Add( recInfo.TimestampUTC, recInfo );
													}
												}
												else
												{
													continue;
												}
											}
											else if ( Path.GetFileName( strFilename ).StartsWith( VPResX.Settings.Default.PlantaPress_InternalRecordFileNamePrefix ) )
											{
												PlantaPressDeviceFile recInfo = new PlantaPressDeviceFile( strFilename, null, i );
												Guid MasterDataGuid = Guid.Empty;
												bool bRecordExist = false;
												if ( Guid.TryParse( recInfo.MasterDataId, out MasterDataGuid ) )
												{
													if ( VisuPressApp.UseDataBaseServer )
														bRecordExist = await RecordAlreadyExist( MasterDataGuid, recInfo.FileNameLocal, null );
													else
														bRecordExist = await RecordAlreadyExist( MasterDataGuid, null, recInfo.FileNameLocal );
												}
												recInfo.RecordExistLocally = bRecordExist;

												if ( recInfo.IsInitialized )
												{
													if ( tmpDictRecFiles.ContainsKey( recInfo.TimestampUTC ) )
													{
														tmpDictRecFiles[ recInfo.TimestampUTC ].SetRecordExistOnClient( i, true );
													}
													else
													{
														tmpDictRecFiles.Add( recInfo.TimestampUTC, recInfo );
													}
												}
												else
												{
													continue;
												}
											}

											lstPinshotFiles[ j ] = null;
											lstPinshotInfoFiles[ iFileIndex_info ] = null;
											if ( iFileIndex_tara != -1 )
											{
												lstPinshotTaraFiles[ iFileIndex_tara ] = null;
											}

											// Update wait screen message
											int iPercNew = ( 100 * j ) / lstPinshotFiles.Count;
											if ( iPercNew > iPerc )
											{
												if ( waitScreenCtrl == null )
													await this.ChangeWaitScreenMessageAsync( string.Format( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordListProgress" ), iPercNew ), 0 );
												else
													await this.ChangeElementWaitScreenMessage( waitScreenCtrl, string.Format( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceRecordListProgress" ), iPercNew ), 0 );
											}
											iPerc = iPercNew;
										}
										catch ( Exception e )
										{
											await VisuPress.Logging.Logger.LogExceptionAsync( $"{nameof( this.GetDeviceFileList )}() Create FileInfo failed unexpected!", e );

											// Keep this record and its files on the device.
											lstPinshotFiles[ j ] = null;
											lstPinshotInfoFiles[ iFileIndex_info ] = null;
											if ( iFileIndex_tara != -1 )
											{
												lstPinshotTaraFiles[ iFileIndex_tara ] = null;
											}
										}
									}
								}
							}
						}

						if ( bCleanUpPossible == true )
						{
							// Remove all files which have no matching record/info pair.
							foreach ( var file in lstPinshotFiles )
							{
								if ( file != null )
								{
									await this.ConnectionManager.Files.DeleteFile( clientAddr, file );
								}
							}
							foreach ( var file in lstPinshotInfoFiles )
							{
								if ( file != null )
								{
									await this.ConnectionManager.Files.DeleteFile( clientAddr, file );
								}
							}
							foreach ( var file in lstPinshotTaraFiles )
							{
								if ( file != null )
								{
									await this.ConnectionManager.Files.DeleteFile( clientAddr, file );
								}
							}
						}
					}
				}
			}
			catch ( OperationCanceledException )
			{
				await VisuPress.Logging.Logger.LogWarnAsync( $"{nameof( this.GetDeviceFileList )}() was canceled!" );
			}
			catch ( Exception e )
			{
				await VisuPress.Logging.Logger.LogExceptionAsync( $"{nameof( this.GetDeviceFileList )}() failed unexpected!", e );
			}
			finally
			{
				// Restore mouse pointer.
				await Task.Delay( 10 ); // Workaround, because mouse pointer is restored without this delay.
				this.Cursor = Cursors.Arrow;

				// Hide wait screen.
				if ( waitScreenCtrl == null )
					await this.HideWaitScreenAsync();
				else
					this.HideElementWaitScreen( waitScreenCtrl );
			}

			// Done.
			if ( tmpDictRecFiles == null )
				return new List< DeviceFileInfo >();

			return tmpDictRecFiles.Values.ToList();
		}

		protected async Task< List< DeviceFileInfo > > GetDeviceSystemFileList( string filePath, string targetFileExt, WaitScreenCtrl waitScreenCtrl = null )
		{
			List< DeviceFileInfo > lstResultFiles = new List< DeviceFileInfo >();

			try
			{
				if ( waitScreenCtrl == null )
					await this.ShowWaitScreenAsync( this.GetPageStringResource( "WaitScreenMsg_ReadDeviceFileList" ), 0 );
				else
					await this.ShowElementWaitScreen( waitScreenCtrl, this.GetPageStringResource( "WaitScreenMsg_ReadDeviceFileList" ), 0 );

				// Get device file list.
				for ( int i = 0; i < ( int )this.ConnectionManager.Connection.Clients.ConnectionCount; ++i )
				{
					if ( !this.ConnectionManager.Connection.IsCompatibleClientConnected( i ) )
						continue;

					ushort clientAddr = this.ConnectionManager.Connection.Clients.ClientAddressFromIndex( i );
					int nFileCount = await this.ConnectionManager.Files.GetNumberOfFiles( clientAddr, filePath );

					if ( nFileCount > 0 )
					{
						string[] arrAllFilenames = new string[ nFileCount ];
						for ( int j = 0; j < nFileCount; j++ )
						{
							// Read file data.
							string strFilename = await this.ConnectionManager.Files.GetFilenameByIndex( clientAddr, filePath, j );
							arrAllFilenames[ j ] = strFilename;
						}
						for ( int j = 0; j < nFileCount; j++ )
						{
							if ( arrAllFilenames[ j ] == null )
							{
								string strFilename = await this.ConnectionManager.Files.GetFilenameByIndex( clientAddr, filePath, j );
								if ( strFilename != null )
								{
									arrAllFilenames[ j ] = strFilename;
								}
							}
						}

						List< string > targetFilenames = new List< string >();

						if ( targetFileExt != null )
						{
							targetFilenames = arrAllFilenames.Where( x => x != null && Path.GetExtension( x ).ToLower() == targetFileExt ).ToList();
						}
						else
						{
							targetFilenames.AddRange( arrAllFilenames );
						}

						for ( int j = 0; j < targetFilenames.Count; j++ )
						{
							string strFilename = targetFilenames[ j ];

							if ( strFilename != null && strFilename != "" && Path.GetExtension( strFilename ).ToLower() == targetFileExt )
							{
								SeatMatSystemFile fileInfo = new SeatMatSystemFile( strFilename, null, i );
								fileInfo.IsFromSupportedSensor = true;
								if ( fileInfo.IsInitialized )
								{
									// Here are my files!
									lstResultFiles.Add( fileInfo );
								}
							}
						}
					}
				}
			}
			catch ( Exception e )
			{
				await VisuPress.Logging.Logger.LogExceptionAsync( string.Format( "{0}() failed unexpected!", nameof( this.GetDeviceSystemFileList ) ), e );
			}
			finally
			{
				// Restore mouse pointer.
				await Task.Delay( 10 ); // Workaround, because mouse pointer is restored without this delay.
				this.Cursor = Cursors.Arrow;

				// Hide wait screen.
				if ( waitScreenCtrl == null )
					await this.HideWaitScreenAsync();
				else
					this.HideElementWaitScreen( waitScreenCtrl );
			}

			// Done.
			return lstResultFiles;
		}

		private ObservableCollection< MatrixIMUData > CurrentIMUData
		{
			get
			{
				return new ObservableCollection< MatrixIMUData >( this.m_lstCurrentIMUData );
			}
		}

		public Visibility IMUVisibilityAll
		{
			get
			{
				if ( this.m_IMUVisibility.IfAny( Visibility.Visible ) )
					return Visibility.Visible;
				else
					return Visibility.Collapsed;
			}
		}

		private bool ResetIMUData()
		{
			if ( m_lstCurrentIMUData == null )
			{
				m_lstCurrentIMUData = new List< MatrixIMUData >();
			}
			else
			{
				m_lstCurrentIMUData.Clear();
			}

			for ( int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i++ )
			{
				m_lstCurrentIMUData.Add( new MatrixIMUData() );
				m_IMUVisibility[ i ] = Visibility.Collapsed;
			}
			UpdateIMUData();

			return true;
		}


		/// <summary>
		/// Initialization of IMU data view.
		/// </summary>
		private void InitializeIMUDataView()
		{
			// Parameter check.
			if ( this.CurrentDeviceSetInfo != null )
			{
				// Show IMU view depending on device set info data.
				for ( int nSensorConnectionIndex = 0; nSensorConnectionIndex < ( int )( this.ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount ); nSensorConnectionIndex++ )
				{
					if ( this.CurrentDeviceSetInfo.IsSensorDataDefined( nSensorConnectionIndex ) == true )
					{
						if ( ( this.CurrentDeviceSetInfo.GetIMUDataSupportedVersion( nSensorConnectionIndex ) == "1.0" ) && ( VPResX.Settings.Default.IMU_Support_Enabled == true ) )
						{
							this.m_IMUVisibility[ nSensorConnectionIndex ] = Visibility.Visible;
						}
						else
						{
							this.m_IMUVisibility[ nSensorConnectionIndex ] = Visibility.Collapsed;
						}
					}
				}
			}
		}

		/// <summary>
		/// Update of IMU data view.
		/// </summary>
		private void UpdateIMUData()
		{
			// Update IMU View
			this.NotifyPropertyChanged( "CurrentIMUData" );
			this.NotifyPropertyChanged( "IMUVisibilityAll" );
			this.NotifyPropertyChanged( "Device0IMUAcceleration" );
			this.NotifyPropertyChanged( "Device0IMUMagneticFieldStrength" );
			this.NotifyPropertyChanged( "Device0IMUAngularRate" );
			this.NotifyPropertyChanged( "Device0IMUEulerAngles" );
			this.NotifyPropertyChanged( "Device0IMUQuaternion" );
			this.NotifyPropertyChanged( "Device0IMULinearAcceleration" );
			this.NotifyPropertyChanged( "Device0IMUGravityVector" );
			this.NotifyPropertyChanged( "Device0IMUTemperature" );
		}

		private async Task< bool > ConnectionManager_OnNewIMUData( int nSensorConnectionIndex, MatrixIMUData newValues, DateTime timeStamp )
		{
			try
			{
				if ( this.CurrentDeviceSetInfo != null &&
					this.CurrentDeviceSetInfo.IsSensorDataDefined( nSensorConnectionIndex ) == true &&
					this.m_lstCurrentIMUData != null )
				{
					int nSensorPositionId = this.CurrentDeviceSetInfo.GetSensorDataByIndex( nSensorConnectionIndex ).SensorPositionId;

					m_lstCurrentIMUData[ nSensorPositionId ] = newValues;

					this.UpdateIMUData();
				}
			}
			catch ( Exception e )
			{
				await Logger.LogExceptionAsync( $"{nameof( this.ConnectionManager_OnNewIMUData )}(...) failed!", e );
			}

			// Done.
			return true;
		}

		/// <summary>
		/// Gets the IMU data acceleration of sensor with index 0 in text format.
		/// </summary>
		public string Device0IMUAcceleration
		{
			get
			{
				if ( this.ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null )
				{
					return string.Format( "{0} / {1} / {2}",
						( Device0IMUAccelerationMultipliers.Y * m_lstCurrentIMUData[0].Data.Acceleration.Y ).ToString( "F1" ),
						( Device0IMUAccelerationMultipliers.Z * m_lstCurrentIMUData[0].Data.Acceleration.Z ).ToString( "F1" ),
						( Device0IMUAccelerationMultipliers.X * m_lstCurrentIMUData[0].Data.Acceleration.X ).ToString( "F1" ) );
				}
				return "0 / 0 / 0";
			}
		}

		/// <summary>
		/// Gets the IMU data magnetic field strength of sensor with index 0 in text format.
		/// </summary>
		public string Device0IMUMagneticFieldStrength
		{
			get
			{
				if ( this.ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null )
				{
					return string.Format( "{0} / {1} / {2}",
						m_lstCurrentIMUData[0].Data.MagneticFieldStrength.X.ToString( "F1" ),
						m_lstCurrentIMUData[0].Data.MagneticFieldStrength.Y.ToString( "F1" ),
						m_lstCurrentIMUData[0].Data.MagneticFieldStrength.Z.ToString( "F1" ) );
				}
				return "0 / 0 / 0";
			}
		}

		/// <summary>
		/// Gets the IMU data angular rate of sensor with index 0 in text format.
		/// </summary>
		public string Device0IMUAngularRate
		{
			get
			{
				if ( this.ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null )
				{
					return string.Format( "{0} / {1} / {2}",
						m_lstCurrentIMUData[0].Data.AngularRate.X.ToString( "F1" ),
						m_lstCurrentIMUData[0].Data.AngularRate.Y.ToString( "F1" ),
						m_lstCurrentIMUData[0].Data.AngularRate.Z.ToString( "F1" ) );
				}
				return "0 / 0 / 0";
			}
		}
	}
}
