/*
 * Appends one pipe-separated line per call to a file named by the local date, under a Logs folder
 * in the application base directory, with one lock serializing writers in this process.
 */
using System;
using System.IO;

namespace FT
{
    public static class LogWriter
    {
        private static readonly object fileLock = new object();

        public static void WriteLog(string page, string method, string text, string layer)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            // The time is read before waiting on the lock, so under contention a line's timestamp
            // can be earlier than the line above it.
            DateTime now = DateTime.Now;
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                // A file name such as 20240102.log comes from the local date, so entries after
                // midnight start a new file.
                File.AppendAllText(Path.Combine(folder, now.ToString("yyyyMMdd") + ".log"),
                    now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + layer + " | " + page + " | " + method + " | " + text + Environment.NewLine);
            }
        }
    }
}
