using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melratra
{
    /// <summary>
    /// Notices left for the user as text files in the program's folder. When the window comes
    /// back, each file that is there and not shown yet in this form is shown on the message
    /// strip, once per run and per change of the file.
    /// </summary>
    internal static class cNotifications
    {
        // Path and last write time of every notice already shown.
        private static readonly Dictionary<string, DateTime> shown = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The program's own log, named after the program: Melratra.log beside Melratra.exe.
        /// </summary>
        public static void CheckLogFile()
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            ShowOnce(entry.GetName().Name + ".log");
        }

        /// <summary>
        /// A log file of the given name in the program's folder.
        /// </summary>
        public static void CheckAlphaLog(string fileName)
        {
            ShowOnce(fileName);
        }

        private static void ShowOnce(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return;
            try
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (!System.IO.File.Exists(path)) return;

                DateTime written = System.IO.File.GetLastWriteTimeUtc(path);
                lock (shown)
                {
                    DateTime before;
                    if (shown.TryGetValue(path, out before) && before == written) return;
                    shown[path] = written;
                }

                string text = System.IO.File.ReadAllText(path).Trim();
                if (text.Length > 0) MyEventAggregator.InfoMessage(text);
            }
            catch (Exception)
            {
                // A file that cannot be read is no notice.
            }
        }
    }
}
