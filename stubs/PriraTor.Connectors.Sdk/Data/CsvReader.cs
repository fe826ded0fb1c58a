// Stand-in for the PriraTor host SDK: reads a CSV file (parsed by CsvHelper) into lines whose columns are read by header name.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper.Configuration;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Data
{
    public class CsvReader
    {
        private readonly List<string[]> _lines;
        private readonly Dictionary<string, int> _columnIndexes;

        private CsvReader(List<string[]> lines, Dictionary<string, int> column_indexes)
        {
            _lines = lines;
            _columnIndexes = column_indexes;
        }

        /// <summary>
        /// Reads the whole file; with a header row, the first line names the columns.
        /// </summary>
        public static CsvReader Open(string path, bool has_header_row, bool trim_values, bool skip_blank_lines, IContextBase context)
        {
            context.LogDebugMessage(LogLevel.Trace, "Reading CSV file '{0}'", path);

            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,
                TrimOptions = trim_values ? TrimOptions.Trim : TrimOptions.None,
                IgnoreBlankLines = skip_blank_lines,
                BadDataFound = null,
                MissingFieldFound = null
            };

            var lines = new List<string[]>();
            using (var reader = new StreamReader(path))
            using (var parser = new CsvHelper.CsvParser(reader, configuration))
            {
                while (parser.Read())
                {
                    lines.Add(parser.Record);
                }
            }

            var column_indexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (has_header_row && lines.Count > 0)
            {
                for (var i = 0; i < lines[0].Length; i++)
                {
                    if (!column_indexes.ContainsKey(lines[0][i]))
                    {
                        column_indexes.Add(lines[0][i], i);
                    }
                }
            }

            context.LogDebugMessage(LogLevel.Trace, "Read {0} line(s) from CSV file '{1}'", lines.Count, path);
            return new CsvReader(lines, column_indexes);
        }

        /// <summary>
        /// The number of lines, the header row included.
        /// </summary>
        public int LineCount
        {
            get
            {
                return _lines.Count;
            }
        }

        public CsvLineData this[int line_index]
        {
            get
            {
                return new CsvLineData(_lines[line_index], _columnIndexes);
            }
        }
    }

    public class CsvLineData
    {
        private readonly string[] _values;
        private readonly Dictionary<string, int> _columnIndexes;

        internal CsvLineData(string[] values, Dictionary<string, int> column_indexes)
        {
            _values = values;
            _columnIndexes = column_indexes;
        }

        /// <summary>
        /// The value in the column with the header name (any case); "" when the line is short.
        /// </summary>
        public string GetColumnValue(string column_name)
        {
            int index;
            if (column_name == null || !_columnIndexes.TryGetValue(column_name, out index))
            {
                throw new ArgumentException("Column '" + column_name + "' is not in the CSV file");
            }

            return index < _values.Length ? _values[index] : "";
        }
    }
}
