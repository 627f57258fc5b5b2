/*
 * Turns each firmware update state reported by FtdiCommunication into page feedback: a wait screen
 * for each stage that starts, and an error or confirmation dialog when a stage finishes. The
 * returned flag is false when a stage failed or the user declined to go on, and true otherwise,
 * including for states the switch does not list. The stages covered are extracting and reading the
 * update package, the master and client device checks, and the per-operation update run. The
 * current state is kept in m_CurrentUpdateState, and the confirmation dialog shows the file name
 * held in m_strUpdateFilepathName.
 */
using System.Runtime.CompilerServices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Threading;
using System.Threading.Tasks;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using System.Windows.Media.Animation;

using VisuPress;

namespace VisuPress
{
    /// <summary>
    /// Page Settings.
    /// </summary>
    public partial class Settings : VisuPressAppPage, IVisuPressPage
    {
        /// <summary>
        /// successState is only read by the Finish cases; result carries free text or a number
        /// depending on the state, and null is tolerated everywhere.
        /// </summary>
        private async Task<bool> UpdateFirmware(FtdiCommunication.UpdateState eUpdateState, bool successState, string result)
        {
            // The state is stored before any await, so other members of the page see the step now
            // being handled while its dialogs are still open.
            this.m_CurrentUpdateState = eUpdateState;
            switch (this.m_CurrentUpdateState)
            {
                case FtdiCommunication.UpdateState.StartExtractUpdatePackage:
                    // The resource text gets the value 0 for its first placeholder.
                    await this.ShowWaitScreenAsync(string.Format(GetPageStringResource("WaitScreenMessageExtractUpdateFile"), 0));
                    break;

                case FtdiCommunication.UpdateState.FinishExtractUpdatePackage:
                    // The wait screen is hidden before the error dialog is shown, so the dialog is
                    // not left behind it.
                    await this.HideWaitScreenAsync();
                    if (!successState)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("FirmwareUpdateReadFileFailedDialogText"), GetPageStringResource("FirmwareUpdateReadFileFailedDialogTitle")).ShowAsync(false);
                        return false;
                    }
                    break;

                case FtdiCommunication.UpdateState.StartProcessUpdatePackage:
                    await this.ShowWaitScreenAsync(string.Format(GetPageStringResource("WaitScreenMessageReadUpdateFile"), 0));
                    break;

