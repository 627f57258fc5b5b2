/*
 * Runs the action bar commands on the selected cards: export, delete and add tag. Each click
 * handler claims the shared AsyncBtnLock guard, awaits its worker and logs any exception. It then
 * always releases the guard and hides the wait screen. The workers read IsSelected from
 * FilteredDataItems and expand a selected tag to every record in the collection that carries it.
 * After a successful delete or tag addition, the handler reloads the collection, clears the
 * selection and calls InitSearch so the lists show the stored data again.
 */
using Helpers;
using MasterDataComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VPResX;

namespace VisuPress
{
    //
    // Summary:
    //     Interaction logic for MasterDataOverview.xaml
    public partial class MasterDataOverview
    {
        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The check and the set happen together under the lock, so two quick clicks cannot
            // both pass, and a click during a running action returns at once.
            lock (AsyncBtnLock)
            {
                if (!IsAsyncBtnClickFinished)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                try
                {
                    await ExportSelectedData();
                }
                catch (Exception ex)
                {
                    // Only logged here, because ExportSelectedData shows an error dialog for the
                    // exceptions it catches itself.
                    await Logger.LogExceptionAsync("ExportSelectedData(...) failed! ", ex);
                }
            }
            finally
            {
                // Released in finally, so a failed export does not block the other action buttons.
                IsAsyncBtnClickFinished = true;
                await HideWaitScreenAsync();
            }
        }

