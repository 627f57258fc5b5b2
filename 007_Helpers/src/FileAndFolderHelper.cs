using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using VisuPress;

namespace Helpers
{
    /// <summary>
    /// File, folder and shell known-folder helpers.
    /// </summary>
    public class FileAndFolderHelper
    {
        #region private members
        /// <summary>
        /// Flag values passed to SHGetKnownFolderPath.
        /// </summary>
        [Flags]
        private enum KnownFolderFlags : uint
        {
            SimpleIDList = 0x00000100,
            NotParentRelative = 0x00000200,
            DefaultPath = 0x00000400,
            Init = 0x00000800,
            NoAlias = 0x00001000,
            DontUnexpand = 0x00002000,
            /// <summary>
            /// Returns the path even when the folder does not exist.
            /// </summary>
            DontVerify = 0x00004000,
            Create = 0x00008000,
            NoAppcontainerRedirection = 0x00010000,
            AliasOnly = 0x80000000
        }

        /// <summary>
        /// Returns an HRESULT; the path buffer must be freed with CoTaskMemFree.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)]Guid rfid, uint dwFlags, IntPtr hToken,
            out IntPtr ppszPath);
        #endregion

        /// <summary>
        /// Creates an unique file name, when file exists
        /// </summary>
        /// <param name="strOrigFilePath">File-Path to use</param>
        /// <returns>Unique File-Pathe</returns>
        public static string CreateAlternativeFileNameforSave(string strOrigFilePath)
        {
            // Check requirements
            if (strOrigFilePath is null)
                return null;

            // Make an alternative file name
            string strNewFilePath = strOrigFilePath;
            // Suffixes start at _2, so "a.txt" becomes "a_2.txt", then "a_3.txt".
            string strDir = Path.GetDirectoryName(strOrigFilePath);
            string strFileName = Path.GetFileNameWithoutExtension(strOrigFilePath);
            string strFileNameExtension = Path.GetExtension(strOrigFilePath);
            int n = 2;
            // Another process can create the file between this check and the save.
            while (File.Exists(strNewFilePath))
            {
                string strNewFileName = string.Format("{0}_{1}{2}", strFileName, n.ToString(), strFileNameExtension);
                strNewFilePath = Path.Combine(strDir, strNewFileName);
                n++;
            }

            // Output new path
            return strNewFilePath;
        }

        /// <summary>
        /// Gets a unique file name
        /// <para>Retrieves only the file name.</para>
        /// <para>Example for fileName = "File.txt":</para>
        /// <para>- directoryPath = "C:\"                     -> returns "File_1.txt"</para>
        /// <para>- directoryPath = "C:\Document"             -> returns "File_1.txt"</para>
        /// <para>- directoryPath = "C:\Document\File.txt"    -> returns "File.txt"</para>
        /// </summary>
        /// <param name="directoryPath">Path</param>
        /// <param name="fileName">Filename</param>
        /// <returns></returns>
        public static string GetUniqueFileName(string directoryPath, string fileName)
        {
            // Whitespace-only arguments are rejected like null.
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentException($"{nameof(directoryPath)} must not be null or whitespace.", nameof(directoryPath));

            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException($"{nameof(fileName)} must not be null or whitespace.", nameof(fileName));

            var newFileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var fileNameExtension = Path.GetExtension(fileName);

            // When the plain name is free it is returned unchanged, with no suffix.
            var newFilePathWithoutIndex = Path.Combine(directoryPath, fileName);
            if (!File.Exists(newFilePathWithoutIndex))
                return fileName;

            // Suffixes here start at _1, unlike CreateAlternativeFileNameforSave.
            var numOfExistingFileName = 1;
            string newFileName;
            do
            {
                newFileName = string.Format("{0}_{1}{2}", newFileNameWithoutExtension, numOfExistingFileName, fileNameExtension);
                newFilePathWithoutIndex = Path.Combine(directoryPath, newFileName);
                numOfExistingFileName++;
            } while (File.Exists(newFilePathWithoutIndex));

            // Returns the file name only, not the full path.
            return newFileName;
        }

