/*
 * Appends debug text to a log file under the common application data folder, one file per process,
 * named by the time the class is first used.
 */
using System.IO;
using System;
using System.Globalization;

namespace Evritra.EvritraPatchUtility.Util.Logging
{
    /// <summary>
    /// used for Debug. Record operation steps to the log file
    /// </summary>
    class DebugLogger
    {
        static string stringLogPath;

        static DebugLogger()
        {
            // The 14-digit timestamp has one-second resolution and uses the invariant culture, so
            // each run gets a new file unless two runs start in the same second.
            stringLogPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Evritra\LPU\Logs\" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".log");
            if (!Directory.Exists(Path.GetDirectoryName(stringLogPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(stringLogPath));
            }
        }
        internal static void WriteMessage(string msg)
        {
            // Opening in append mode for each call and closing at once puts every message on disk
            // before the call returns.
            using (StreamWriter writer = new StreamWriter(stringLogPath, true))
            {
                writer.WriteLine(msg);
            }
        }

        internal static void WriteException(Exception ex)
        {
            using (StreamWriter writer = new StreamWriter(stringLogPath, true))
            {
                writer.WriteLine(ex.Message);
                writer.WriteLine(ex.StackTrace);
            }
        }
    }
}
