/*
 * Each call opens, appends one line to and closes its own file, with no state kept between calls.
 */
using System;
using System.IO;

namespace Fresh.Util
{
    /// <summary>
    /// Appends time-stamped entries to logs/&lt;name&gt;.log beside the program.
    /// </summary>
    public static class Logger
    {
        public static void Log(string name, string text)
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "logs");
            // CreateDirectory returns without error when the folder already exists, so running it
            // on every call is fine.
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, name + ".log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}");
        }
    }
}
