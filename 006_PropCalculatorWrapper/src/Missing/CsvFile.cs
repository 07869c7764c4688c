using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// One row of a CSV file: its fields.
    /// </summary>
    public class CsvRow : List<string>
    {
    }

    /// <summary>
    /// Reads the rows of a CSV file (comma separated, fields may be quoted, "" is a quote inside a quoted field).
    /// </summary>
    public class CsvFileReader : StreamReader
    {
        public CsvFileReader(Stream stream)
            : base(stream)
        {
        }

        public CsvFileReader(string filename)
            : base(filename)
        {
        }

        /// <summary>
        /// Reads the next row into row; false at the end of the file.
        /// </summary>
        public bool ReadRow(CsvRow row)
        {
            string line = ReadLine();
            if (line == null)
                return false;

            row.Clear();
            int pos = 0;
            while (pos <= line.Length)
            {
                StringBuilder value = new StringBuilder();
                if (pos < line.Length && line[pos] == '"')
                {
                    pos++;
                    while (pos < line.Length)
                    {
                        if (line[pos] == '"')
                        {
                            if (pos + 1 < line.Length && line[pos + 1] == '"')
                                pos++;
                            else
                            {
                                pos++;
                                break;
                            }
                        }
                        value.Append(line[pos]);
                        pos++;
                    }
                    while (pos < line.Length && line[pos] != ',')
                        pos++;
                }
                else
                {
                    while (pos < line.Length && line[pos] != ',')
                        value.Append(line[pos++]);
                }
                row.Add(value.ToString());
                pos++;
            }
            return true;
        }
    }

    /// <summary>
    /// Writes rows to a CSV file, quoting the fields that need it.
    /// </summary>
    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(Stream stream)
            : base(stream)
        {
        }

        public CsvFileWriter(string filename)
            : base(filename)
        {
        }

        public void WriteRow(CsvRow row)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < row.Count; i++)
            {
                if (i > 0)
                    line.Append(',');
                string value = row[i] ?? string.Empty;
                if (value.IndexOfAny(new char[] { '"', ',', '\n', '\r' }) >= 0)
                    line.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
                else
                    line.Append(value);
            }
            WriteLine(line.ToString());
        }
    }
}
