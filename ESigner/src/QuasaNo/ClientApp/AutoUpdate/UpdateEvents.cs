/*
 * Defines the data and event-argument types for the auto-update flow: descriptions of a package
 * and its files, records of backed-up and restart-scheduled files, per-file and overall results,
 * and EventArgs for errors, progress, a found package and completion. The event-args classes take
 * all their values in the constructor and are read-only afterwards. The models have public setters
 * and create their lists empty, so those lists are null only if null is assigned.
 */
using System;
using System.Collections.Generic;

namespace QuasaNo.ClientApp.AutoUpdate
{
    /// <summary>
    /// Güncelleme hata event args
    /// </summary>
    public class UpdateErrorEventArgs : EventArgs
    {
        public string ErrorMessage { get; }
        public Exception Exception { get; }

        /// <summary>
        /// Leaves Exception null, for errors that have no exception behind them.
        /// </summary>
        public UpdateErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
            Exception = null;
        }

        public UpdateErrorEventArgs(string errorMessage, Exception exception)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }
    }

    /// <summary>
    /// Güncelleme ilerleme event args
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int ProgressPercentage { get; }
        public long BytesReceived { get; }
        public long TotalBytes { get; }

        /// <summary>
        /// Values are stored as given, with no range check or calculation, so the code that raises
        /// the event must keep the percentage consistent with BytesReceived and TotalBytes.
        /// </summary>
        public ProgressEventArgs(int progressPercentage, long bytesReceived, long totalBytes)
        {
            ProgressPercentage = progressPercentage;
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }
    }

    /// <summary>
    /// Güncelleme paketi modeli
    /// </summary>
    public class UpdatePackage
    {
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string ReleaseNotes { get; set; }
        public bool IsRequired { get; set; }
        public long PackageSize { get; set; }
        /// <summary>
        /// Kept as text; nothing here parses it into a date.
        /// </summary>
        public string ReleaseDate { get; set; }
        public bool HasUpdate { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can enumerate or add without a null check.
        /// </summary>
        public List<UpdateFile> Files { get; set; } = new List<UpdateFile>();
    }

    /// <summary>
    /// Güncelleme dosyası modeli
    /// </summary>
    public class UpdateFile
    {
        public string FileName { get; set; }
        public string RelativePath { get; set; }
        public string FileHash { get; set; }
        public long FileSize { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Defaults to true, so a file counts as required unless this is set to false.
        /// </summary>
        public bool IsRequired { get; set; } = true;
    }


    /// <summary>
    /// Yedekleme dosya modeli
    /// </summary>
    public class BackupFile
    {
        public string OriginalPath { get; set; }
        public string BackupPath { get; set; }
    }

    /// <summary>
    /// Zamanlanmış dosya modeli
    /// </summary>
    public class ScheduledFile
    {
        public string TempSourcePath { get; set; }
        public string TargetPath { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// Güncelleme sonucu modeli
    /// </summary>
    public class UpdateResult
    {
        public bool Success { get; set; }
        public bool NeedsRestart { get; set; }
        /// <summary>
        /// UpdatedFiles and LockedFiles also start empty.
        /// </summary>
        public List<string> UpdatedFiles { get; set; } = new List<string>();
        public List<string> LockedFiles { get; set; } = new List<string>();
    }

    /// <summary>
    /// Güncelleme paketi event args
    /// </summary>
    public class UpdatePackageEventArgs : EventArgs
    {
        public UpdatePackage UpdatePackage { get; }

        public UpdatePackageEventArgs(UpdatePackage updatePackage)
        {
            UpdatePackage = updatePackage;
        }
    }

    /// <summary>
    /// Güncelleme tamamlandı event args
    /// </summary>
    public class UpdateCompletedEventArgs : EventArgs
    {
        public bool Success { get; }
        public bool NeedsRestart { get; }
        public string Message { get; }

        public UpdateCompletedEventArgs(bool success, bool needsRestart, string message)
        {
            Success = success;
            NeedsRestart = needsRestart;
            Message = message;
        }
    }

    /// <summary>
    /// Dosya güncelleme sonucu modeli
    /// </summary>
    public class FileUpdateResult
    {
        public bool Success { get; set; }
        public bool ScheduledForRestart { get; set; }
        public string ErrorMessage { get; set; }
        public string TargetPath { get; set; }
    }
}
