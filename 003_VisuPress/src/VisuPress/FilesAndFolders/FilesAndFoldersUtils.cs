using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VisuPress.FilesAndFolders
{
	public static class FilesAndFoldersUtils
	{
		/// <summary>
		/// Creates an alternative filename for a given filename if the original file path exists.
		/// </summary>
		/// <param name="strOrigFilePath">Required original file name</param>
		/// <returns>Original filename if the original file could not be found, an alternative filename instead.</returns>
		public static string CreateAlternativeFileNameforSave(string strOrigFilePath)
		{
			// A null path gives null back rather than throwing.
			if (strOrigFilePath == null)
				return null;

			string newFilePath = strOrigFilePath;
			string dir = Path.GetDirectoryName(strOrigFilePath);
			string file = Path.GetFileNameWithoutExtension(strOrigFilePath);
			string ext = Path.GetExtension(strOrigFilePath);
			// Numbering starts at 2, so "a.txt" becomes "a_2.txt", then "a_3.txt", until a name is
			// free.
			int counter = 2;
			// Each suffix is built from the base name, not the last candidate, so no "a_2_3.txt"
			// appears. Another process can still take the name before the caller writes.
			while (File.Exists(newFilePath))
			{
				string fn = $"{file}_{counter}{ext}";
				newFilePath = Path.Combine(dir, fn);
				counter++;
			}
			return newFilePath;
		}

		/// <summary>
		/// Returns if a file is locked by another process - meaning we could not perform full read or write operations on it at the moment
		/// </summary>
		/// <param name="filePath">The full filepath to the file that we are checing the lock status of</param>
		/// <returns>If the file is locked or not</returns>
		public static bool IsFileLocked(string filePath)
		{
			// A null or malformed path makes the FileInfo constructor throw; only IOException on
			// open is caught below.
			FileInfo file = new FileInfo(filePath);

			// If the file doesn't exist, it cannot be locked
			if (!file.Exists)
				return false;

			// Opening for read with FileShare.None fails whenever any other handle is open,
			// whether for reading or writing.
			FileStream stream = null;
			try
			{
				// Access the file with no read or write/shared access (None), if this fails our file is locked
				stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
			}
			catch (IOException)
			{
				// If we could not access the file then it means it is locked
				return true;
			}
			finally
			{
				// If we successfully opened the file, close it again
				stream?.Close();
			}

			// If we got here, we were able to successfully access the file with exclusive-full-control access. This
			// means the file is unlocked.
			return false;
		}

		/// <summary>
		/// Returns an array of directory names
		/// </summary>
		/// <param name="path">The path</param>
		/// <param name="searchPattern">Filter with directory names</param>
		public static List<string> GetDirectories(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			if (!Directory.Exists(path))
			{
				return new List<string>();
			}

			// Only TopDirectoryOnly lists one level; any other option takes the recursive walk
			// below.
			if (searchOption == SearchOption.TopDirectoryOnly)
				return Directory.GetDirectories(path, searchPattern).ToList();

			// The walk appends children to the list it is iterating, so the growing Count makes it
			// breadth first with no explicit queue.
			List<string> directories = new List<string>(GetDirectories(path, "*"));

			// A subtree whose listing is denied adds nothing and the walk carries on, instead of
			// aborting the whole listing.
			for (int i = 0; i < directories.Count; i++)
				directories.AddRange(GetDirectories(directories[i], "*"));

			// The walk takes every folder, so matching folders beneath non-matching parents are found.
			return new[] { path }.Concat(directories).SelectMany(dir => GetDirectories(dir, searchPattern)).ToList();
		}

		/// <summary>
		/// Denied access gives an empty list, so one protected folder does not break the recursive
		/// walk.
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

		/// <param name="searchOption">Here only TopDirectoryOnly or AllDirectories are supported</param>
		public static List<string> GetFilesWith(string path, string searchPattern,
			SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			// Denied subfolders are skipped by the walk below; only a denied root empties the
			// result.
			try
			{
				if (!Directory.Exists(path))
				{
					return new List<string>();
				}

				// Any option other than TopDirectoryOnly is treated as AllDirectories.
				if (searchOption == SearchOption.TopDirectoryOnly)
					return Directory.GetFiles(path, searchPattern).ToList();

				return GetFilesWith(path, searchPattern);
			}
			catch (UnauthorizedAccessException)
			{
				return new List<string>();
			}
		}

		private static List<string> GetFilesWith(string path, string searchPattern)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					return new List<string>();
				}

				// Each folder is listed on its own, so a denied folder is skipped and the rest kept.
				List<string> files = new List<string>();
				foreach (string dir in new[] { path }.Concat(GetDirectories(path, "*", SearchOption.AllDirectories)))
				{
					try
					{
						files.AddRange(Directory.GetFiles(dir, searchPattern));
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
				return files;
			}
			catch (UnauthorizedAccessException)
			{
				return new List<string>();
			}
		}

		public static List<FileInfo> GetFileInfosWith(string path, string searchPattern,
			SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					return new List<FileInfo>();
				}

				// Same rules as GetFilesWith, but it returns FileInfo objects instead of path
				// strings.
				if (searchOption == SearchOption.TopDirectoryOnly)
				{
					DirectoryInfo di = new DirectoryInfo(path);
					return di.GetFiles(searchPattern).ToList();
				}

				return GetFileInfosWith(path, searchPattern);
			}
			catch (UnauthorizedAccessException)
			{
				return new List<FileInfo>();
			}
		}

		private static List<FileInfo> GetFileInfosWith(string path, string searchPattern)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					return new List<FileInfo>();
				}

				// The files of GetFilesWith's walk, which skips a denied folder and keeps the rest.
				return GetFilesWith(path, searchPattern).Select(file => new FileInfo(file)).ToList();
			}
			catch (UnauthorizedAccessException)
			{
				return new List<FileInfo>();
			}
		}


	}
}