        /// <summary>
        /// Exports the selected records to a file the user picks. The collection writes an export
        /// file while progress shows on the wait screen. A save dialog then copies that file to the
        /// chosen path. The method returns false when the export or the copy fails, and true once
        /// the dialog loop ends, which includes a cancelled save. The temporary export folder is
        /// removed at the end in every case.
        /// </summary>
        public async Task<bool> ExportSelectedData()
        {
            var ret = false;
            try
            {
                // A selected record adds its own id. A selected tag adds the id of each record
                // carrying it, so a record with two selected tags is listed twice.
                var selectedHPDIdList = new List<Guid>();
                foreach (var dataItem in FilteredDataItems)
                {
                    if (dataItem.IsSelected)
                    {
                        if (dataItem.IsMasterData)
                        {
                            selectedHPDIdList.Add(dataItem.MasterData.Id);
                        }
                        else if (dataItem.IsMasterDataTag)
                        {
                            foreach (var hpd in CurrentMasterDataCollection.Collection)
                            {
                                if (hpd.TagList.Contains(dataItem.MasterDataTag))
                                {
                                    selectedHPDIdList.Add(hpd.Id);
                                }
                            }
                        }
                    }
                }
                string exportFilename = null;
                // With a database server in use and found, the export is followed by
                // ExportRecordDataFromWebAPIAsync on the same file and ids. Otherwise only the
                // collection export runs.
                if (VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                {
                    // Starts at 0 percent. ShowExportDatabasePercent updates it as the collection
                    // reports progress.
                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageExportFromDatabase"), 0));

                    // A null result is treated as failure. Otherwise the file name of this path
                    // becomes the suggested name in the save dialog.
                    exportFilename = await CurrentMasterDataCollection.ExportDataAsync(selectedHPDIdList, ShowExportDatabasePercent);

                    if (exportFilename != null)
                    {
                        // Runs only when an export file was produced, reporting its progress
                        // through ShowImportDatabasePercentExtended.
                        var success = await ExportRecordDataFromWebAPIAsync(exportFilename, selectedHPDIdList, ShowImportDatabasePercentExtended);
                    }

                    // Hidden before any dialog, so the error or save dialog is not covered.
                    await this.HideWaitScreenAsync();

                    if (exportFilename == null)
                    {
                        // Show Error
                        var errorMessageDialog = new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"));
                        await errorMessageDialog.ShowAsync();
                        return false;
                    }
                }
                else
                {
                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageExportFromDatabase"), 0));

                    exportFilename = await CurrentMasterDataCollection.ExportDataAsync(selectedHPDIdList, ShowExportDatabasePercent);

                    await HideWaitScreenAsync();
                    if (exportFilename == null)
                    {
                        // Show Error
                        var errorMessageDialog = new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"));
                        await errorMessageDialog.ShowAsync();
                        return false;
                    }
                }

                // Opens in the user's documents folder with the export file's name already filled
                // in.
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                var myDocumentsDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDialog.InitialDirectory = myDocumentsDir;
                saveFileDialog.Title = GetPageStringResource("SaveExportDialogTitle");
                saveFileDialog.Filter = GetPageStringResource("ImportExportDialogFilter");
                saveFileDialog.FileName = Path.GetFileName(exportFilename);
                var exitFileDialog = false;
                // Repeats until a copy succeeds or the user cancels. A chosen file that is in use
                // shows a warning before the dialog returns.
                do
                {
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        var filePathToSave = saveFileDialog.FileName;
                        // Checked before copying, so a file held open elsewhere gets a warning
                        // instead of an exception from File.Copy.
                        if (FileAndFolderHelper.IsFileLocked(filePathToSave))
                        {
                            var msgDlg = new MessageDialog( String.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(filePathToSave)),
                                                            GetPageStringResource("SaveExportWarningFileInUseDialogTitle"),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Exclamation);
                            msgDlg.Show();
                            continue; // re-run saveFileDialog
                        }
                        else
                        {
                            // Overwrites any existing file at the chosen path, then confirms the
                            // copy by checking that the target exists.
                            File.Copy(exportFilename, filePathToSave, true);
                            if (File.Exists(filePathToSave))
                            {
                                exitFileDialog = true;
                                continue; // exitFileDialog already true
                            }
                            else
                            {
                                var errorMessageDialog = new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"));
                                await errorMessageDialog.ShowAsync();
                                return false;
                            }
                        }
                    }
                    else // User stopped the save process
                    {
                        exitFileDialog = true;
                        await Logger.LogDebugAsync("ExportPatientData(): Operation cancelled.");
                        continue; // exitFileDialog already true
                    }
                } while (!exitFileDialog);
                // True after a successful copy and also after a cancelled dialog, since both end
                // the loop with exitFileDialog set.
                ret = exitFileDialog;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportSelectedData(...) failed! ", ex);
                await HideWaitScreenAsync();
                var errorMessageDialog = new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"));
                await errorMessageDialog.ShowAsync();
            }
            finally
            {
                string tmpfilepath = "";
                try
                {
                    // The folder under the system temp path is deleted recursively. If it is
                    // missing or in use, Directory.Delete throws and the error is only logged.
                    var tmpExportFolder = "VisuPress Export Tmp";

                    tmpfilepath = Path.Combine(Path.GetTempPath(), tmpExportFolder);

                    System.IO.Directory.Delete(tmpfilepath, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync(String.Format("ExportRecRecordData() failed! Could not delete temporary folder '{0}'.", tmpfilepath), ex);
                }
                // The wait screen is hidden here again, because an exception caught by the
                // catch above skips the earlier hide calls.
                await HideWaitScreenAsync();
            }
            return ret;
        }

