using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// Reads the catalogues in Data/: tab-separated rows, '#' starts a comment line, the last comment line names the columns.
    /// </summary>
    internal static class AfamDataFile
    {
        /// <summary>The folder Data beside this assembly (where it was loaded from, also when a test runner shadow-copies it).</summary>
        public static string Folder
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(AfamDataFile).Assembly.CodeBase).LocalPath), "Data"); }
        }

        public static IEnumerable<string[]> Read(string fileName)
        {
            string[] header;
            return Read(fileName, out header);
        }

        public static List<string[]> Read(string fileName, out string[] header)
        {
            List<string[]> rows = new List<string[]>();
            header = null;
            foreach (string line in File.ReadAllLines(Path.Combine(Folder, fileName)))
            {
                if (line.StartsWith("#"))
                {
                    header = line.Substring(1).Split('\t');
                }
                else if (line.Trim().Length > 0)
                {
                    rows.Add(line.Split('\t'));
                }
            }
            return rows;
        }

        public static double Number(string text, double empty = 0.0)
        {
            return string.IsNullOrEmpty(text) ? empty : double.Parse(text, CultureInfo.InvariantCulture);
        }

        public static List<string> List(string text)
        {
            return text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static T Enum<T>(string text)
        {
            return string.IsNullOrEmpty(text) ? default(T) : (T)System.Enum.Parse(typeof(T), text);
        }
    }
}
