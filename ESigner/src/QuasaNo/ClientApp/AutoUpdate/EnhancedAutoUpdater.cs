/*
 * Keeps an installed application current from an update server. CheckForUpdatesAsync fetches a
 * JSON UpdatePackage and compares its version with the running assembly's.
 * DownloadAndApplyUpdateAsync streams the package zip into a temporary folder and checks every
 * file's SHA-256 before changing anything. It then copies each file over its installed copy after
 * saving a backup, and any failure restores the backups taken so far. Files that are locked are
 * staged and remembered in memory, and ExecuteUpdateOnRestart turns that list into a shell script,
 * so both calls must use the same updater instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace QuasaNo.ClientApp.AutoUpdate
{
    /// <summary>
    /// Asks the update server for the newest UpdatePackage, downloads its zip, checks each file's
    /// SHA-256, backs up and replaces the files of the application folder, and stages what cannot
    /// be replaced while the program runs for ExecuteUpdateOnRestart.
    /// </summary>
    public class EnhancedAutoUpdater : IDisposable
    {
        private readonly string _updateUrl;
        private readonly string _applicationName;
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// The folder the running assembly was loaded from. Installed files, Backup and
        /// UpdateStaging all sit under it, so the process needs write access there, which
        /// TestFileOperations probes.
        /// </summary>
        private readonly string _applicationDirectory = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _backupDirectory;
        private readonly string _stagingDirectory;
        /// <summary>
        /// Locked files staged by DownloadAndApplyUpdateAsync. The list lives only in memory, so
        /// ExecuteUpdateOnRestart must be called on this instance before the process ends.
        /// </summary>
        private readonly List<ScheduledFile> _scheduledFiles = new List<ScheduledFile>();

        public event EventHandler<UpdatePackageEventArgs> UpdateAvailable;
        public event EventHandler<UpdateErrorEventArgs> UpdateError;
        public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;
        /// <summary>
        /// Raised once for every buffer written during the download.
        /// </summary>
        public event EventHandler<ProgressEventArgs> DownloadProgress;

        public EnhancedAutoUpdater(string updateUrl, string applicationName)
        {
            _updateUrl = updateUrl;
            _applicationName = applicationName;
            _backupDirectory = Path.Combine(_applicationDirectory, "Backup");
            _stagingDirectory = Path.Combine(_applicationDirectory, "UpdateStaging");
        }

        /// <summary>
        /// True, with UpdateAvailable raised, when the server offers a version newer than the
        /// running one. A failed check raises UpdateError and is rethrown to the caller.
        /// </summary>
        public async Task<bool> CheckForUpdatesAsync()
        {
            try
            {
                var json = await _httpClient.GetStringAsync(_updateUrl);
                var package = JsonSerializer.Deserialize<UpdatePackage>(json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // The comparison uses the version of the assembly that contains this class.
                var running = typeof(EnhancedAutoUpdater).Assembly.GetName().Version;
                if (package == null || !Version.TryParse(package.Version, out var offered) || offered <= running)
                    return false;

                UpdateAvailable?.Invoke(this, new UpdatePackageEventArgs(package));
                return true;
            }
            catch (Exception ex)
            {
                UpdateError?.Invoke(this, new UpdateErrorEventArgs($"Güncelleme kontrolü başarısız: {ex.Message}", ex));
                throw;
            }
        }

        public async Task<bool> DownloadAndApplyUpdateAsync(UpdatePackage package)
        {
            // Each call gets a fresh GUID-named folder under the temp path, which keeps runs
            // apart. The finally block deletes it whatever the outcome.
            var workDirectory = Path.Combine(Path.GetTempPath(), $"{_applicationName}_update_{Guid.NewGuid():N}");
            // Collects every installed file overwritten so far. The catch block restores exactly
            // these, so files not yet reached stay as installed.
            var backups = new List<BackupFile>();
            try
            {
                Directory.CreateDirectory(workDirectory);
                var zipPath = Path.Combine(workDirectory, "package.zip");
                await DownloadAsync(package, zipPath);
                var extractDirectory = Path.Combine(workDirectory, "files");
                // Extracted files are looked up by RelativePath, or by FileName when RelativePath
                // is empty, so the zip layout must match the package's file list.
                ZipFile.ExtractToDirectory(zipPath, extractDirectory);

                // Every hash is checked before the first file is touched.
                foreach (var file in package.Files)
                {
                    // A file that is listed but missing from the zip makes File.OpenRead throw.
                    // That also aborts the update before any file is replaced.
                    var hash = ComputeHash(Path.Combine(extractDirectory, RelativePathOf(file)));
                    // ComputeHash yields lowercase hex, so the ignore-case comparison also accepts
                    // hashes written in uppercase.
                    if (!string.Equals(hash, file.FileHash, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException($"Dosya doğrulanamadı (SHA-256 uyuşmuyor): {file.FileName}");
                }

                var result = new UpdateResult();
                // Files are replaced in list order. An exception other than IOException from the
                // target copy stops the loop, and the catch restores the files already replaced.
                foreach (var file in package.Files)
                {
                    var relativePath = RelativePathOf(file);
                    var fileResult = ReplaceFile(Path.Combine(extractDirectory, relativePath),
                        Path.Combine(_applicationDirectory, relativePath), relativePath, backups);
                    if (fileResult.ScheduledForRestart)
                        result.LockedFiles.Add(file.FileName);
                    else
                        result.UpdatedFiles.Add(file.FileName);
                    // A restart is needed when a file was staged, or when an executable or library
                    // was replaced in place, because the running process still has the old code
                    // loaded.
                    if (fileResult.ScheduledForRestart || IsRunningCode(file))
                        result.NeedsRestart = true;
                }

                // Only the restart flag and the two counts leave this method, through
                // UpdateCompleted; the caller itself gets just true.
                result.Success = true;
                UpdateCompleted?.Invoke(this, new UpdateCompletedEventArgs(true, result.NeedsRestart,
                    $"Sürüm {package.Version}: {result.UpdatedFiles.Count} dosya güncellendi, {result.LockedFiles.Count} dosya yeniden başlatmada güncellenecek."));
                return true;
            }
            catch (Exception ex)
            {
                // Restoring runs before UpdateError is raised, so handlers see the installed files
                // already rolled back.
                RestoreBackups(backups);
                UpdateError?.Invoke(this, new UpdateErrorEventArgs($"Güncelleme uygulanamadı: {ex.Message}", ex));
                return false;
            }
            finally
            {
                // A cleanup failure is ignored, so it can neither turn a success into an exception
                // nor hide the original error.
                try { Directory.Delete(workDirectory, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Starts a detached process that waits for this one to end, moves the staged files into
        /// place and starts the program again.
        /// </summary>
        public void ExecuteUpdateOnRestart()
        {
            // The script polls for this process ID. It must be started while this process is still
            // alive, and the moves happen only once this process has exited.
            var processId = Process.GetCurrentProcess().Id;
            // The restart target is built from the app domain's friendly name inside the
            // application folder.
            var executable = Path.Combine(_applicationDirectory, AppDomain.CurrentDomain.FriendlyName);
            var script = new StringBuilder();
            ProcessStartInfo startInfo;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                script.AppendLine("@echo off");
                // The batch loop checks every second whether tasklist still lists the PID and
                // repeats until it is gone. The moves therefore run only after the old process has
                // let go of its files.
                script.AppendLine($":wait\r\ntasklist /FI \"PID eq {processId}\" | find \"{processId}\" >nul && (timeout /t 1 >nul & goto wait)");
                foreach (var file in _scheduledFiles)
                    script.AppendLine($"move /y \"{file.TempSourcePath}\" \"{file.TargetPath}\"");
                script.AppendLine($"start \"\" \"{executable}\"");
                var path = Path.Combine(Path.GetTempPath(), $"{_applicationName}_update.cmd");
                File.WriteAllText(path, script.ToString());
                // CreateNoWindow takes effect only with UseShellExecute set to false, which is
                // done below for both branches.
                startInfo = new ProcessStartInfo("cmd.exe", $"/c \"{path}\"") { CreateNoWindow = true };
            }
            else
            {
                // Under Mono the program is started again by the runtime that runs it now.
                var runtime = Process.GetCurrentProcess().MainModule.FileName;
                // kill -0 sends no signal and only tests whether the process still exists, so the
                // loop sleeps one second at a time until it is gone.
                script.AppendLine($"while kill -0 {processId} 2>/dev/null; do sleep 1; done");
                foreach (var file in _scheduledFiles)
                    script.AppendLine($"mv -f '{file.TempSourcePath}' '{file.TargetPath}'");
                // exec replaces the shell with the runtime that runs this process, found from its
                // main module. That runtime starts the same executable again from the application
                // folder.
                script.AppendLine($"cd '{_applicationDirectory}' && exec '{runtime}' '{executable}'");
                var path = Path.Combine(Path.GetTempPath(), $"{_applicationName}_update.sh");
                File.WriteAllText(path, script.ToString());
                startInfo = new ProcessStartInfo("/bin/sh", $"\"{path}\"");
            }
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        /// <summary>Writes, copies and deletes a file in the application and backup folders.</summary>
        public void TestFileOperations()
        {
            // Each folder is tested on its own, and a failure only prints to the console, so one
            // unwritable folder does not stop the check of the other.
            foreach (var directory in new[] { _applicationDirectory, _backupDirectory })
            {
                try
                {
                    Directory.CreateDirectory(directory);
                    var original = Path.Combine(directory, "update_test.tmp");
                    var copy = Path.Combine(directory, "update_test_copy.tmp");
                    File.WriteAllText(original, DateTime.Now.ToString("O"));
                    Console.WriteLine($"Yazma başarılı: {original}");
                    File.Copy(original, copy, true);
                    Console.WriteLine($"Kopyalama başarılı: {copy}");
                    File.Delete(original);
                    File.Delete(copy);
                    Console.WriteLine($"Silme başarılı: {directory}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Dosya işlemi başarısız ({directory}): {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private async Task DownloadAsync(UpdatePackage package, string zipPath)
        {
            // ResponseHeadersRead lets the body stream to disk chunk by chunk instead of being
            // buffered in memory first.
            using var response = await _httpClient.GetAsync(package.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            // The total size comes from Content-Length and falls back to the package's PackageSize
            // when the server sends none.
            long total = response.Content.Headers.ContentLength ?? package.PackageSize;
            using var input = await response.Content.ReadAsStreamAsync();
            using var output = File.Create(zipPath);
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await output.WriteAsync(buffer, 0, read);
                received += read;
                // The percentage is computed in long before the cast. For example, 40960 received
                // of 163840 gives 4096000 / 163840 = 25. A total of 0 reports 0 rather than
                // dividing by zero.
                int percentage = total > 0 ? (int)(received * 100 / total) : 0;
                DownloadProgress?.Invoke(this, new ProgressEventArgs(percentage, received, total));
            }
        }

        /// <summary>Backup and staged copies keep the file's relative path, so that files of one name
        /// in different folders do not overwrite each other's copy.</summary>
        private FileUpdateResult ReplaceFile(string source, string target, string relativePath, List<BackupFile> backups)
        {
            // The target's folder is created first, so files in new subfolders can be copied.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target))
            {
                // The backup name is the relative path plus the local time as yyyyMMddHHmmss and
                // .bak. Two replacements of the same file within one second share a name, and the
                // later copy overwrites the earlier one.
                var backupPath = Path.Combine(_backupDirectory, $"{relativePath}.{DateTime.Now:yyyyMMddHHmmss}.bak");
                Directory.CreateDirectory(Path.GetDirectoryName(backupPath));
                File.Copy(target, backupPath, true);
                // Only files that already existed get a backup entry, so a rollback leaves newly
                // added files in place.
                backups.Add(new BackupFile { OriginalPath = target, BackupPath = backupPath });
            }
            try
            {
                // An IOException, such as a sharing violation on a file the running program holds
                // open, switches to staging. Any other exception goes to the caller's rollback.
                File.Copy(source, target, true);
                return new FileUpdateResult { Success = true, TargetPath = target };
            }
            catch (IOException)
            {
                // The file is in use: stage it and move it into place on restart.
                var staged = Path.Combine(_stagingDirectory, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(staged));
                File.Copy(source, staged, true);
                // The staged copy is recorded for ExecuteUpdateOnRestart. The target keeps its old
                // content until the restart script moves the copy in.
                _scheduledFiles.Add(new ScheduledFile { TempSourcePath = staged, TargetPath = target, FileName = relativePath });
                return new FileUpdateResult { Success = true, ScheduledForRestart = true, TargetPath = target };
            }
        }

        private static void RestoreBackups(List<BackupFile> backups)
        {
            foreach (var backup in backups)
            {
                // Each restore is attempted independently. A failure is printed and the remaining
                // backups are still copied back.
                try { File.Copy(backup.BackupPath, backup.OriginalPath, true); }
                catch (Exception ex) { Console.WriteLine($"Yedek geri yüklenemedi: {backup.OriginalPath}: {ex.Message}"); }
            }
        }

        private static string RelativePathOf(UpdateFile file) =>
            string.IsNullOrEmpty(file.RelativePath) ? file.FileName : file.RelativePath;

        /// <summary>
        /// Type is matched case-insensitively against UpdateFileType. An unknown or missing type
        /// counts as not code.
        /// </summary>
        private static bool IsRunningCode(UpdateFile file) =>
            Enum.TryParse<UpdateFileType>(file.Type, true, out var type)
            && (type == UpdateFileType.Executable || type == UpdateFileType.Library);

        private static string ComputeHash(string path)
        {
            using var sha256 = SHA256.Create();
            using var stream = File.OpenRead(path);
            // Two lowercase hex digits per byte give 64 characters for a SHA-256 hash.
            return string.Concat(sha256.ComputeHash(stream).Select(b => b.ToString("x2")));
        }
    }
}
