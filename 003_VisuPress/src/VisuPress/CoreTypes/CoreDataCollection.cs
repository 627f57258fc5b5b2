/*
 * Keeps an in-memory list of records of type T and mirrors it to a database folder where each
 * record is stored in its own subfolder, named by its DataFolderName and holding a master data
 * file and optionally an image file. Folder and file names come from the GeneralSettings of the
 * settings object passed to the constructor, so every load, save and delete depends on that
 * object. LoadCollectionAsync clears the list and refills it by calling LoadDataAsync once per
 * top-level subfolder. SaveDataAsync and DeleteDataAsync write or remove one record's subfolder.
 * The record helpers treat a record file and its info file as a pair, and most methods log
 * exceptions and return false or default(T) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Threading.Tasks;
using VisuPress.Serializing;
using VisuPress.Logging;
using VisuPress.FilesAndFolders;

namespace VisuPress.CoreTypes
{
    public class CoreDataCollection<T> where T : ICoreData, new() 
    {
        #region Members
        protected static bool is_initialized = false;
        protected List<T> m_CoreDataCollection = new List<T>();
        protected GeneralSettingsBase m_GeneralSettings = null;
        protected IVisuPressSettings m_VisuPressSettings = null;
        #endregion

        #region Constructors
        /// <summary>
        /// The settings argument is required: null throws System.Exception. The ref parameter is
        /// only read, so the caller's variable is never changed here.
        /// </summary>
        public CoreDataCollection(ref IVisuPressSettings defaultSettings)
        {

            if(defaultSettings != null)
            {
                m_VisuPressSettings = defaultSettings;
            }
            else
            {
                var exception = new System.Exception("Parameter settings is null. Should be reference to application settings!");
                throw exception;
            }
            
            // This check goes through the virtual VisuPressSettings property, so a derived class
            // whose override returns null also fails here, even when the argument was not null.
            if(VisuPressSettings == null)
            {
                var exception = new System.Exception("Settings class of the application does not implement IVisuPressSettings interface!");
                throw exception;
            }

            // is_initialized is static, so one flag is shared by every CoreDataCollection with the
            // same T. Only the first instance built for a given T replaces the list made by the
            // field initializer; later instances keep their own initializer list, so each instance
            // still has a separate list.
            if(is_initialized == false)
            {
               m_CoreDataCollection = new List<T>();
               is_initialized = true;
            }
        }

        #endregion

        #region Properties
        public int Count
        {
            get
            {
                return m_CoreDataCollection.Count;
            }
        }

        /// <summary>
        /// Exposes the live list rather than a copy, so additions made through it skip AddData. The
        /// setter swaps the list that Count, GetDataGuids and the add and remove methods work on.
        /// </summary>
        public List<T> Collection
        {
            get
            {
                return m_CoreDataCollection;
            }
            set
            {
                m_CoreDataCollection = value;
            }
        }


        /// <summary>
        /// Reads through VisuPressSettings on every call and throws when it is null. Every load,
        /// save and delete method below calls this inside its try block, so there the exception
        /// becomes a logged failure result.
        /// </summary>
        public virtual GeneralSettingsBase GeneralSettings
        {
            get
            {
                if (VisuPressSettings != null)
                {
                    return VisuPressSettings.GeneralSettings;
                }
                else
                {
                    var exception = new System.Exception("Settings class of the application does not implement IVisuPressSettings interface!");
                    throw exception;
                }
            }

        }

        public virtual IVisuPressSettings VisuPressSettings
        {
            get
            {
                return m_VisuPressSettings;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns one GUID per entry in list order, so a record added twice yields its GUID twice;
        /// an empty list gives an empty result.
        /// </summary>
        public List<Guid> GetDataGuids()
        {
            List<Guid> lstGuids = new List<Guid>();

            foreach (var dataRec in m_CoreDataCollection)
            {
                lstGuids.Add(dataRec.GetGuid());
            }

            return lstGuids;
        }

        /// <summary>
        /// No duplicate check is made, so the same item can be added twice. The result comes from
        /// Contains, which uses T's equality, so it is true whenever Add went through.
        /// </summary>
        public bool AddData(T dataToAdd)
        {
            m_CoreDataCollection.Add(dataToAdd);

            return m_CoreDataCollection.Contains(dataToAdd);

        }

        public void ClearAllData()
        {
            m_CoreDataCollection.Clear();
        }

        /// <summary>
        /// List.Remove removes only the first matching entry and returns false when no entry
        /// matches.
        /// </summary>
        public bool RemoveData(T dataToRemove)
        {
            return m_CoreDataCollection.Remove(dataToRemove);
        }

        #region Load methods

        //This Method just loads one type from a single specified data folder
        // Nothing more
        public virtual async Task<T> LoadDataAsync(string dataFoldername)
        {
            // Each of these guards returns default(T), which is null for a reference type, instead
            // of throwing: a null or empty folder name, a missing folder, an empty master file
            // name from the settings, or a missing master file. For example, folder "db\rec1" and
            // master file name "data.json" lead to reading "db\rec1\data.json".
            try
            {
                if(dataFoldername == null || dataFoldername == "")
                {
                    return default(T);
                }

                if(Directory.Exists(dataFoldername) == false)
                {
                    return default(T);
                }

                T objToLoad = new T();

                var datafilename = GeneralSettings.GetVisuPressMasterDataFilename();
                if(datafilename == null || datafilename == "")
                {
                    return default(T);
                }
                var filename = Path.Combine(dataFoldername, datafilename);
                if (File.Exists(filename) == false)
                {
                    return default(T);
                }
                objToLoad = await CustomSerializer.LoadFromFile<T>(filename, false, false, true);
                // The loaded record receives this collection's settings reference through
                // InitializeCoreData before it is returned, so all loaded records share it. A null
                // result from the serializer is passed on unchanged.
                if(objToLoad != null)
                {
                    objToLoad.InitializeCoreData(ref m_VisuPressSettings);
                }
                return objToLoad;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadDataAsync(...) failed!", e);
                return default(T);
            }
        }

        /// <summary>
        /// Receives the integer percentage computed in LoadCollectionAsync and is awaited, so
        /// loading waits for the callback to finish.
        /// </summary>
        public delegate Task PercentProgressCallback(int progress);  

        /// <summary>
        /// The list is cleared first, so after a failed run it holds only the records loaded before
        /// the failure. A folder that fails in LoadDataAsync is logged and skipped, and the run
        /// still returns true. The result is false only when an exception escapes, for example from
        /// listing the database folder. An empty database folder gives an empty list and true.
        /// </summary>
        public virtual async Task<bool> LoadCollectionAsync(PercentProgressCallback percentLoadedCallback = null)
        {
            try
            {
                //To be sure
                ClearAllData();
                string dataBaseFolder = GeneralSettings.GetVisuPressDatabaseFolder();

                //We would like to browse all folders in a given folder
                var masterDataFolders = FilesAndFoldersUtils.GetDirectories(dataBaseFolder, "*", SearchOption.TopDirectoryOnly);

                int perc = 0;
                int masterDataFoldersCount = masterDataFolders.Count;
                for (int indexDir = 0; indexDir < masterDataFoldersCount; indexDir++)
                {
                    string masterDataFolder = masterDataFolders[indexDir];

                    var dataObj = await this.LoadDataAsync(masterDataFolder);
                    if (dataObj == null)
                    {
                        await Logger.LogErrorAsync("LoadCollection() failed! Reading : " + masterDataFolder + "failed! Try to continue ...");
                    }
                    else
                    {
                        Collection.Add(dataObj);

                        if(percentLoadedCallback != null)
                        {
                            // The percentage uses the index before the current folder is counted.
                            // With four folders the values are 0, 25, 50 and 75. The callback runs
                            // only when the value rises, so 0 is never reported and 75 is the last
                            // value. perc changes only after a successful load.
                            int percNew = (100 * indexDir) / masterDataFoldersCount;
                            if (percNew > perc)
                            {
                                await percentLoadedCallback.Invoke(percNew);
                            }
                            perc = percNew;
                        }
                        
                    }
                }

                return true;              
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadCollectionAsync(...) failed!", e);
                return false;
                
            }

        }
        #endregion

        #region Save methods

        /// <summary>
        /// Runs on the thread pool. The order is: remove from memory, delete the folder, and re-add
        /// the record if the folder is still there. A record that was not in the list gives false
        /// from Remove but also fails Contains, so its folder is still deleted. If deletion throws,
        /// the catch returns false and the record stays out of the list.
        /// </summary>
        public virtual async Task<bool> DeleteDataAsync(T dataToDelete)
        {
            try
            {
                var result = await Task.Run(() =>
                {
                    string dataFoldername = dataToDelete.DataFolderName;
                    var completeDataFolder = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), dataFoldername);

                    if (RemoveData(dataToDelete) == false)
                    {
                        //The dataToDelete item could not be deleted. Como back
                        if(Collection.Contains(dataToDelete))
                        {
                            return false;
                        }
                    }
                    if (Directory.Exists(completeDataFolder))
                    {
                        DirectoryInfo directory = new DirectoryInfo(completeDataFolder);
                        // The folder goes with its subfolders and their files.
                        foreach (var fileInfo in directory.GetFiles())
                        {
                            fileInfo.Delete();
                        }
                        directory.Delete(true);
                    }
                    // The folder still existing counts as failure. The record is added back, at
                    // the end of the list, so its position may change.
                    if (Directory.Exists(completeDataFolder))
                    {
                        AddData(dataToDelete);
                        return false;
                    }
                    return true;
                });
                return result;
            }
            catch(Exception e)
            {
                Logger.LogException("DeleteDataAsync(...) failed!", e);
                return false;
            }           
        }

        //This Method just saves the data in the specified data folder
        // Nothing more
        public virtual async Task<bool> SaveDataAsync(T dataToSave)
        {
            // The record folder is created when it is missing, and the result is whatever the
            // serializer reports. SaveImageDataAsync needs this folder to exist, so master data is
            // saved before its image.
            try
            {

                //The path of the folder must be stored in the dataset itslef
                string dataFolder = dataToSave.DataFolderName;

                var completeDataFolder = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), dataFolder);

                if (Directory.Exists(completeDataFolder) == false)
                {
                    Directory.CreateDirectory(completeDataFolder);
                }

                var  masterDataFilename = GeneralSettings.GetVisuPressMasterDataFilename();

                var completeMasterDataFilename = Path.Combine(completeDataFolder, masterDataFilename);

                var result = await CustomSerializer.SaveToFile<T>(dataToSave, completeMasterDataFilename, false, false, true);

                return result;

            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveDataAsync(...) failed!", e);
                return false;
            }


        }

        //This Method just saves the data in the specified data folder
        // Nothing more
        public virtual async Task<bool> SaveImageDataAsync(string dataFoldername, ImageDataCore imageDataToSave)
        {
            bool bRes = false;

            // Each of these must be non-empty: folder name, image, Base64Image and ImageFormat.
            // Otherwise false is returned at once, without logging.
            if (dataFoldername == null || dataFoldername == "" ||
                imageDataToSave == null ||
                imageDataToSave.Base64Image == null || imageDataToSave.Base64Image == "" ||
                imageDataToSave.ImageFormat == null || imageDataToSave.ImageFormat == "")
            {
                return false;
            }

            //The path of the folder must be stored in the dataset itslef
            try
            {
                var result = await Task.Run(() =>
                {
                    var databaseFolder = GeneralSettings.GetVisuPressDatabaseFolder();
                    var maseterdatafolder = Path.Combine(databaseFolder, dataFoldername);

                    // Unlike SaveDataAsync, this does not create the record folder. A missing
                    // folder gives false.
                    if (Directory.Exists(maseterdatafolder) == false)
                    {
                        return false;
                    }

                    // The image file name is the base name from the settings plus the format, for
                    // example "picture" and "png" give "picture.png". DeleteImageDataAsync builds
                    // the same path, so both methods must see the same ImageFormat.
                    var fileextension = GeneralSettings.GetVisuPressMasterDataImageFilename() + "." + imageDataToSave.ImageFormat;

                    var imagefilepath = Path.Combine(maseterdatafolder, fileextension);

                    bRes = imageDataToSave.StoreAsImageFile(imagefilepath);
                    return bRes;
                });

                return result;

            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveDataAsync(...) failed!", e);
                return false;
            }
        }

        public virtual async Task<bool> DeleteImageDataAsync(string dataFoldername, ImageDataCore imageDataToDelete)
        {
            // A null image means there is nothing to delete, so the result is success.
            if(imageDataToDelete == null)
            {
                return true;
            }
            
            if (dataFoldername == null || dataFoldername == "")
            {
                if (imageDataToDelete == null ||
                    imageDataToDelete.ImageFormat == null)
                {
                    return false;
                }
            }

            try
            {
                var result = await Task.Run(() =>
                {
                    var databaseFolder = GeneralSettings.GetVisuPressDatabaseFolder();
                    var maseterdatafolder = Path.Combine(databaseFolder, dataFoldername);

                    if (Directory.Exists(maseterdatafolder) == false)
                    {
                        return false;
                    }

                    var fileextension = GeneralSettings.GetVisuPressMasterDataImageFilename() + "." + imageDataToDelete.ImageFormat;

                    var imagefilepath = Path.Combine(maseterdatafolder, fileextension);

                    File.Delete(imagefilepath);
                    // File.Delete does not throw for a file that is already missing, so an absent
                    // image also counts as deleted. Success is judged by File.Exists afterwards.
                    return !File.Exists(imagefilepath);
                });
                return result;
            }
            catch (Exception e)
            {
                Logger.LogException("DeleteDataAsync(...) failed!", e);
                return false;
            }
        }

        public virtual async Task<bool> DeleteRecordDataAsync(RecordInfoCore recordInfoToDelete, bool bChildRecordsIncluded = false)
        {
            // A record without a RecordFile path cannot be located, so false is returned before
            // any file is touched.
            if (recordInfoToDelete == null ||
                recordInfoToDelete.RecordFile == null || recordInfoToDelete.RecordFile == "")
            {
                return false;
            }

            //The path of the folder must be stored in the dataset itslef
            try
            {
                var result = await Task.Run<bool>(async () =>
                {
                    var recordFilepath = recordInfoToDelete.RecordFile;

                    // Child records live in a folder named after the parent record file without
                    // its extension. For "C:\db\rec1.dat" the child folder is "C:\db\rec1" and the
                    // parent folder is "C:\db".
                    var strChildRecordPath = Path.Combine(Path.GetDirectoryName(recordFilepath), Path.GetFileNameWithoutExtension(recordFilepath));
                    var parentRecordFolder = Path.GetDirectoryName(recordFilepath);

                    // If deleting the parent fails, the error is logged, the children are left
                    // untouched and false is returned.
                    bool bOK = await DeleteRecordAndInfoFile(recordFilepath);
                    if (bOK == true)
                    {
                        if (recordInfoToDelete.HasChildRecords == true)
                        {
                            if (bChildRecordsIncluded == true)
                            {
                                // A child that fails to delete is logged and the loop goes on. The
                                // method still returns true, because only the parent's deletion
                                // decides the result.
                                foreach (var childRecInfo in recordInfoToDelete.ChildRecordsInfoList)
                                {
                                    var strChildRecordFilepath = childRecInfo.RecordFile;
                                    bOK = await DeleteRecordAndInfoFile(strChildRecordFilepath);
                                    if (bOK == false)
                                    {
                                        await Logger.LogErrorAsync("DeleteRecordAndInfoFile(...) failed!");
                                    }
                                }

                                // The child folder is removed only when it has no subfolders and
                                // no files at any depth. An error from that delete is ignored and
                                // does not change the result.
                                var dirs = FilesAndFoldersUtils.GetDirectories(strChildRecordPath, "*", SearchOption.TopDirectoryOnly);
                                var lst = FilesAndFoldersUtils.GetFilesWith(strChildRecordPath, "*.*", SearchOption.AllDirectories);

                                if (dirs.Count == 0 && lst.Count == 0)
                                {
                                    try
                                    {
                                        Directory.Delete(strChildRecordPath, recursive: true);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }
                            else //We need to move the ChildRecords to the parent folder
                            {
                                foreach (var childRecFile in recordInfoToDelete.ChildRecordsInfoList)
                                {
                                    // A child whose move fails stays where it was, and the loop
                                    // goes on. MoveRecordAndInfoFile has already logged it, and
                                    // its info is not rewritten.
                                    bOK = await MoveRecordAndInfoFile(childRecFile, parentRecordFolder);
                                    if (bOK == true)
                                    {
                                        // After a move the child's record info is written again
                                        // next to it in the parent folder, under the name the
                                        // record got there, using the temporary info extension.
                                        var pathToChildInfo = Path.Combine(parentRecordFolder, Path.GetFileNameWithoutExtension(childRecFile.RecordFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                        await RecordInfoCore.SaveRecordInfoCoreAsync(childRecFile, pathToChildInfo);
                                    }
                                }

                                var dirs = FilesAndFoldersUtils.GetDirectories(strChildRecordPath, "*", SearchOption.TopDirectoryOnly);
                                var lst = FilesAndFoldersUtils.GetFilesWith(strChildRecordPath, "*.*", SearchOption.AllDirectories);

                                if (dirs.Count == 0 && lst.Count == 0)
                                {
                                    try
                                    {
                                        Directory.Delete(strChildRecordPath, recursive: true);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }

                        }

                        return true;
                    }
                    else
                    {
                        await Logger.LogErrorAsync("DeleteRecordAndInfoFile(...) failed!");
                    }

                    return false;
                });

                return result;

            }
            catch (Exception e)
            {
                Logger.LogException("DeleteRecordDataAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// The record file is deleted first and its info file only after that. The info file lies
        /// in the same folder under the name given by GetTmpInfoFilenameForStorageFile. If the
        /// record file cannot be deleted, the info file is kept and false is returned.
        /// </summary>
        private async Task<bool> DeleteRecordAndInfoFile(String filepathRecToDelete)
        {
            if (filepathRecToDelete == null)
            {
                return false;
            }

            if (filepathRecToDelete == "")
            {
                return false;
            }

            try
            {
                var bOK = await DeleteFileAsync(filepathRecToDelete);

                if (bOK == true)
                {
                    var recInfoFilename = RecordInfoCore.GetTmpInfoFilenameForStorageFile(filepathRecToDelete);
                    var completeRecordInfoFilepath = Path.Combine(Path.GetDirectoryName(filepathRecToDelete), recInfoFilename);


                    return await DeleteFileAsync(completeRecordInfoFilepath);
                }
                else
                {
                    await Logger.LogErrorAsync("DeleteFileAsync(...) failed!");
                }
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteRecordAndInfoFile(...) failed!", e);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the file is gone afterwards or was already missing, as long as its
        /// folder exists. A null path or a missing folder gives false.
        /// </summary>
        private async Task<bool> DeleteFileAsync(String filePath)
        {
            try
            {
                if (filePath == null)
                {
                    return false;
                }

                if (Directory.Exists(Path.GetDirectoryName(filePath)) == true)
                {
                    if(File.Exists(filePath) == false)
                    {
                        return true;
                    }

                    var strRecordFileInfo = new FileInfo(filePath);

                    strRecordFileInfo.Delete();
                    if (File.Exists(filePath) == false)
                    {
                        return true;
                    }

                }

                return false;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteRecordDataTmpInfoAsync(...) failed!", e);
                return false;
            }
        }

        /// <summary>
        /// Moves the record file into folderToMove and then its info file, which takes the record's
        /// new name. The record file gets a numeric suffix when it would clash, and recInfo names
        /// its new place. True is returned only when the record file reached its new place.
        /// </summary>
        private async Task<bool> MoveRecordAndInfoFile(RecordInfoCore recInfo, String folderToMove)
        {
            if (recInfo == null)
            {
                return false;
            }

            var filepathRecToDelete = recInfo.RecordFile;

            if (filepathRecToDelete == "")
            {
                return false;
            }

            if (folderToMove == null)
            {
                return false;
            }

            if (folderToMove == "")
            {
                return false;
            }

            try
            {
                var newRecFileLocation = Path.Combine(folderToMove, Path.GetFileName(filepathRecToDelete));
                // The destination is made unique before the move, so an existing file in the
                // target folder is never overwritten.
                newRecFileLocation = CreateAlternateFileNameForExistingFile(newRecFileLocation);

                File.Move(filepathRecToDelete, newRecFileLocation);

                // The move counts only when the new file exists and the old one is gone.
                if (File.Exists(newRecFileLocation) == true && File.Exists(filepathRecToDelete) == false)
                {
                    // The info file's source name comes from the old record path and its
                    // destination name from the new one. A record renamed to "a_2.rec" therefore
                    // gets an info file named after "a_2".
                    var recInfoFilename = RecordInfoCore.GetTmpInfoFilenameForStorageFile(filepathRecToDelete);
                    var recInfoSource = Path.Combine(Path.GetDirectoryName(filepathRecToDelete), recInfoFilename);
                    var recInfoDest = Path.Combine(folderToMove, RecordInfoCore.GetTmpInfoFilenameForStorageFile(newRecFileLocation));
                    // RecordFile is updated before the info file moves. If that second move
                    // throws, recInfo already points to the new place while the method returns
                    // false.
                    recInfo.RecordFile = newRecFileLocation;

                    recInfoDest = CreateAlternateFileNameForExistingFile(recInfoDest);

                    File.Move(recInfoSource, recInfoDest);

                    return true;
                }

                await Logger.LogErrorAsync("File.Move(...) failed!");


            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteRecordAndInfoFile(...) failed!", e);
            }
            return false;
        }

        /// <summary>
        /// Null or empty input is returned as is. Each candidate is built from the original name:
        /// if "a.rec" exists, "a_2.rec" is tried, then "a_3.rec", never "a_2_3.rec". If the counter
        /// reaches int.MaxValue, the original path is returned. After an exception, the last
        /// candidate is returned.
        /// </summary>
        private String CreateAlternateFileNameForExistingFile(String filepathExist)
        {
            if (filepathExist == null)
            {
                return filepathExist;
            }

            if (filepathExist == "")
            {
                return filepathExist;
            }

            String newfilepath = filepathExist;

            try
            {
                int count = 2;
                while (File.Exists(newfilepath))
                {
                    if (count == int.MaxValue)
                    {
                        return filepathExist;
                    }

                    newfilepath = Path.Combine(Path.GetDirectoryName(filepathExist), String.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(filepathExist), count.ToString(), Path.GetExtension(filepathExist)));
                    count++;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException("CreateAlternateFileNameForExistingFile(...) failed!", exception);
            }

            return newfilepath;
        }

        #endregion
        #endregion
    }
}
