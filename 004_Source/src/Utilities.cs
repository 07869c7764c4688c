using System;
using System.Configuration;
using System.IO;

namespace Belnelia.Integration.Pims.Integrator
{
    /// <summary>
    ///     Log file helpers of the integrators
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        ///     Logging is on when the application setting "Logging" is true
        /// </summary>
        /// <returns></returns>
        public static bool IsLogging()
        {
            // A missing setting counts as off. Surrounding spaces and letter case are ignored, so
            // " TRUE " turns logging on.
            string logging = ConfigurationManager.AppSettings.Get("Logging");
            return logging != null && String.Compare(logging.Trim(), "true", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static void DeleteFile(string Filename)
        {
            // A file that does not exist is left alone.
            if (File.Exists(Filename))
            {
                File.Delete(Filename);
            }
        }

        /// <summary>
        ///     Appends the text to the file, creating it if need be
        /// </summary>
        public static void OutputToFile(string s, string Filename)
        {
            using (StreamWriter sw = File.AppendText(Filename))
            {
                sw.Write(s);
            }
        }
    }
}
