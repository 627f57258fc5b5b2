/*
 * Holds one parsed row of the file list. RecordInfo is filled from the info text only for 'fil'
 * rows; for other rows it stays an empty dictionary whose keys ignore case.
 */
using System;
using System.Collections.Generic;

namespace VisuPress.FileListInfo
{
    public sealed class FileEntry
    {
        public int Index { get; set; }

        public long Size { get; set; }

        public string Type { get; set; } = "";

        public string Name { get; set; } = "";

        public string Info { get; set; } = "";

        public Dictionary<string, string> RecordInfo { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