        /// <summary>
        /// Must be called when a file from 'Assembly X/Resources' should be assigned.<br/>
        /// Example implementation:<br/>
        /// Helpers.FileAndFolderHelper.GetAssemblyResourceFilePath("IconSearch.svg");
        /// </summary>
        /// <param name="strResourceFilename">The requested build resource file</param>
        /// <returns>A pack-uri to the resource</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAssemblyResourceFilePath(string strResourceFilename, string assemblyName = null)
        {
            // An explicit assembly name wins; otherwise the application's name is tried, then the
            // caller's.
            if (assemblyName is null)
            {
                if (System.Windows.Application.Current is IVisuPressApplication)
                {
                    assemblyName = ((IVisuPressApplication)System.Windows.Application.Current).VisuPressAssemblyName;
                }
                else
                {
                    // NoInlining keeps GetCallingAssembly pointing at the real caller rather than
                    // a method this was inlined into.
                    assemblyName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name; // Should not be e.g. the name of the listener!!!
                }
            }

            // Create the final string
            string strDynamic = "pack://application:,,,/" + assemblyName + ";component/Resources/" + strResourceFilename;

            return strDynamic;
        }

        /// <summary>
        /// Determines if the specified file is locked by another process
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsFileLocked(string filePath)
        {
            // A missing file counts as not locked.
            var file = new FileInfo(filePath);
            if (!file.Exists)
                return false;

            FileStream stream = null;
            // This will be a synchronisation error, as the existing file could have been deleted or permission to access the file could be lost
            try
            {
                // Opening with FileShare.None fails with an IOException while any other handle is
                // open.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                // Any IOException counts as locked; an access-denied error is not an IOException
                // and is thrown.
                return true;
            }
            finally
            {
                if (stream != null) stream.Close();
            }

            // The result may already be out of date when the caller uses it.
            return false;
        }

        /// <summary>
        /// Works similar to Visual Basics "Dir", see https://stackoverflow.com/questions/929276/how-to-recursively-list-all-the-files-in-a-directory-in-c
        /// </summary>
        /// <param name="path"></param>
        /// <param name="searchPattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static List<string> GetDirectories(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // A missing root gives an empty list instead of throwing.
            if (!Directory.Exists(path))
            {
                return new List<string>();
            }

            if (searchOption == SearchOption.TopDirectoryOnly)
                return Directory.GetDirectories(path, searchPattern).ToList();

            // Breadth-first walk: the list grows while it is iterated, so each added folder is
            // visited once.
            var dirs = new List<string>(GetDirectories(path, "*"));

            // Folders that deny access add nothing and the walk goes on.
            for (var i = 0; i < dirs.Count; i++)
                dirs.AddRange(GetDirectories(dirs[i], "*"));

