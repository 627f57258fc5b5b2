/*
 * Bundles the header's version text and separator with the parsed entries. By default these are
 * empty text, ';' and an empty list, so a file with only a version line returns no entries.
 */
using System;
using System.Collections.Generic;

namespace VisuPress.FileListInfo
{
    public sealed class FileListCsvParseResult
    {
        public FileListCsvParseResult()
        {
            FormatVersionString = "";
            Separator = ';';
            Entries = new List<FileEntry>();
        }

        public string FormatVersionString { get; set; }

        public Version FormatVersion => new Version(FormatVersionString);

        public char Separator { get; set; }

        public List<FileEntry> Entries { get; set; }
    }
}
