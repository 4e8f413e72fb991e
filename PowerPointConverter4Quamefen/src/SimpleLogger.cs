/*
 * Appends timestamped lines to one log file per run, named by its start time and placed in a
 * folder for that day. The first access to Instance creates the folders, prunes older day folders
 * and fixes the file path. Each Log call then opens, writes and closes the file under the same
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PowerPointConverter4Quamefen {
  public class SimpleLogger {
    private const uint MinDaysOfKeepingLogs = 1;
    /// <summary>
    /// Never below 1, so today's folder is always kept even if the setting is 0.
    /// </summary>
    private static readonly uint DaysOfKeepingLogs = Math.Max(Properties.Settings.Default.MaxDaysForKeepingLogs, SimpleLogger.MinDaysOfKeepingLogs);
    private static SimpleLogger _instance;
    private static readonly object _lock = new object();

    public static SimpleLogger Instance {
      get {
        lock (SimpleLogger._lock) {
          if (SimpleLogger._instance == null) {
            string logDirectory = Path.Combine(AppUtils.GetApplicationDirectory(), "log");
            if (!Directory.Exists(logDirectory))
              Directory.CreateDirectory(logDirectory);
            DateTime now = DateTime.Now;
            string todayDirectory = Path.Combine(logDirectory, now.ToString("yyyyMMdd"));
            string logFileName = now.ToString("yyyyMMdd_HHmmss");
            if (!Directory.Exists(todayDirectory))
              Directory.CreateDirectory(todayDirectory);
            // Folder names sort by date, newest first, and skipping Days-1 of them keeps that many
            // besides today. With 3 days, today plus the two newest other folders stay and the
            // rest are deleted.
            IEnumerable<string> expiredDirectories = Directory.EnumerateDirectories(logDirectory).Where(d => d != todayDirectory).OrderByDescending(f => f).Skip((int) SimpleLogger.DaysOfKeepingLogs - 1);
            foreach (string path in expiredDirectories.ToArray())
            {
              try
              {
                GarreNix.FileUtils.DeleteDirectory(path);
              }
              catch (Exception ex)
              {
                // A folder that can't be deleted is traced and left for the next start.
                System.Diagnostics.Trace.WriteLine(ex);
              }
            }
            SimpleLogger._instance = new SimpleLogger(Path.Combine(todayDirectory, logFileName + ".log"));
          }
          return SimpleLogger._instance;
        }
      }
    }

    public string LogFilePath { get; private set; }

    private const string TimeStampFormat = "[HH:mm:ss.fff] ";

    private SimpleLogger(string logFilePath) => this.LogFilePath = logFilePath;

    private StreamWriter OpenLogFileStreamWriter() => new StreamWriter(this.LogFilePath, true);

    public SimpleLogger Log(string text) {
      lock (SimpleLogger._lock) {
        using (StreamWriter writer = this.OpenLogFileStreamWriter()) {
          writer.Write(DateTime.Now.ToString(TimeStampFormat));
          writer.WriteLine(text);
        }
        return this;
      }
    }

    public SimpleLogger Log(Exception e) => this.Log(string.Format("{0}", e));
  }
}
