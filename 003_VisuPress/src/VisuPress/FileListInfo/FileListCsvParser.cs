/*
 * Turns the UTF-8 bytes of a file list into FileEntry objects. The first line must read
 * 'Version=...'. An optional 'Sep=x' line may follow and sets the separator for the remaining
 * rows. The next row names the columns, matched case-insensitively, and each later row becomes one
 * entry. A character-level reader handles quoted cells, doubled quotes and CR, LF or CRLF line
 * ends. It yields rows lazily, so ParseWithMetadata consumes them one at a time. For 'fil' rows
 * the info cell is split further into key/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace VisuPress.FileListInfo
{
    public static class FileListCsvParser
    {
        /// <summary>
        /// The parser itself never compares a file's version with this value; a caller has to
        /// compare it with FormatVersion.
        /// </summary>
        public static Version SupportedFormatVersion { get; private set; } = new Version("1.0");

        public static FileListCsvHeader ReadHeader(byte[] csvBytes)
        {
            if (csvBytes == null)
            {
                throw new ArgumentNullException(nameof(csvBytes));
            }

            using var stream = new MemoryStream(csvBytes);
            // The true flag lets a byte order mark choose the encoding, with UTF-8 as the
            // fallback.
            using var reader = new StreamReader(stream, Encoding.UTF8, true);

            return ReadHeader(reader);
        }

        /// <summary>
        /// Consumes exactly one line, which leaves the reader at the CSV part for ReadCsvRecords.
        /// The prefix test ignores case, and only the text after the prefix is trimmed. For
        /// example, 'version= 1.0 ' yields '1.0', but ' Version=1.0' throws because of its leading
        /// space.
        /// </summary>
        private static FileListCsvHeader ReadHeader(TextReader reader)
        {
            var versionLine = reader.ReadLine();

            if (string.IsNullOrWhiteSpace(versionLine))
            {
                throw new FormatException("Die FileList.info enthält keine Formatversionszeile.");
            }

            if (!versionLine.StartsWith("Version=", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Die erste Zeile der FileList.info muss mit 'Version=' beginnen.");
            }

            var versionText = versionLine.Substring("Version=".Length).Trim();

            if (string.IsNullOrWhiteSpace(versionText))
            {
                throw new FormatException("Die Formatversion in der FileList.info ist leer.");
            }
            // Separator is always ';' here. A 'Sep=' line is applied later in ReadCsvRecords and
            // is not written back into this header or into the parse result.
            return new FileListCsvHeader
            {
                FormatVersionString = versionText,
                Separator = ';'
            };
        }

        /// <summary>
        /// Gives the same entries as ParseWithMetadata, without the version text and separator.
        /// </summary>
        public static List<FileEntry> Parse(byte[] csvBytes)
        {
            return ParseWithMetadata(csvBytes).Entries;
        }

        public static FileListCsvParseResult ParseWithMetadata(byte[] csvBytes)
        {
            if (csvBytes == null)
            {
                throw new ArgumentNullException(nameof(csvBytes));
            }

            using var stream = new MemoryStream(csvBytes);
            using var reader = new StreamReader(stream, Encoding.UTF8, true);

            // Header (Version) einlesen
            var header = ReadHeader(reader);

            var result = new FileListCsvParseResult
            {
                FormatVersionString = header.FormatVersionString,
                Separator = header.Separator
            };

            // Restliche Records lesen
            using var rows = ReadCsvRecords(reader, header.Separator).GetEnumerator();

            // With no column header row, the result holds the version and an empty entry list.
            if (!rows.MoveNext())
            {
                return result;
            }

            // The first CSV row is taken as the column header. CreateHeaderMap throws if any of
            // the five required columns is missing.
            var headerMap = CreateHeaderMap(rows.Current);

            while (rows.MoveNext())
            {
                var row = rows.Current;

                // Cells are looked up by column name, so column order does not matter. A row
                // shorter than the header reads its missing cells as empty text, and an empty
                // index or size then throws.
                var entry = new FileEntry
                {
                    Index = GetInt(row, headerMap, "index"),
                    Type = GetString(row, headerMap, "type"),
                    Size = GetLong(row, headerMap, "size"),
                    Name = GetString(row, headerMap, "name"),
                    Info = GetString(row, headerMap, "info")
                };

                // Only 'fil' rows with non-blank info get a parsed map; all other rows keep the
                // empty dictionary from FileEntry.
                if (entry.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(entry.Info))
                {
                    entry.RecordInfo = ParseRecordInfo(entry.Info);
                }

                result.Entries.Add(entry);
            }

            return result;
        }

        /// <summary>
        /// Reads the first line on its own to check for a 'Sep=' directive. If the directive is
        /// there, that line yields no row and its character becomes the separator. If not, the line
        /// is parsed as data with the default separator. A quote opened on that line must also
        /// close on it, because only this single line is handed to ParseCsvText.
        /// </summary>
        private static IEnumerable<List<string>> ReadCsvRecords(
            TextReader reader,
            char defaultSeparator)
        {
            var separator = defaultSeparator;

            var firstLine = reader.ReadLine();

            if (firstLine == null)
            {
                yield break;
            }

            if (firstLine.StartsWith("Sep=", StringComparison.OrdinalIgnoreCase))
            {
                // Keeps everything after the four-character prefix. 'Sep=,' gives ',', while
                // 'Sep=', 'Sep=;;' or 'Sep=; ' with a trailing space throw.
                var separatorText = firstLine.Substring(4);

                if (separatorText.Length != 1)
                {
                    throw new FormatException("Die Separator-Definition muss genau ein Zeichen enthalten, z. B. 'Sep=;'.");
                }

                separator = separatorText[0];
            }
            else
            {
                // The appended newline ends this row through the same line-end branch used for
                // every other line.
                foreach (var row in ParseCsvText(firstLine + "\n", separator))
                {
                    yield return row;
                }
            }

            foreach (var row in ReadRemainingCsvRecords(reader, separator))
            {
                yield return row;
            }
        }

        /// <summary>
        /// A character-level state machine in which inQuotes decides whether separators and line
        /// breaks end cells and rows. For example, 'a;"b;""c"""' followed by LF yields the cells
        /// 'a' and 'b;"c"'. Each yielded row is a new list.
        /// </summary>
        private static IEnumerable<List<string>> ReadRemainingCsvRecords(TextReader reader, char separator)
        {
            var row = new List<string>();
            var value = new StringBuilder();
            var inQuotes = false;

            int intChar;

            while ((intChar = reader.Read()) != -1)
            {
                var c = (char)intChar;

                if (c == '"')
                {
                    // Inside quotes, a doubled quote stands for one literal quote. Any other quote
                    // toggles quoting, even in the middle of a cell, and is not kept in the text.
                    if (inQuotes && reader.Peek() == '"')
                    {
                        value.Append('"');
                        reader.Read();
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }

                    continue;
                }

                if (c == separator && !inQuotes)
                {
                    row.Add(value.ToString());
                    value.Clear();
                    continue;
                }

                if ((c == '\r' || c == '\n') && !inQuotes)
                {
                    // Consumes the LF of a CRLF pair so that the pair ends a single line.
                    if (c == '\r' && reader.Peek() == '\n')
                    {
                        reader.Read();
                    }

                    row.Add(value.ToString());
                    value.Clear();

                    // A blank line produces one empty cell and is skipped. A line of only
                    // separators, such as ';;', gives three empty cells and is kept.
                    if (row.Count > 1 || row[0].Length > 0)
                    {
                        yield return row;
                    }

                    row = new List<string>();
                    continue;
                }

                value.Append(c);
            }

            // Rows before this point were already yielded, but the exception propagates out of
            // ParseWithMetadata, so no result is returned.
            if (inQuotes)
            {
                throw new FormatException("Die CSV enthält ein nicht geschlossenes Anführungszeichen.");
            }

            // Handles a last line that has no line break after it. The line is emitted if it holds
            // any text or separator.
            if (row.Count > 0 || value.Length > 0)
            {
                row.Add(value.ToString());
                yield return row;
            }
        }

        /// <summary>
        /// Wraps a string in a reader so that the first data line goes through the same state
        /// machine as the rest.
        /// </summary>
        private static IEnumerable<List<string>> ParseCsvText(string csvText, char separator)
        {
            using var reader = new StringReader(csvText);

            foreach (var row in ReadRemainingCsvRecords(reader, separator))
            {
                yield return row;
            }
        }

        /// <summary>
        /// Names are trimmed and compared case-insensitively, and a repeated name maps to its last
        /// column. For example, ' Index;TYPE;size;name;info;index' maps 'index' to column 5. Extra
        /// columns are allowed.
        /// </summary>
        private static Dictionary<string, int> CreateHeaderMap(List<string> headers)
        {
            var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (var i = 0; i < headers.Count; i++)
            {
                result[headers[i].Trim()] = i;
            }

            var requiredColumns = new[]
            {
                "index",
                "type",
                "size",
                "name",
                "info"
            };

            foreach (var requiredColumn in requiredColumns)
            {
                if (!result.ContainsKey(requiredColumn))
                {
                    throw new FormatException($"Die erforderliche CSV-Spalte '{requiredColumn}' fehlt.");
                }
            }

            return result;
        }

        /// <summary>
        /// A cell past the end of the row reads as empty text. The column name must be in the map,
        /// which CreateHeaderMap ensures for the five required names.
        /// </summary>
        private static string GetString(List<string> row, Dictionary<string, int> header, string columnName)
        {
            var index = header[columnName];

            if (index >= row.Count)
            {
                return "";
            }

            return row[index];
        }

        /// <summary>
        /// Empty or non-numeric text throws rather than defaulting to zero. With the invariant
        /// culture and NumberStyles.Integer, a leading sign and surrounding whitespace are
        /// accepted, but group separators are not.
        /// </summary>
        private static int GetInt(List<string> row, Dictionary<string, int> header, string columnName)
        {
            var value = GetString(row, header, columnName);

            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            {
                throw new FormatException($"Ungültiger Integer-Wert in Spalte '{columnName}': '{value}'.");
            }

            return result;
        }

        /// <summary>
        /// Follows the same rules as GetInt but with the 64-bit range, so sizes above int.MaxValue
        /// still parse.
        /// </summary>
        private static long GetLong(List<string> row, Dictionary<string, int> header, string columnName)
        {
            var value = GetString(row, header, columnName);

            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            {
                throw new FormatException($"Ungültiger Long-Wert in Spalte '{columnName}': '{value}'.");
            }

            return result;
        }

        /// <summary>
        /// Splits on ';' into alternating keys and values. For example, 'a;1;B;2' gives a=1 and
        /// B=2, and 'a;1;b' throws for its odd count. A repeated key keeps its last value, and an
        /// empty value is allowed. With the default separator, the info cell must be quoted to
        /// carry these semicolons.
        /// </summary>
        private static Dictionary<string, string> ParseRecordInfo(string info)
        {
            var parts = info.Split(';');

            if (parts.Length % 2 != 0)
            {
                throw new FormatException("RecordInfo enthält keine gerade Anzahl an Key/Value-Werten.");
            }

            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            for (var i = 0; i < parts.Length; i += 2)
            {
                var key = parts[i];

                if (string.IsNullOrWhiteSpace(key))
                {
                    throw new FormatException($"RecordInfo enthält einen leeren Key an Position {i}.");
                }

                result[key] = parts[i + 1];
            }

            return result;
        }
    }
}
