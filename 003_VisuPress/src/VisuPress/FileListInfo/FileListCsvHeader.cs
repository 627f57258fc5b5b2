/*
 * Holds the version text from the first line and a separator. FormatVersion parses that text again
 * on every read and throws on empty or malformed text.
 */
using System;

namespace VisuPress.FileListInfo
{
    public sealed class FileListCsvHeader
    {
        public FileListCsvHeader()
        {
            FormatVersionString = "";
            Separator = ';';
        }

        public string FormatVersionString { get; set; }

        public Version FormatVersion => new Version(FormatVersionString);

        public char Separator { get; set; }
    }
}
