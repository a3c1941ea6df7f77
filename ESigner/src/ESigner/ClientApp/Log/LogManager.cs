/*
 * Keeps a bounded in-memory list of recent log entries and also writes selected entries to one
 * text file per day. Access goes through a lazily created singleton, which the static Logger class
 * forwards to. AddLog stores the entry under a lock and trims the list to 100. It then hands the
 * disk write to a background task and finally raises LogAdded on the caller's thread. A second
 * lock serializes file appends and file reads, so the in-memory list is never held up by disk I/O.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ESigner.ClientApp.Log
{
    /// <summary>
    /// Timestamp is local time taken when the entry is constructed, not when it is written to a
    /// file.
    /// </summary>
    public class LogEntry
    {
        public DateTime Timestamp { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public string Source { get; set; }

        public LogEntry(LogLevel level, string message, string details = "", string source = "")
        {
            Timestamp = DateTime.Now;
            Level = level;
            Message = message;
            Details = details;
            Source = source;
        }

        public override string ToString()
        {
            return $"[{Timestamp:HH:mm:ss}] {Level}: {Message}";
        }

        /// <summary>
        /// Adds the full date and the optional Source, and puts Details on a second line. ToString
        /// shows only the time, the level and the message.
        /// </summary>
        public string ToDetailedString()
        {
            var result = $"[{Timestamp:yyyy-MM-dd HH:mm:ss}] [{Level}]";
            if (!string.IsNullOrEmpty(Source))
                result += $" [{Source}]";
            result += $" {Message}";
            if (!string.IsNullOrEmpty(Details))
                result += $"\nDetails: {Details}";
            return result;
        }
    }

    public sealed class LogManager
    {
        /// <summary>
        /// Lazy's default mode runs the constructor only once, even if the first calls to Instance
        /// come from several threads at the same moment.
        /// </summary>
        private static readonly Lazy<LogManager> _instance = new Lazy<LogManager>(() => new LogManager());
        public static LogManager Instance => _instance.Value;

        /// <summary>
        /// Guarded by _lock. Readers get copies taken under the lock, never the list itself.
        /// </summary>
        private readonly List<LogEntry> _logs;
        private readonly int _maxLogs;
        private readonly string _logDirectory;
        private readonly bool _enableFileLogging;

        public event EventHandler<LogEntry> LogAdded;

        // Add lock object for thread safety
        private readonly object _lock = new object();
        /// <summary>
        /// Kept separate from _lock so that slow disk writes do not block AddLog or the list
        /// readers.
        /// </summary>
        private readonly object _fileLock = new object();

        // Private constructor for singleton
        private LogManager()
        {
            // Use default values
            _maxLogs = 100;
            _logs = new List<LogEntry>();
            _enableFileLogging = true;
            // Logs sit in a folder beside the executable, not under the settings folder. The
            // folder is created once, here, when the singleton is first used.
            _logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

            // Ensure log directory exists
            if (_enableFileLogging && !Directory.Exists(_logDirectory))
            {
                Directory.CreateDirectory(_logDirectory);
            }
        }

        // Static Initialize method that accepts parameters - optional to include
        public static void Initialize(int maxLogs = 100, string logDirectory = null, bool enableFileLogging = true)
        {
            // Update configuration if needed
            Instance.UpdateSettings(maxLogs, logDirectory, enableFileLogging);
        }

        private void UpdateSettings(int maxLogs, string logDirectory, bool enableFileLogging)
        {
            // Since the fields are readonly, we can't modify them here
            // This method would need to be refactored if dynamic configuration is needed
        }

        /// <summary>
        /// LogAdded handlers run synchronously on the calling thread after the lock is released. An
        /// exception thrown by a handler therefore reaches whoever called AddLog or a Logger
        /// method.
        /// </summary>
        public void AddLog(LogLevel level, string message, string details = "", string source = "")
        {
            var logEntry = new LogEntry(level, message, details, source);

            lock (_lock)
            {
                _logs.Add(logEntry);

                // Keep only the last N logs
                if (_logs.Count > _maxLogs)
                {
                    // Each call adds exactly one entry, so removing one is enough. The 101st entry
                    // pushes out the oldest one at index 0, leaving 100.
                    _logs.RemoveAt(0);
                }
            }

            // Write to file in the background if file logging is enabled
            if (_enableFileLogging)
            {
                // Fire-and-forget: entries added close together may be appended out of order.
                // Write errors never reach the caller because WriteLogToFile catches them.
                _ = Task.Run(() => WriteLogToFile(logEntry));
            }

            // Fire event for real-time log viewing (outside lock to prevent deadlock)
            LogAdded?.Invoke(this, logEntry);
        }

        private async Task WriteLogToFile(LogEntry logEntry)
        {
            try
            {
                // Info ve Debug log'ları dosyaya yazılmasın, sadece konsol/UI'da görünsün
                if (logEntry.Level != LogLevel.Debug &&
                    logEntry.Level != LogLevel.Info)
                {
                    // The file is chosen by the clock at write time, not by the entry's Timestamp.
                    // An entry made at 23:59:59.999 and written after midnight lands in the next
                    // day's file.
                    var fileName = $"log_{DateTime.Now:yyyy-MM-dd}.txt";
                    var filePath = Path.Combine(_logDirectory, fileName);

                    var logLine = FormatLogEntry(logEntry);
                    // AppendAllText opens, appends and closes the file in one call; the lock keeps
                    // two background writes from opening the file at once
                    lock (_fileLock)
                        File.AppendAllText(filePath, logLine + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                // Silently fail on file logging errors to prevent cascading issues
                System.Diagnostics.Debug.WriteLine($"Failed to write log file: {ex.Message}");
            }
        }

        /// <summary>
        /// Produces one line per entry, for example "[2024-01-05 14:03:07.123] [Error] [Source]
        /// text - Details: more". The Source and Details parts are left out when they are empty.
        /// </summary>
        private string FormatLogEntry(LogEntry logEntry)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append($"[{logEntry.Timestamp:yyyy-MM-dd HH:mm:ss.fff}] ");
            sb.Append($"[{logEntry.Level}] ");

            if (!string.IsNullOrEmpty(logEntry.Source))
                sb.Append($"[{logEntry.Source}] ");

            sb.Append(logEntry.Message);

            if (!string.IsNullOrEmpty(logEntry.Details))
                sb.Append($" - Details: {logEntry.Details}");

            return sb.ToString();
        }

        public void Debug(string message, string details = "", string source = "")
        {
            AddLog(LogLevel.Debug, message, details, source);
        }

        public void Info(string message, string details = "", string source = "")
        {
            AddLog(LogLevel.Info, message, details, source);
        }

        public void Warning(string message, string details = "", string source = "")
        {
            AddLog(LogLevel.Warning, message, details, source);
        }

        public void Error(string message, string details = "", string source = "")
        {
            AddLog(LogLevel.Error, message, details, source);
        }

        public void Critical(string message, string details = "", string source = "")
        {
            AddLog(LogLevel.Critical, message, details, source);
        }

        /// <summary>
        /// Copies the list under the lock, but the entries themselves are shared objects. Their
        /// public setters make any change visible to every holder.
        /// </summary>
        public List<LogEntry> GetLogs()
        {
            lock (_lock)
            {
                return new List<LogEntry>(_logs);
            }
        }

        public List<LogEntry> GetLogsByLevel(LogLevel level)
        {
            lock (_lock)
            {
                return _logs.Where(log => log.Level == level).ToList();
            }
        }

        public void ClearLogs()
        {
            lock (_lock)
            {
                _logs.Clear();
            }
        }

        public string GetLogDirectory()
        {
            return _logDirectory;
        }

        /// <summary>
        /// The names embed zero-padded yyyy-MM-dd dates in one folder, so a descending string sort
        /// lists the newest day first.
        /// </summary>
        public string[] GetLogFiles()
        {
            if (!Directory.Exists(_logDirectory))
                return new string[0];

            return Directory.GetFiles(_logDirectory, "log_*.txt")
                .OrderByDescending(f => f)
                .ToArray();
        }

        /// <summary>
        /// Only the date part of the argument is used to build the file name. A day with no file
        /// returns an empty array rather than throwing.
        /// </summary>
        public async Task<string[]> ReadLogFileAsync(DateTime date)
        {
            var fileName = $"log_{date:yyyy-MM-dd}.txt";
            var filePath = Path.Combine(_logDirectory, fileName);

            if (!File.Exists(filePath))
                return new string[0];

            // A read holds the file against writers, so it waits for a write and a write for it
            lock (_fileLock)
                return File.ReadAllLines(filePath);
        }

        /// <summary>
        /// Age is judged by each file's creation time, not the date in its name. With daysToKeep
        /// 30, anything created more than 30 days before now is deleted. An error on one file stops
        /// the loop, so later files are left in place.
        /// </summary>
        public void CleanupOldLogs(int daysToKeep = 30)
        {
            if (!Directory.Exists(_logDirectory))
                return;

            try
            {
                var cutoffDate = DateTime.Now.AddDays(-daysToKeep);
                var files = Directory.GetFiles(_logDirectory, "log_*.txt");

                foreach (var file in files)
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.CreationTime < cutoffDate)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                // Silently fail on cleanup errors
                System.Diagnostics.Debug.WriteLine($"Log cleanup failed: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// The first call to any of these creates the singleton, which also creates the Logs folder.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message, string details = "", string source = "")
        {
            LogManager.Instance.Debug(message, details, source);
        }

        public static void Info(string message, string details = "", string source = "")
        {
            LogManager.Instance.Info(message, details, source);
        }

        public static void Warning(string message, string details = "", string source = "")
        {
            LogManager.Instance.Warning(message, details, source);
        }

        public static void Error(string message, string details = "", string source = "")
        {
            LogManager.Instance.Error(message, details, source);
        }

        public static void Critical(string message, string details = "", string source = "")
        {
            LogManager.Instance.Critical(message, details, source);
        }
    }
}