            // The walk takes every folder, so matching folders beneath non-matching parents are found.
            return new[] { path }.Concat(dirs).SelectMany(dir => GetDirectories(dir, searchPattern)).ToList();
        }

        /// <summary>
        /// Returns one level only; an access error gives an empty list.
        /// </summary>
        private static List<string> GetDirectories(string path, string searchPattern)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return new List<string>();
                }

                return Directory.GetDirectories(path, searchPattern).ToList();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Gets all files of a specified folder. You can choose if you want to retrieve the files of the given folder only or 
        /// of all subfolders too.
        /// </summary>
        /// <param name="path">Specifies the folder from which all files should be retrieved.</param>
        /// <param name="searchPattern">Search string to match against the names of files in path. This parameter can contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks), but doesn't support regular expressions.
        /// <para>- Supports multiple file extensions because a filename can only have one extension
        /// - Only prefix extensions posible -> suffix extensions doesn't work properly</para>
        /// <para>Examples for file extensions:
        /// - "*.txt"        only get txt files
        /// - "*.txt|*.htm*" only get txt and htm files (please take attention on the recursive files search for suffix pattern. There can be also xml files result if htm is given, bec of htm wildcard match.</para>
        /// </param>
        /// <param name="searchOption">TopDirectoryOnly / AllDirectories</param>
        /// <returns>List of all found file strings. If path is not found, an empty list will be returned</returns>
        public static List<string> GetFilesWith(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Implementation for TopDirectoryOnly
            // Performance: approx. 5x faster than for AllDirectories
            try
            {
                // A missing folder gives an empty list.
                if (!Directory.Exists(path))
                {
                    return new List<string>();
                }

                // A '|'-separated list is split and each pattern goes to Directory.GetFiles.
                if (searchOption == SearchOption.TopDirectoryOnly)
                    return searchPattern.Split('|').SelectMany(p => Directory.GetFiles(path, p)).Distinct().ToList();

                // The recursive search stops entirely on the first access error and returns an
                // empty list.
                return GetFilesWith(path, searchPattern);
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        private static List<string> GetFilesWith(string path, string searchPattern)
        {
            // Implementation for recursive files search
            try
            {
                if (!Directory.Exists(path))
                {
                    return new List<string>();
                }

                // Each folder is listed on its own, so an inaccessible folder is skipped and the rest kept.
                var files = new List<string>();
                foreach (var folder in new[] { path }.Concat(GetDirectories(path, "*", SearchOption.AllDirectories)))
                {
                    try
                    {
                        files.AddRange(searchPattern.Split('|').SelectMany(p => Directory.GetFiles(folder, p)));
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                return files.Distinct().ToList();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        public static List<FileInfo> GetFileInfosWith(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Implementation for TopDirectoryOnly
            // Performance: approx. 5x faster than for AllDirectories
            try
            {
                // The same rules as GetFilesWith, but returning FileInfo objects.
                if (!Directory.Exists(path))
                {
                    return new List<System.IO.FileInfo>();
                }

                if (searchOption == SearchOption.TopDirectoryOnly)
                {
                    var dir = new DirectoryInfo(path);
                    var fileInfos = dir.GetFiles(searchPattern).ToList<System.IO.FileInfo>();
                    return fileInfos;
                }

                // Folders that deny access are skipped.
                return GetFileInfosWith(path, searchPattern);
            }
            catch (UnauthorizedAccessException)
            {
                return new List<FileInfo>();
            }
        }

        private static List<FileInfo> GetFileInfosWith(string path, string searchPattern)
        {
            // Implementation for recursive files search
            try
            {
                if (!Directory.Exists(path))
                {
                    return new List<FileInfo>();
                }

                // Each folder is listed on its own, so an inaccessible folder is skipped and the rest kept.
                var fileInfos = new List<FileInfo>();
                foreach (var folder in new[] { path }.Concat(GetDirectories(path, "*", SearchOption.AllDirectories)))
                {
                    try
                    {
                        fileInfos.AddRange(new DirectoryInfo(folder).GetFiles(searchPattern));
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                return fileInfos;
            }
            catch (UnauthorizedAccessException)
            {
                return new List<FileInfo>();
            }
        }

        #region Special Folders
        /// <summary>
        /// Checks if folder is a "special" folder, for example 'Links', 'Documents', 'Pictures'
        /// </summary>
        /// <param name="strFolder"></param>
        /// <returns></returns>
        public static bool IsSpecialFolder(string strFolder)
        {
            // Library entries are shell names such as "::{guid}...library-ms"; a null argument
            // throws.
            if (strFolder.StartsWith(@"::") && strFolder.EndsWith(".library-ms"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the file system path of a "special" OS folder
        /// </summary>
        /// <param name="strFolder"></param>
        /// <returns></returns>
        public static string ResolveSpecialFolder(string strFolder)
        {
            try
            {
                if (IsSpecialFolder(strFolder))
                {
                    // Reads the 38-character "{guid}" that follows the "::" prefix.
                    return ResolveLibfolderFolder(new Guid(strFolder.Substring(2, Guid.Empty.ToString().Length + 2)), KnownFolderFlags.DontVerify);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a bad GUID or a shell error, yields null.
                return null;
            }

            // Ordinary paths pass through unchanged.
            return strFolder;
        }

        private static string ResolveLibfolderFolder(Guid libraryFolderGuid, KnownFolderFlags flags)
        {
            int hr = SHGetKnownFolderPath(libraryFolderGuid, (uint)flags, IntPtr.Zero, out IntPtr path);
            // A negative HRESULT means failure.
            if (hr >= 0)
            {
                string strFullPath = Marshal.PtrToStringUni(path);
                // The shell allocates the string; it must be freed after copying.
                Marshal.FreeCoTaskMem(path);
                return strFullPath;
            }
            else
            {
                throw new ExternalException("Unable to retrieve the known folder path. It may not be available on this system.", hr);
            }
        }
        #endregion

        // https://stackoverflow.com/a/3540491
        // https://riptutorial.com/csharp/example/16102/viewing-known-folders
        public static class KnownFolders
        {
            #region private members
            /// <summary>
            /// Indexed by the KnownFolder enum value, so the order must match that enum.
            /// </summary>
            private static string[] _knownFolderGuids = {
            "{56784854-C6CB-462B-8169-88E350ACB882}", // Contacts
            "{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}", // Desktop
            "{FDD39AD0-238F-46AF-ADB4-6C85480369C7}", // Documents
            "{374DE290-123F-4565-9164-39C4925E467B}", // Downloads
            "{1777F761-68AD-4D8A-87BD-30B759FA33DD}", // Favorites
            "{BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968}", // Links
            "{4BD8D571-6D19-48D3-BE97-422220080E43}", // Music
            "{33E28130-4E1E-4676-835A-98395C3BC3BB}", // Pictures
            "{4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4}", // SavedGames
            "{7D1D3A04-DEBB-4115-95CF-2F29DA2920DA}", // SavedSearches
            "{18989B1D-99B5-455B-841C-AB7C74E4DDFC}"  // Videos
            };

            [Flags]
            private enum KnownFolderFlags : uint
            {
                SimpleIDList = 0x00000100,
                NotParentRelative = 0x00000200,
                DefaultPath = 0x00000400,
                Init = 0x00000800,
                NoAlias = 0x00001000,
                DontUnexpand = 0x00002000,
                DontVerify = 0x00004000,
                Create = 0x00008000,
                NoAppcontainerRedirection = 0x00010000,
                AliasOnly = 0x80000000
            }

            [DllImport("Shell32.dll")]
            private static extern int SHGetKnownFolderPath(
                [MarshalAs(UnmanagedType.LPStruct)]Guid rfid, uint dwFlags, IntPtr hToken,
                out IntPtr ppszPath);
            #endregion

            /// <summary>
            /// Current user, without verifying that the folder exists.
            /// </summary>
            public static string GetPath(KnownFolder knownFolder)
            {
                return GetPath(knownFolder, false);
            }

            public static string GetPath(KnownFolder knownFolder, bool defaultUser)
            {
                return GetPath(knownFolder, KnownFolderFlags.DontVerify, defaultUser);
            }
            private static string GetPath(KnownFolder knownFolder, KnownFolderFlags flags,
                bool defaultUser)
            {
                // An enum value past the array end throws IndexOutOfRangeException.
                return GetPath(new Guid(_knownFolderGuids[(int)knownFolder]), flags, defaultUser);
            }

            private static string GetPath(Guid libraryFolderGuid, KnownFolderFlags flags, bool defaultUser)
            {
                // A token of -1 asks for the default user's path, and 0 for the current user.
                int hr = SHGetKnownFolderPath(libraryFolderGuid, (uint)flags, new IntPtr(defaultUser ? -1 : 0), out IntPtr path);
                if (hr >= 0)
                {
                    string strFullPath = Marshal.PtrToStringUni(path);
                    // Free the shell-allocated buffer after copying.
                    Marshal.FreeCoTaskMem(path);
                    return strFullPath;
                }
                else
                {
                    throw new ExternalException("Unable to retrieve the known folder path. It may not be available on this system.", hr);
                }
            }
        }
    }
}
