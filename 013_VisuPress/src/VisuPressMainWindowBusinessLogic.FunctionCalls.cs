/*
 * Turns function calls received from outside into navigation inside the main window, choosing the
 * branch by the call's request type. The optional string parameters are read from the request
 * dictionary and logged. Every call except an error response is rejected while a top-most screen
 * is visible. An error response to a subscription triggers a resubscription. The customer branches
 * map an account number to a master data id, set it as the active id on the shared master data
 * collection, store a record selector in the customer's RecordFileToOpen, then activate a menu
 * item and navigate the page frame to its page.
 */
using VisuPress.Logging;
using VisuPress.CoreTypes;
using MasterDataComponents;
using VPResX;
using Helpers.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Diagnostics.Eventing.Reader;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.IO.Compression;
using System.ServiceModel;

using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.Navigation;
using Talmevio.AppConstructionKit.AppControls;
using Microsoft.Win32;

using Newtonsoft.Json;

namespace VisuPress
{
	public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
	{
		/// <summary>
		/// Processes one function call from start to finish. A null call is ignored without
		/// logging. Exceptions inside the navigation branches are swallowed, so a failed call
		/// leaves no trace beyond the log lines written before the branch.
		/// </summary>
		public async Task RaisePlantaPressFunctionCallAsync(FunctionCallInfo functionCall)
		{
			if (functionCall == null) return;

			Logger.LogInfo("New FunctionCall received: " + functionCall.RequestType.Stringified());

			string strErrorMessage = null;
			// Each optional parameter stays null when its key is absent, and it is logged only
			// when present. The branches below test these locals instead of reading the dictionary
			// again.
			if (functionCall.RequestParameter.TryGetValue("ErrorMessage", out strErrorMessage)) Logger.LogInfo("ErrorMessage: " + strErrorMessage);

			string strOriginalRequestType = null;
			if (functionCall.RequestParameter.TryGetValue("OriginalRequestType", out strOriginalRequestType)) Logger.LogInfo("OriginalRequestType: " + strOriginalRequestType);

			string strRefreshList = null;
			bool blnRefreshList = false;
			if (functionCall.RequestParameter.TryGetValue("RefreshList", out strRefreshList))
			{
				// The comparison ignores case, so "True" or "TRUE" enables a refresh. Any other
				// value, including null or "1", leaves the flag false, but the raw value is still
				// logged.
				if (null != strRefreshList && strRefreshList.ToLower() == "true") blnRefreshList = true;
				Logger.LogInfo("RefreshList: " + strRefreshList);
			}

			string strSensorTypeId = null;
			if (functionCall.RequestParameter.TryGetValue("SensorTypeId", out strSensorTypeId)) Logger.LogInfo("SensorTypeId: " + strSensorTypeId);

			string strCustomerId = null;
			if (functionCall.RequestParameter.TryGetValue("CustomerId", out strCustomerId)) Logger.LogInfo("CustomerId: " + strCustomerId);

			string strRecordId = null;
			if (functionCall.RequestParameter.TryGetValue("RecordId", out strRecordId)) Logger.LogInfo("RecordId: " + strRecordId);

			string strChildRecordId = null;
			if (functionCall.RequestParameter.TryGetValue("ChildRecordId", out strChildRecordId)) Logger.LogInfo("ChildRecordId: " + strChildRecordId);

			// check if another top-most screen is open (modality check) and show error dialog
			if ((TackMainWindow.GetVisibleTopMostScreens().Count > 0) && (functionCall.RequestType != VisuPressFunctionType.ErrorResponse))
			{
				// Error responses get past the modality check so that a lost subscription can
				// still be renewed while a dialog is open. All other request types show the
				// rejection dialog and return without acting.
				await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorRejectFunctionCallDialogText, VPResX.VisuPressMainWindow.ErrorRejectFunctionCallDialogTitle).ShowAsync();
				return;
			}

			if(functionCall.RequestType == VisuPressFunctionType.ErrorResponse)
			{
				// Only an error whose original request was a subscription response is handled.
				// Error responses for any other request type are logged above and otherwise
				// ignored.
				if (functionCall.RequestParameter["OriginalRequestType"] == VisuPressFunctionType.SubscriptionResponse.ToString())
				{
                    Logger.LogInfo(functionCall.RequestParameter["ErrorMessage"]);
                    // The handler waits three seconds before resubscribing with the instance id
                    // from the settings, so a repeated failure leads to retries no faster than one
                    // every three seconds.
                    await Task.Delay(3000);
                    // resubscribe to message receiver
                    await VisuPressApp.FunctionsWebAPIClient.SubscribeFunctionsAPI(VPResX.Settings.Default.VisuPressInstanceId);
                }
			}
			else if(functionCall.RequestType == VisuPressFunctionType.OpenCustomerList)
			{
				try
				{
					// If the overview menu item cannot be found, nothing is shown or navigated.
					// The finally block still hides the wait screen.
					NavigationMenuItem mdoMainMenuItem = NavigationMenu.MainMenu.GetMenuItem("MasterDataOverview_MenuItem");

					if (mdoMainMenuItem != null)
					{
						if (blnRefreshList)
						{
							// The wait screen stays up while the collection reloads.
							// ShowLoadedDatabasePercent is passed in as the progress callback for
							// the load.
							await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);
							await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(ShowLoadedDatabasePercent);
						}
		
						// Without a refresh, the handler navigates only when the overview is not
						// already active. With a refresh it always navigates. For example,
						// RefreshList "true" on an active overview reloads the data and navigates
						// again, while "false" on the same overview does nothing.
						if (blnRefreshList || !NavigationMenu.MainMenu.IsActivated(mdoMainMenuItem))
						{
							NavigationMenu.MainMenu.Activate(mdoMainMenuItem);
							TackMainWindow.PageFrame.Navigate(mdoMainMenuItem.LinkPage);

							// The page content is refreshed after navigation so that the page
							// shows the data just reloaded, not what it held before.
							if (blnRefreshList) TackMainWindow.PageFrame.RefreshPageContent();
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// The wait screen is hidden in finally, which also covers an exception thrown
					// during the reload. It is called even when no wait screen was shown.
					await TackMainWindow.HideWaitScreenAsync();
				}
			}
			else if(functionCall.RequestType == VisuPressFunctionType.OpenCustomersMasterDataView)
			{
				try
				{
					// A missing or empty account number gets the master-data-not-found dialog, the
					// same one shown when the lookup finds no customer.
					if (null != strCustomerId && strCustomerId != "")
					{
						NavigationMenuItem mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("MasterDataDetails_MenuItem");
						if ((mdrMenuItem != null) && !NavigationMenu.MainMenu.IsActivated(mdrMenuItem))
						{
							// A return value of Guid.Empty means no customer matched the account
							// number. In that case no active id is set and no navigation takes
							// place.
							Guid customerId = GetCustomerIdByAccountNumber(strCustomerId);
							if (!customerId.Equals(Guid.Empty))
							{
								// The active id on the shared collection is set before the menu
								// item is activated and the page is navigated to.
								VisuPressApp.CurrentMasterDataCollection.ActiveDataId = customerId;
								NavigationMenu.SubMenu.Activate(mdrMenuItem);
								TackMainWindow.PageFrame.Navigate(mdrMenuItem.LinkPage);
							}
							else
							{
								await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
							}
						}
					}
					else
                    {
						await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
					}

				}
				catch (Exception)
				{
				}
				finally
				{
					await TackMainWindow.HideWaitScreenAsync();
				}
			}
            else if(functionCall.RequestType == VisuPressFunctionType.OpenCustomersMeasuringView)
            {
				try
				{
					if (null != strCustomerId && strCustomerId != "")
					{
						// The PlantaPress measurement item is the default. SensorTypeId is
						// compared in lower case, so "SeatMat" selects the seat mat item. An
						// unrecognised value, such as "foot", keeps the default.
						NavigationMenuItem mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");

						if (null != strSensorTypeId)
						{
							if (strSensorTypeId.ToLower() == "plantapress")
							{
								mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
							}
							if (strSensorTypeId.ToLower() == "seatmat")
							{
								mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("SeatMat_Measurement_MenuItem");
							}
							if (strSensorTypeId.ToLower() == "bedmat")
							{
								mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("bed_Measurement_MenuItem");
							}
						}
						// If the chosen item is already active, the call does nothing: no lookup,
						// no dialog and no navigation.
						if ((mdrMenuItem != null) && !NavigationMenu.MainMenu.IsActivated(mdrMenuItem))
						{
							Guid customerId = GetCustomerIdByAccountNumber(strCustomerId);
							if (!customerId.Equals(Guid.Empty))
							{
								// The entry found for the id is cast to HumanPatientData so that
								// RecordFileToOpen can be set on it.
								HumanPatientData customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(customerId);
								VisuPressApp.CurrentMasterDataCollection.ActiveDataId = customerId;

								// "new" is the selector that this branch stores before navigating.
								// The record list branch stores "*", the download branch stores
								// "download", and the record data branch stores a record path.
								customer.RecordFileToOpen = "new";
								NavigationMenu.SubMenu.Activate(mdrMenuItem);
								TackMainWindow.PageFrame.Navigate(mdrMenuItem.LinkPage);
							}
							else
							{
								await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
							}
						}
					}
					else
					{
						await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					await TackMainWindow.HideWaitScreenAsync();
				}
			}
			else if(functionCall.RequestType == VisuPressFunctionType.OpenCustomersRecordList)
            {
				try
				{
					if (null != strCustomerId && strCustomerId != "")
					{
						// The menu item is chosen from SensorTypeId in the same way as in the
						// measuring branch. Only the stored selector differs.
						NavigationMenuItem mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");

						if (null != strSensorTypeId)
						{
							if (strSensorTypeId.ToLower() == "plantapress")
							{
								mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
							}
							if (strSensorTypeId.ToLower() == "seatmat")
							{
								mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("SeatMat_Measurement_MenuItem");
							}
							if (strSensorTypeId.ToLower() == "bedmat")
							{
								mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("bed_Measurement_MenuItem");
							}
						}
						if ((mdrMenuItem != null) && !NavigationMenu.MainMenu.IsActivated(mdrMenuItem))
						{
							Guid customerId = GetCustomerIdByAccountNumber(strCustomerId);
							if (!customerId.Equals(Guid.Empty))
							{
								HumanPatientData customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(customerId);
								VisuPressApp.CurrentMasterDataCollection.ActiveDataId = customerId;

								// "*" is written here where the measuring branch writes "new". The
								// rest of the sequence is the same.
								customer.RecordFileToOpen = "*";
								NavigationMenu.SubMenu.Activate(mdrMenuItem);
								TackMainWindow.PageFrame.Navigate(mdrMenuItem.LinkPage);
							}
							else
							{
								await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
							}
						}
					}
					else
					{
						await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
					}

				}
				catch (Exception)
				{
				}
				finally
				{
					await TackMainWindow.HideWaitScreenAsync();
				}
			}
			else if(functionCall.RequestType == VisuPressFunctionType.OpenCustomersDownloadView)
            {
                try
                {
                    if (null != strCustomerId && strCustomerId != "")
                    {
                        // The PlantaPress measurement item is always used, and SensorTypeId is not
                        // consulted here.
                        NavigationMenuItem mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");

                        // There is no already-activated check in this branch, so the lookup and
                        // navigation run even when the item is active.
                        if (mdrMenuItem != null)
                        {
                            Guid customerId = GetCustomerIdByAccountNumber(strCustomerId);
                            if (!customerId.Equals(Guid.Empty))
                            {
                                HumanPatientData customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(customerId);
                                VisuPressApp.CurrentMasterDataCollection.ActiveDataId = customerId;

                                // "download" is stored as the selector before the measurement page
                                // is navigated to.
                                customer.RecordFileToOpen = "download";
                                NavigationMenu.SubMenu.Activate(mdrMenuItem);
                                TackMainWindow.PageFrame.Navigate(mdrMenuItem.LinkPage);
                            }
                            else
                            {
                                await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                            }
                        }
                    }
                    else
                    {
                        await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    await TackMainWindow.HideWaitScreenAsync();
                }
            }
			else if(functionCall.RequestType == VisuPressFunctionType.OpenCustomersRecordDataView)
            {
				try
				{
					if (null != strCustomerId && strCustomerId != "")
					{
						// Once the account number is present, a missing or empty record id gets
						// the separate record-not-found dialog rather than the master data one.
						if (null != strRecordId && strRecordId != "")
						{
							// This branch always targets the PlantaPress measurement item,
							// whatever SensorTypeId holds.
							NavigationMenuItem mdrMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
							if (null != mdrMenuItem)
							{
								Guid customerId = GetCustomerIdByAccountNumber(strCustomerId);
								if (!customerId.Equals(Guid.Empty))
								{
									HumanPatientData customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(customerId);
									VisuPressApp.CurrentMasterDataCollection.ActiveDataId = customerId;

									// The selector is the record id, with a child id appended
									// after a slash when one is given. For example, RecordId "R7"
									// with ChildRecordId "C2" gives "R7/C2", and with no child id
									// it stays "R7".
									string strSelectRecordFile = strRecordId;
									if (null != strChildRecordId && strChildRecordId != "")
									{
										strSelectRecordFile += "/" + strChildRecordId;
									}

									customer.RecordFileToOpen = strSelectRecordFile;
									NavigationMenu.SubMenu.Activate(mdrMenuItem);
									TackMainWindow.PageFrame.Navigate(mdrMenuItem.LinkPage);
								}
								else
								{
									await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
								}
							}
						}
						else
						{
							await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorRecordDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorRecordDataNotFoundDialogTitle).ShowAsync();
						}
					}
					else
					{
						await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, VPResX.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
					}

				}
				catch (Exception)
				{
				}
				finally
				{
					// The wait screen is hidden in finally, as in the other branches, whether the
					// call navigated, showed a dialog or threw.
					await TackMainWindow.HideWaitScreenAsync();
				}
			}
		}
	}
}