        /// <summary>
        /// Uses the same guard pattern as export. On success it reloads the whole collection,
        /// clears the selection and rebuilds the search, so deleted records or removed tags
        /// disappear from the cards.
        /// </summary>
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (!IsAsyncBtnClickFinished)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                try
                {
                    // Only a call that changed data triggers the reload. False leaves the lists as
                    // they are.
                    if (await DeleteSelectedData())
                    {
                        // The wait screen stays up during the reload and is hidden in finally.
                        await ShowWaitScreenAsync(  VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);
                        await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync( VisuPressMainWindow.ShowLoadedDatabasePercent);
                        ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();
                        InitSearch();
                    }
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("DeleteSelectedData(...) failed! ", ex);
                }
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
                await HideWaitScreenAsync();
            }
        }

        /// <summary>
        /// After a yes/no confirmation, deletes the selected records in record mode, or removes the
        /// selected tags from every record carrying them in tag mode. It returns true after a
        /// confirmed delete succeeds or the tags have been removed. It returns false when nothing
        /// applies, the answer is No or an exception occurs.
        /// </summary>
        public async Task<bool> DeleteSelectedData()
        {
            var ret = false;
            try
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    var selectedHPDIdList = new List<Guid>();
                    foreach (var dataItem in FilteredDataItems)
                    {
                        if (dataItem.IsSelected)
                        {
                            selectedHPDIdList.Add(dataItem.MasterData.Id);
                        }
                    }
                    // With nothing selected, the call ends before any wait screen or dialog
                    // appears.
                    if (selectedHPDIdList.Count == 0)
                    {
                        return false;
                    }

                    // The wait screen goes up before the confirmation and stays until the delete
                    // ends or the user declines.
                    await ShowWaitScreenAsync(string.Format(GetPageStringResource("WaitScreenMessageDeleteFromDatabase"), 0));

                    // The dialog text receives the number of records. The initializer switches the
                    // buttons to Yes and No, and only Yes proceeds.
                    var messageDialog = new MessageDialog(String.Format(GetPageStringResource("QueryDeleteDataItemsDialogText"), selectedHPDIdList.Count),
                                                GetPageStringResource("QueryDeleteDataItemsDialogTitle"),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.None,
                                                MessageBoxResult.None)
                    {
                        DialogButtons = MessageBoxButton.YesNo,
                        DialogIcon = MessageBoxImage.Question,
                        DefaultButton = MessageBoxResult.Yes
                    };

                    MessageBoxResult deleteDlgRes = await messageDialog.ShowAsync();

                    if (deleteDlgRes == MessageBoxResult.Yes)
                    {
                        // Deletes by id, with progress reported through ShowDeleteDatabasePercent.
                        var deleteSucc = await CurrentMasterDataCollection.DeleteDataAsync(selectedHPDIdList, ShowDeleteDatabasePercent);

                        if (!deleteSucc)
                        {
                            // Show Error
                            var errorMessageDialog = new ErrorMessageDialog( GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle") );
                            await errorMessageDialog.ShowAsync();
                        }
                        else
                        {
                            // After a successful delete with a database server in use,
                            // CleanUpDataBase runs as a further step.
                            if (VisuPressApp.UseDataBaseServer)
                            {
                               await CleanUpDataBase();
                            }
                        }
                        ret = deleteSucc;
                    }
                    else
                    {
                        await HideWaitScreenAsync();
                    }
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    // A record carrying two selected tags is added twice. On its second pass no
                    // tag is removed, so it is not saved again.
                    var tagHPDList = new List<HumanPatientData>();
                    var tagStringList = new List<string>();
                    foreach (var dataItem in FilteredDataItems)
                    {
                        if (dataItem.IsSelected && dataItem.IsMasterDataTag)
                        {
                            tagStringList.Add(dataItem.MasterDataTag);
                            foreach (var hpd in CurrentMasterDataCollection.Collection)
                            {
                                if (hpd.TagList.Contains(dataItem.MasterDataTag))
                                {
                                    tagHPDList.Add(hpd);
                                }
                            }
                        }
                    }
                    // Zero when no selected tag is carried by any record. Passing this check also
                    // guarantees a non-zero divisor for the progress below.
                    if (tagHPDList.Count == 0)
                    {
                        return false;
                    }

                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageDeleteTags"), 0));

                    // The dialog text receives the number of tags and the number of record
                    // entries.
                    var messageDialog = new MessageDialog(String.Format(GetPageStringResource("QueryDeleteTagsDialogText"), tagStringList.Count, tagHPDList.Count),
                                                GetPageStringResource("QueryDeleteTagsDialogTitle"),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.None,
                                                MessageBoxResult.None)
                    {
                        DialogButtons = MessageBoxButton.YesNo,
                        DialogIcon = MessageBoxImage.Question,
                        DefaultButton = MessageBoxResult.Yes
                    };

                    MessageBoxResult deleteDlgRes = await messageDialog.ShowAsync();

                    if (deleteDlgRes == MessageBoxResult.Yes)
                    {
                        var default100PercenUpdMessageCall = 0;
                        // Progress counts one step per record-and-tag pair. For example, 4 records
                        // and 2 tags give 8 steps; after 3 steps, 3 * 100 / 8 = 37. The wait
                        // screen is updated only when this integer percentage rises.
                        var max100PercentUpdMessageCall = tagHPDList.Count * tagStringList.Count;
                        var act100PercentUpdMessageCall = 0;
                        foreach (var hpd in tagHPDList)
                        {
                            bool bForceSaveHPD = false;
                            foreach (var deleteTag in tagStringList)
                            {
                                // Remove returns true only when the tag was present, so a record
                                // is saved only if at least one tag was actually removed from it.
                                if (hpd.TagList.Remove(deleteTag))
                                {
                                    if (!bForceSaveHPD)
                                    {
                                        bForceSaveHPD = true;
                                    }
                                }
                                act100PercentUpdMessageCall = act100PercentUpdMessageCall + 1;
                                var new100PercenUpdMessageCall = act100PercentUpdMessageCall * 100 / max100PercentUpdMessageCall;
                                if (new100PercenUpdMessageCall > default100PercenUpdMessageCall)
                                {
                                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageDeleteTags"), new100PercenUpdMessageCall));
                                    default100PercenUpdMessageCall = new100PercenUpdMessageCall;
                                }
                            }

                            if (bForceSaveHPD)
                            {
                                var saveSucc = await hpd.SaveMasterDataAsync();
                            }
                        }

                        ((MasterDataCollectionBase)CurrentMasterDataCollection).RefreshMasterDataTagList();

                        // The collection's tag list has just been refreshed, so the removed tags
                        // drop out of tag mode. The call reports success once every record has
                        // been processed.
                        ret = true;
                    }
                    else
                    {
                        await HideWaitScreenAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DeleteSelectedData(...) failed! ", ex);
                await HideWaitScreenAsync();
                var errorMessageDialog = new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"));
                await errorMessageDialog.ShowAsync();
            }
            finally
            {
                await HideWaitScreenAsync();
            }
            return ret;
        }

        /// <summary>
        /// Uses the same guard pattern as export and delete. After tags are added, it reloads the
        /// collection and rebuilds the search so the new tag shows up.
        /// </summary>
        private async void AddTagButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncBtnLock)
            {
                if (!IsAsyncBtnClickFinished)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                try
                {
                    if (await AddTagToSelectedData())
                    {
                        await ShowWaitScreenAsync(  VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);
                        await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync( VisuPressMainWindow.ShowLoadedDatabasePercent);
                        ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();
                        InitSearch();
                    }
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("AddTagToSelectedData(...) failed! ", ex);
                }
            }
            finally
            {
                IsAsyncBtnClickFinished = true;
                await HideWaitScreenAsync();
            }
        }

        /// <summary>
        /// Adds one tag, typed into a dialog, to every selected record, or in tag mode to every
        /// record carrying a selected tag. It returns true once the tag has been applied. It
        /// returns false when nothing is selected, the dialog is cancelled or an exception occurs.
        /// </summary>
        public async Task<bool> AddTagToSelectedData()
        {
            var ret = false;
            try
            {
                var tagHPDList = new List<HumanPatientData>();
                // Record mode takes each selected card's record. Tag mode expands each selected
                // tag to the records carrying it, so the same record can appear more than once.
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    foreach (var dataItem in FilteredDataItems)
                    {
                        if (dataItem.IsSelected)
                        {
                            tagHPDList.Add(dataItem.MasterData);
                        }
                    }
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    foreach (var dataItem in FilteredDataItems)
                    {
                        if (dataItem.IsSelected && dataItem.IsMasterDataTag)
                        {
                            foreach (var hpd in CurrentMasterDataCollection.Collection)
                            {
                                if (hpd.TagList.Contains(dataItem.MasterDataTag))
                                {
                                    tagHPDList.Add(hpd);
                                }
                            }
                        }
                    }
                }
                // With nothing to tag, the call ends before any wait screen or dialog appears.
                if (tagHPDList.Count == 0)
                {
                    return false;
                }

                await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageAddTags"), 0));

                // The dialog shows a text box for the tag name. Its text starts empty, and its OK
                // and Cancel buttons use the page's own captions.
                MessageDialogEx messageDialog = new MessageDialogEx(String.Format(GetPageStringResource("QueryAddTagsDialogText"), tagHPDList.Count),
                                                        GetPageStringResource("QueryAddTagsDialogTitle"),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.None,
                                                        MessageBoxResult.None)
                {
                    TextBoxText = "",
                    ShowTextBox = true,
                    DialogButtons = MessageBoxButton.OKCancel,
                    ButtonOkText = GetPageStringResource("QueryAddTagsDialogOKText"),
                    ButtonCancelText = GetPageStringResource("QueryAddTagsDialogCancelText"),
                    DialogIcon = MessageBoxImage.Question,
                    DefaultButton = MessageBoxResult.Yes
                };

                // Loops until the user cancels or enters text. An empty entry shows a hint and
                // then reopens the same dialog.
                do
                {
                    var addTagsDlgRes = await messageDialog.ShowAsync();
                    if (addTagsDlgRes == MessageBoxResult.OK)
                    {
                        if (messageDialog.TextBoxText == "")
                        {
                            var hintMsgDialog = new MessageDialog(GetPageStringResource("AskForInputHintDialogText"),
                                                        GetPageStringResource("AskForInputHintDialogTitle"),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation,
                                                        MessageBoxResult.None);
                            await hintMsgDialog.ShowAsync();
                            continue;
                        }
                        else
                        {
                            var default100PercenUpdMessageCall = 0;
                            // Normalizes the tag to a single leading '#' by trimming the text and
                            // removing every '#'. " #Cardio " and "Car#dio" both become "#Cardio".
                            // Inner spaces stay, so "heart rate" becomes "#heart rate".
                            var newTagUpper = "#" + messageDialog.TextBoxText.Trim().Replace("#","");
                            // One progress step per record, so 3 records show 33, 66 and 100
                            // percent. The value is never zero, because the empty case returned
                            // earlier.
                            var max100PercentUpdMessageCall = tagHPDList.Count;
                            var act100PercentUpdMessageCall = 0;
                            foreach (var hpd in tagHPDList)
                            {
                                // A record that already has the tag, or that appears twice in
                                // tagHPDList, is left as it is.
                                if (!hpd.TagList.Contains(newTagUpper))
                                {
                                    hpd.TagList.Add(newTagUpper);
                                    var saveSucc = await hpd.SaveMasterDataAsync();
                                }

                                act100PercentUpdMessageCall = act100PercentUpdMessageCall + 1;
                                var new100PercenUpdMessageCall = act100PercentUpdMessageCall * 100 / max100PercentUpdMessageCall;
                                if (new100PercenUpdMessageCall > default100PercenUpdMessageCall)
                                {
                                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageAddTags"), new100PercenUpdMessageCall));
                                    default100PercenUpdMessageCall = new100PercenUpdMessageCall;
                                }
                            }

                            ((MasterDataCollectionBase)CurrentMasterDataCollection).RefreshMasterDataTagList();

                            // Every record has been processed and the tag list refreshed, so the
                            // new tag appears in tag mode.
                            ret = true;
                            break;
                        }
                    }
                    else
                    {
                        // Cancel hides the wait screen and leaves the records unchanged, and the
                        // method returns false.
                        await HideWaitScreenAsync();
                        break;
                    }
                } while (true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AddTagToSelectedData(...) failed! ", ex);
                await HideWaitScreenAsync();
                // The error dialog shows the exception's own message, with the add-tags title.
                var errorMessageDialog = new ErrorMessageDialog(ex.Message, GetPageStringResource("QueryAddTagsDialogTitle"));
                await errorMessageDialog.ShowAsync();
            }
            finally
            {
                await HideWaitScreenAsync();
            }
            return ret;
        }
    }
}