                case FtdiCommunication.UpdateState.FinishProcessUpdatePackage:
                    await this.HideWaitScreenAsync();
                    if (!successState)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("FirmwareUpdateReadFileFailedDialogText"), GetPageStringResource("FirmwareUpdateReadFileFailedDialogTitle")).ShowAsync(false);
                        return false;
                    }
                    // After a good read the user must confirm; result is shown next to the file
                    // path, with "???" when null. No is the default, and any answer other than Yes
                    // returns false.
                    if (await new MessageDialog(string.Format(GetPageStringResource("QueryFirmwareUpdateStartDialogText"), this.m_strUpdateFilepathName, result ?? "???"),
                                                 GetPageStringResource("QueryFirmwareUpdateStartDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                    {
                        DialogButtons = MessageBoxButton.YesNo,
                        DialogIcon = MessageBoxImage.Question,
                        DefaultButton = MessageBoxResult.No
                    }.ShowAsync(false) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    break;

                case FtdiCommunication.UpdateState.StartMasterDeviceCheck:
                    await this.ShowWaitScreenAsync(GetPageStringResource("WaitScreenMessageUpdateSearchDevices_Clients"));                    
                    break;

                case FtdiCommunication.UpdateState.FinishMasterDeviceCheck:
                    // When the master check succeeds nothing happens here, and the wait screen
                    // stays up for the client check. When it fails, OK goes on to the break
                    // (returns true), while Cancel or closing the dialog hides the wait screen and
                    // returns false.
                    if (!successState)
                    {
                        if (await new MessageDialog(GetPageStringResource("ConnectOnlyOneMasterFirmwareUpdateDialogText"),
                                                    GetPageStringResource("ConnectOnlyOneMasterFirmwareUpdateDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                        {
                            DialogButtons = MessageBoxButton.OKCancel,
                            DialogIcon = MessageBoxImage.Hand,
                            DefaultButton = MessageBoxResult.Cancel
                        }.ShowAsync(false) != MessageBoxResult.OK)
                        {
                            await this.HideWaitScreenAsync();
                            return false;
                        }                        
                    }
                    break;

                case FtdiCommunication.UpdateState.StartClientDeviceCheck:                    
                    await this.ShowWaitScreenAsync(GetPageStringResource("WaitScreenMessageUpdateSearchDevices_Clients"));
                    break;

                // As with the master check, success keeps the wait screen visible and simply
                // continues.
                case FtdiCommunication.UpdateState.FinishClientDeviceCheck:                    
                    if (successState)
                    {
                        break;
                    }
                    // The failure text is matched by case-sensitive substrings in this order, and
                    // the first match wins. A null result becomes "???", which matches none of
                    // them and ends in the generic error branch.
                    string strErrorMessageBatteryFailure = result ?? "???";
                    // The first three cases can be overridden: OK reaches the break at the end of
                    // the case and the update continues, while any other answer hides the wait
                    // screen and stops it.
                    if (strErrorMessageBatteryFailure.Contains("Not all needed clients found"))
                    {
                        if (await new MessageDialog(GetPageStringResource("ConnectMissingClientsFirmwareUpdateDialogText"),
                                                    GetPageStringResource("ConnectMissingClientsFirmwareUpdateDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                        {
                            DialogButtons = MessageBoxButton.OKCancel,
                            DialogIcon = MessageBoxImage.Hand,
                            DefaultButton = MessageBoxResult.Cancel
                        }.ShowAsync(false) != MessageBoxResult.OK)
                        {                            
                            await this.HideWaitScreenAsync();
                            return false;
                        }
                    }
                    else if (strErrorMessageBatteryFailure.Contains("To many clients found"))
                    {
                        if (await new MessageDialog(GetPageStringResource("ConnectToManyClientsFirmwareUpdateDialogText"),
                                                    GetPageStringResource("ConnectToManyClientsFirmwareUpdateDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                        {
                            DialogButtons = MessageBoxButton.OKCancel,
                            DialogIcon = MessageBoxImage.Hand,
                            DefaultButton = MessageBoxResult.Cancel
                        }.ShowAsync(false) != MessageBoxResult.OK)
                        {
                            await this.HideWaitScreenAsync();
                            return false;
                        }                        
                    }
                    else if (strErrorMessageBatteryFailure.Contains("No client found with address"))
                    {
                        if (await new MessageDialog(GetPageStringResource("ConnectMissingClientFirmwareUpdateDialogText"),
                                                    GetPageStringResource("ConnectMissingClientFirmwareUpdateDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                        {
                            DialogButtons = MessageBoxButton.OKCancel,
                            DialogIcon = MessageBoxImage.Hand,
                            DefaultButton = MessageBoxResult.Cancel
                        }.ShowAsync(false) != MessageBoxResult.OK)
                        {
                            await this.HideWaitScreenAsync();
                            return false;
                        }
                    }
                    else if (strErrorMessageBatteryFailure.Contains("Error on clients with address"))
                    {
                        string strAddress = "?";
                        // The address is whatever follows the single colon. For example, "Error on
                        // clients with address: 7" splits into two parts and shows " 7" with its
                        // leading space. Text with no colon or with more than one shows "?".
                        string[] strParts = strErrorMessageBatteryFailure.Split(':');
                        if ((null != strParts) && (2 == strParts.Length))
                        {
                            strAddress = strParts[1];
                        }
                        // Error and low-battery results are not negotiable: the error dialog is
                        // shown, then the wait screen is hidden, and false is returned.
                        await new ErrorMessageDialog(string.Format(GetPageStringResource("ErrorWhileCheckBatteryStateDialogText"), strAddress),
                                                     GetPageStringResource("ErrorWhileCheckBatteryStateDialogTitle")).ShowAsync(false);
                        await this.HideWaitScreenAsync();
                        return false;
                    }
                    else if (strErrorMessageBatteryFailure.Contains("Battery to low on clients with address"))
                    {
                        string strAddress = "?";
                        string[] strParts = strErrorMessageBatteryFailure.Split(':');
                        if ((null != strParts) && (2 == strParts.Length))
                        {
                            strAddress = strParts[1];
                        }
                        // The third format argument is the configured minimum battery level, so
                        // the message can state the required threshold.
                        await new ErrorMessageDialog(string.Format(GetPageStringResource("ErrorBatteryStateToLowDialogText"), strAddress, VPResX.Settings.Default.MinimumBatteryStateForFirmwareUpdate),
                                                     GetPageStringResource("ErrorBatteryStateToLowDialogTitle")).ShowAsync(false);
                        await this.HideWaitScreenAsync();
                        return false;
                    }
                    else
                    {
                        // Any unrecognised failure text lands here and always stops the update.
                        await new ErrorMessageDialog(GetPageStringResource("ErrorWhileClientCheckDialogText"),
                                                     GetPageStringResource("ErrorWhileClientCheckDialogTitle")).ShowAsync(false);
                        await this.HideWaitScreenAsync();                        
                        return false;
                    }
                    // Only reached after the user pressed OK in one of the first three
                    // client-check cases.
                    break;

                case FtdiCommunication.UpdateState.RunningUpdateOperation:
                    // result is read as an index into UpdateOperations. A null or unparsable value
                    // leaves it at 0 because TryParse writes 0 on failure, so the first operation
                    // is shown. A parsed value must be a valid index into the list.
                    Int32 nSensorsToUpdate = 0;
                    if (null != result)
                    {
                        int.TryParse(result, out nSensorsToUpdate);
                    }                    
               
                    // The operation's info string fills the first placeholder and 0 the second.
                    await this.ShowWaitScreenAsync(string.Format(GetPageStringResource("WaitScreenMessageUpdateRunning"),
                                                                 this.ConnectionManager.DeviceSetup.Update.UpdateOperations[nSensorsToUpdate].GetInfoString(GetPageStringResource), 0));                    
                    break;
                case FtdiCommunication.UpdateState.FinishUpdateOperation:
                    Int32 nSensorToUpdate = 0;
                    if (null != result)
                    {
                        int.TryParse(result, out nSensorToUpdate);
                    }

                    // Only the text of the already open wait screen is changed. Nothing in this
                    // method hides it after the final operation.
                    await this.ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageUpdateFinishedWaitForRestart"),
                                                                          this.ConnectionManager.DeviceSetup.Update.UpdateOperations[nSensorToUpdate].GetInfoString(GetPageStringResource)));
                    break;

            }
            // Every path that did not return false above ends here and reports that the update may
            // continue.
            return true;
        }
    }
}
