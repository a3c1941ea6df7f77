/*
 * Keeps one SignalR hub connection for the whole client in static state, and routes server
 * messages to the Dashboard window and to files on disk. ConnectAsync builds the connection,
 * registers the message and lifecycle handlers, then starts it; the public request methods call
 * hub methods on that connection only while IsConnected is set. The root-certificate update runs
 * as a chain across handlers. CheckVersionNumber asks for certificates, each
 * ReceiveRootCertificate writes one file, AllRootCertificatesSent requests the licence, and
 * SetLicenceFile writes it and only then saves the new version. Reconnection has two stages:
 * SignalR's built-in retries first, then a manual backoff loop once the connection closes, unless
 * DisconnectAsync has set the manual-disconnect flag.
 */
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.Log;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ESigner.ClientApp.Helpers
{
    /// <summary>
    /// All members are static, so every caller shares one connection, one reconnect token and one
    /// set of flags.
    /// </summary>
    public class WebSocketHelper
    {

        /// <summary>
        /// Set by DisconnectAsync and cleared by each ConnectAsync; while it is true, neither the
        /// Closed handler nor a failed connect starts the manual reconnect loop.
        /// </summary>
        private static bool _isManualDisconnect = false;
        /// <summary>
        /// The current connection, replaced on each ConnectAsync; ReconnectLoopAsync and
        /// EnsureConnectionAsync read its State to choose between restarting it and building a new
        /// one.
        /// </summary>
        private static HubConnection _connection;
        /// <summary>
        /// Replaced on every ConnectAsync; every message handler and UpdateUIConnectionStatus call
        /// into this window.
        /// </summary>
        public static Dashboard MainWindow { get; private set; }
        /// <summary>
        /// Set when CheckVersionNumber finds a mismatch, and written to settings by SetLicenceFile
        /// once the licence has been saved.
        /// </summary>
        public static string NewVersion { get; private set; }
        /// <summary>
        /// A flag kept by the lifecycle handlers and the connect paths; the public request methods
        /// test it, not the connection's State.
        /// </summary>
        public static bool IsConnected = false;
        /// <summary>
        /// When true, the next CheckVersionNumber runs the full update even if the versions match;
        /// only that branch resets it.
        /// </summary>
        public static bool manualTrigger = false;
        /// <summary>
        /// One source per ConnectAsync; cancelling it stops whichever reconnect loop holds its
        /// token.
        /// </summary>
        private static CancellationTokenSource _reconnectCts;
        /// <summary>
        /// Lets ReconnectLoopAsync build a fresh connection without being passed the URL again.
        /// </summary>
        private static string _lastHubUrl;

        // Sequential backoff delays: 0s → 2s → 5s → 10s → 30s → 60s (max)
        private static readonly TimeSpan[] ReconnectDelays = new[]
        {
            TimeSpan.FromSeconds(0),     // Instant for first reconnectDelays[0]
            TimeSpan.FromSeconds(2),     // 2s for second reconnectDelays[1]
            TimeSpan.FromSeconds(5),     // 5s for third reconnectDelays[2]
            TimeSpan.FromSeconds(10),    // 10s for 4th reconnectDelays[3]
            TimeSpan.FromSeconds(30),    // 30s for 5th reconnectDelays[4]
            TimeSpan.FromSeconds(60),    // 60s for 6th+ reconnectDelays[5]
            TimeSpan.FromSeconds(60),    // 60s for 6th+ reconnectDelays[6]
            TimeSpan.FromSeconds(60),    // 60s for 6th+ reconnectDelays[7]
            TimeSpan.FromSeconds(60),    // 60s for 6th+ reconnectDelays[8]
            TimeSpan.FromSeconds(60),    // 60s for 6th+ reconnectDelays[9]
        };

        /// <summary>
        /// Must run before any request method can send anything. It may be called again at any
        /// time; each call replaces the connection, cancels the loop tied to the old token and
        /// registers fresh handlers. On failure it logs, starts the manual loop unless a manual
        /// disconnect is in effect, and rethrows, so callers see the error while retries go on in
        /// the background.
        /// </summary>
        public static async Task ConnectAsync(string hubUrl, Dashboard dashboard)
        {
            try
            {
                Logger.Info("WebSocket connecting");

                MainWindow = dashboard;
                _lastHubUrl = hubUrl;
                // Clearing the flag here turns automatic reconnection back on after an earlier
                // DisconnectAsync.
                _isManualDisconnect = false;

                // Cancel any existing reconnect loop
                _reconnectCts?.Cancel();
                // The Closed handler and the catch below both start ReconnectLoopAsync with
                // whichever source is current when they run.
                _reconnectCts = new CancellationTokenSource();

                // previous is disposed only after the new connection is built; the local
                // connection is captured by the Closed handler so it can tell itself apart from
                // later replacements.
                var previous = _connection;
                // With an array, the built-in reconnect makes one attempt per entry, ten here,
                // before it gives up and raises Closed; the waits alone add up to 0+2+5+10+30+5×60
                // = 347 s.
                var connection = _connection = new HubConnectionBuilder()
                    .WithUrl(hubUrl)
                    .WithAutomaticReconnect(ReconnectDelays) // Instant first retry, then 2s, 5s, 10s, 30s, 60s
                    .Build();

                // The replaced connection is stopped and disposed, so it keeps no socket,
                // reconnect or handlers of its own.
                if (previous != null)
                    await previous.DisposeAsync();

                // The payload is JSON for a FunctionResultWithData<SignParameter>; it is handed to
                // CompleteDownload on the UI thread.
                _connection.On<string>("SetSignParameter", (jsonData) =>
                {
                    try
                    {
                        Logger.Debug("Received SetSignParameter message");
                        var response = JsonConvert.DeserializeObject<FunctionResultWithData<SignParameter>>(jsonData);

                        // SignalR runs handlers off the UI thread, so the call is marshalled with
                        // Invoke, which blocks this handler until the window has run it.
                        if (MainWindow.InvokeRequired)
                        {
                            MainWindow.Invoke(new Action(() => MainWindow.CompleteDownload(response)));
                        }
                        else
                        {
                            MainWindow.CompleteDownload(response);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A payload that fails to deserialize ends here in the log, and
                        // CompleteDownload is not called.
                        Logger.Error("Error in SetSignParameter handler: " + ex.Message);
                    }
                });


                // Only logged; the payload is never read.
                _connection.On<string>("SignatureCompleted", (jsonData) =>
                {
                    try
                    {
                        Logger.Debug("Received SignatureCompleted message");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in SignatureCompleted handler: " + ex.Message);
                    }
                });

                // First step of the root-certificate update chain.
                _connection.On<string>("CheckVersionNumber", async (version) =>
                {
                    try
                    {                     
                        // A null stored version is turned into an empty string so Equals below
                        // cannot throw; an empty string then differs from any non-empty server
                        // version, so a first run updates.
                        if (AppSettings.CurrentSettings.RootCertVersion == null)
                        {
                            AppSettings.CurrentSettings.RootCertVersion = "";
                        }

                        Logger.Info("Checking version: " + version + " vs current: " + AppSettings.CurrentSettings.RootCertVersion);
                        // Ordinal comparison. For example, stored "3" and server "4" start an
                        // update; stored "4" and server "4" finish version control, unless
                        // manualTrigger forces an update and is reset.
                        if (!AppSettings.CurrentSettings.RootCertVersion.Equals(version) || manualTrigger)
                        {
                            manualTrigger = false;
                            // Persisted only in SetLicenceFile, so an update cut off midway leaves
                            // the old version stored and the next check runs the update again.
                            NewVersion = version;
                            Logger.Info("Version mismatch detected, updating root certificate");
                            // Sends nothing if IsConnected is false; if it rethrows a hub error,
                            // the catch below logs it.
                            await UpdateRootCertificateAsync();
                        }
                        else
                        {
                            Logger.Debug("Version check passed, completing version control");
                            if (MainWindow.InvokeRequired)
                            {
                                MainWindow.Invoke(new Action(() => MainWindow.CompleteVersionControl()));
                            }
                            else
                            {
                                MainWindow.CompleteVersionControl();
                            }
                        }
                       
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in CheckVersionNumber handler: " + ex.Message);
                    }
                });


                _connection.On<string>("ReceiveRootCertificate", async (jsonData) =>
                {
                    try
                    {
                        Logger.Debug("Received root certificate");
                        // If the payload is JSON null, the checks in AddCertificate log it and
                        // write nothing.
                        var response = JsonConvert.DeserializeObject<RootCertificate>(jsonData);
                        await AddCertificate(response);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in ReceiveRootCertificate handler: " + ex.Message);
                    }
                });


                _connection.On("AllRootCertificatesSent", async () =>
                {
                    try
                    {
                        Logger.Debug("All root certificates sent, getting license file");
                        // If IsConnected is false at this point, the request is skipped and the
                        // chain stops without CompleteVersionControl.
                        await GetLicenceFileAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in AllRootCertificatesSent handler: " + ex.Message);
                    }
                });


                // Last step of the chain: it writes the licence, then stores NewVersion and saves
                // settings before telling the window that version control is complete.
                _connection.On<string>("SetLicenceFile", async (base64File) =>
                {
                    try
                    {
                        Logger.Debug("Received license file");
                        await AddLicenceFile(base64File);

                        AppSettings.CurrentSettings.RootCertVersion = NewVersion;
                        AppSettings.SaveSettings();
                        Logger.Info("Updated root certificate version to: " + NewVersion);
                        if (MainWindow.InvokeRequired)
                        {
                            MainWindow.Invoke(new Action(() => MainWindow.CompleteVersionControl()));
                        }
                        else
                        {
                            MainWindow.CompleteVersionControl();
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in SetLicenceFile handler: " + ex.Message);
                    }
                });

                // Also raised by StopAsync in DisconnectAsync; there _isManualDisconnect keeps the
                // loop from starting, though the flag and window are still updated.
                _connection.Closed += async (error) =>
                {
                    // The close of a connection that was replaced is no news about the current one.
                    if (connection != _connection)
                        return;
                    Logger.Warning("WebSocket connection closed: " + (error?.Message ?? "Unknown reason"));
                    IsConnected = false;
                    UpdateUIConnectionStatus(false);

                    // Built-in reconnect exhausted — start our own manual reconnect loop
                    if (!_isManualDisconnect)
                    {
                        Logger.Info("Built-in reconnect exhausted, starting manual reconnect loop...");
                        // Fire-and-forget; _reconnectCts is read when the task runs, so a later
                        // ConnectAsync or DisconnectAsync cancels this loop through that token.
                        _ = Task.Run(() => ReconnectLoopAsync(_reconnectCts!.Token));
                    }
                };

                // Reconnected and Reconnecting track only the built-in retries; they update the
                // flag and the window, and nothing is sent to the server again.
                _connection.Reconnected += async (connectionId) =>
                {
                    Logger.Info("WebSocket reconnected: " + connectionId);
                    IsConnected = true;
                    UpdateUIConnectionStatus(true);
                };

                // While retries are under way IsConnected stays false, so the public request
                // methods return early until Reconnected or a new connect.
                _connection.Reconnecting += async (error) =>
                {
                    Logger.Warning("WebSocket reconnecting: " + (error?.Message ?? "Unknown reason"));
                    IsConnected = false;
                    UpdateUIConnectionStatus(false);
                };

                Logger.Debug("Starting WebSocket connection...");
                // Handlers are registered before StartAsync so that messages arriving right after
                // the start have a handler.
                await _connection.StartAsync();
                // The window status is not updated on this path; only the lifecycle handlers and
                // ReconnectLoopAsync call UpdateUIConnectionStatus.
                IsConnected = true;
                Logger.Info("WebSocket connected successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("WebSocket connection failed: " + ex.Message);
                Logger.Error("Stack trace: " + ex.StackTrace);
                IsConnected = false;
                // A connection that never started raises no Closed, so the manual reconnect loop
                // is started here instead.
                if (!_isManualDisconnect)
                    _ = Task.Run(() => ReconnectLoopAsync(_reconnectCts!.Token));
                // ReconnectLoopAsync and EnsureConnectionAsync rely on this rethrow to count a
                // failed attempt or to return false.
                throw;
            }
        }

        /// <summary>
        /// Helper method to update UI connection status on the UI thread
        /// </summary>
        private static void UpdateUIConnectionStatus(bool connected)
        {
            // Lifecycle events can fire while the window is closing, so a missing or disposed
            // window is skipped.
            if (MainWindow != null && !MainWindow.IsDisposed)
            {
                if (MainWindow.InvokeRequired)
                {
                    MainWindow.Invoke(new Action(() => MainWindow.SetWebSocketConnectionStatus(connected)));
                }
                else
                {
                    MainWindow.SetWebSocketConnectionStatus(connected);
                }
            }
        }

        /// <summary>
        /// Manual reconnect loop: keeps trying until connected or cancellation
        /// Skips wasted local-guard retries by checking connection state first
        /// </summary>
        private static async Task ReconnectLoopAsync(CancellationToken cancellationToken)
        {
            // The count belongs to this loop only; a loop started by a later ConnectAsync counts
            // from 1 again.
            int attempt = 0;
            while (!cancellationToken.IsCancellationRequested)
            {
                // The delay comes before each try, so even the first attempt waits 5 s after the
                // built-in retries give up.
                attempt++;

                // Exponential backoff: 5s, 7s, 11s, 19s, ... up to 300s
                int delayInSeconds = (int)Math.Min(Math.Pow(2, attempt)+3, 300);

                // Delays per attempt: 1→5 s, 2→7, 3→11, 4→19, 5→35, 6→67, 7→131, 8→259; from
                // attempt 9 on, 2^9+3 = 515 is capped to 300.
                Logger.Info($"Auto-reconnect attempt #{attempt} in {delayInSeconds} seconds...");

                try
                {
                    // Cancellation during the wait throws TaskCanceledException and ends the loop;
                    // a token cancelled at any other point ends it at the while check.
                    await Task.Delay(TimeSpan.FromSeconds(delayInSeconds), cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    Logger.Info("Auto-reconnect cancelled");
                    break;
                }

                try
                {
                    // Check connection state before calling StartAsync to avoid
                    // the local guard "The HubConnection cannot be started if it is not in the Disconnected state."
                    // which would waste a valid retry attempt
                    if (_connection != null && _connection.State == HubConnectionState.Disconnected)
                    {
                        // Reuses the existing object and its handlers. If StartAsync throws, the
                        // catch below counts the attempt, and the new-connection branch is not
                        // tried in this pass.
                        await _connection.StartAsync(cancellationToken);
                        IsConnected = true;
                        Logger.Info($"Auto-reconnect succeeded on attempt #{attempt}");
                        UpdateUIConnectionStatus(true);
                        break;
                    }

                    // If the connection was replaced or is in an invalid state, create a new one
                    if (_connection == null || _connection.State != HubConnectionState.Connected)
                    {
                        // Reached when there is no connection, or when it is Connecting or
                        // Reconnecting.
                        Logger.Info("Connection object invalid, creating new connection...");

                        // Without a live window or a stored URL nothing is tried, and the loop
                        // waits for its next delay.
                        if (MainWindow != null && !MainWindow.IsDisposed && !string.IsNullOrEmpty(_lastHubUrl))
                        {
                            // This replaces _connection and cancels the token this loop holds, so
                            // the loop stops at the next check whether or not the connect worked;
                            // a connect that failed has started a loop of its own.
                            await WebSocketHelper.ConnectAsync(_lastHubUrl, MainWindow);
                            
                            if (IsConnected)
                            {
                                Logger.Info($"Auto-reconnect (new connection) succeeded on attempt #{attempt}");
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Already connected (someone else reconnected us)
                        Logger.Info("Connection already active, stopping reconnect loop");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Covers both a failed StartAsync and the rethrow from ConnectAsync;
                    // IsConnected stays false, so the request methods keep returning early.
                    Logger.Warning($"Auto-reconnect attempt #{attempt} failed: {ex.Message}");
                    IsConnected = false;
                    // Loop continues — next attempt will be further out
                }
            }
        }

        /// <summary>
        /// Decodes the base64 text and overwrites Configs/lisans.xml under the process's current
        /// working directory. Bad base64 throws FormatException inside the try and is only logged,
        /// so the caller carries on. There is no await, so the whole method runs synchronously.
        /// </summary>
        private static async Task AddLicenceFile(string base64File)
        {
            if (string.IsNullOrWhiteSpace(base64File))
            {
                Logger.Warning("Invalid license file data received");
                return;
            }

            try
            {
                string folderPath = Path.Combine(Directory.GetCurrentDirectory(), "Configs");
                Logger.Debug("License folder path: " + folderPath);

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    Logger.Debug("Created Configs directory");
                }

                string licenceFilePath = Path.Combine(folderPath, "lisans.xml");
                byte[] fileBytes = Convert.FromBase64String(base64File);
                File.WriteAllBytes(licenceFilePath, fileBytes);
                
                Logger.Info($"License file saved successfully: {licenceFilePath} ({fileBytes.Length} bytes)");
            }
            catch (Exception ex)
            {
                Logger.Error("Error saving license file: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one decoded certificate under RootCerts in the current working directory,
        /// overwriting any file of the same name. Invalid data, names that leave the folder, bad
        /// base64 and I/O errors are all logged and return without throwing.
        /// </summary>
        private static async Task AddCertificate(RootCertificate certificate)
        {
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.FileName) || string.IsNullOrWhiteSpace(certificate.FileBase64))
            {
                Logger.Warning("Invalid certificate data received");
                return;
            }

            try
            {
                string folderPath = Path.Combine(Directory.GetCurrentDirectory(), "RootCerts");
                Logger.Debug("Certificate folder path: " + folderPath);

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    Logger.Debug("Created RootCerts directory");
                }

                string fullFolderPath = Path.GetFullPath(folderPath);
                // GetFullPath resolves ".." segments, and Path.Combine returns the name alone when
                // it is rooted, so this is the path the write would really use.
                string certFilePath = Path.GetFullPath(Path.Combine(fullFolderPath, certificate.FileName));
                // The trailing separator means only a true child path matches. With folder
                // C:\app\RootCerts, "..\RootCertsOld\a.cer" resolves to C:\app\RootCertsOld\a.cer,
                // which lacks the prefix C:\app\RootCerts\ and is rejected, while "a.cer" passes.
                string folderPrefix = fullFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Case is ignored, as it is in Windows file names.
                if (!certFilePath.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Warning("Invalid certificate file name received: " + certificate.FileName);
                    return;
                }

                byte[] fileBytes = Convert.FromBase64String(certificate.FileBase64);
                File.WriteAllBytes(certFilePath, fileBytes);
                
                Logger.Info($"Certificate saved successfully: {certFilePath} ({fileBytes.Length} bytes)");
               
            }
            catch (Exception ex)
            {
                Logger.Error("Error adding certificate: " + ex.Message);
            }
        }

        /// <summary>
        /// Download license file only (used when auto-download is disabled)
        /// This method only downloads and saves the license file without changing root certificates
        /// </summary>
        public static async Task DownloadLicenseFileOnlyAsync()
        {
            // Invokes the same GetLicenceFile hub method as GetLicenceFileAsync.
            if (!IsConnected)
            {
                Logger.Warning("WebSocket not connected - DownloadLicenseFileOnly");
                return;
            }

            try
            {
                Logger.Info("Requesting license file download only...");
                await _connection.InvokeAsync("GetLicenceFile");
                Logger.Debug("DownloadLicenseFileOnly request sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error downloading license file only: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Every request method follows one pattern: return quietly when IsConnected is false,
        /// otherwise InvokeAsync the hub method by name, and rethrow after logging. A skipped
        /// request raises nothing, so the caller gets no sign that nothing was sent.
        /// </summary>
        public static async Task GetSignParameterAsync(string digitKey)
        {
            if (!IsConnected)
            {
                Logger.Warning("WebSocket not connected - GetSignParameter");
                return;
            }

            try
            {
                Logger.Info("Requesting sign parameter for digitKey: " + digitKey);
                // The name must match the server's hub method; InvokeAsync completes when that
                // method returns, and fails if it throws.
                await _connection.InvokeAsync("GetSignParameter", digitKey);
                Logger.Debug("GetSignParameter request sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting sign parameter: " + ex.Message);
                throw;
            }
        }

        public static async Task CompleteSignatureAsync(string data)
        {
            if (!IsConnected)
            {
                Logger.Warning("WebSocket not connected - CompleteSignature");
                return;
            }

            try
            {
                Logger.Info("Completing signature...");
                // This hub method name includes the Async suffix, unlike the others.
                await _connection.InvokeAsync("CompleteSignatureAsync", data);
                Logger.Debug("CompleteSignature request sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error completing signature: " + ex.Message);
                throw;
            }
        }

        public static async Task GetRootCertificateVersionAsync()
        {
            if (!IsConnected)
            {
                Logger.Warning("WebSocket not connected - GetRootCertificateVersion");
                return;
            }

            try
            {
                Logger.Debug("Getting root certificate version...");
                await _connection.InvokeAsync("GetRootCertificateVersion");
                Logger.Debug("GetRootCertificateVersion request sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting root certificate version: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Called by the CheckVersionNumber handler when the versions differ or manualTrigger is
        /// set.
        /// </summary>
        public static async Task UpdateRootCertificateAsync()
        {
            if (!IsConnected)
            {
                Logger.Warning("WebSocket not connected - UpdateRootCertificate");
                return;
            }

            try
            {
                Logger.Info("Updating root certificate...");
                await _connection.InvokeAsync("UpdateRootCertificate");
                Logger.Debug("UpdateRootCertificate request sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error updating root certificate: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Called by the AllRootCertificatesSent handler.
        /// </summary>
        public static async Task GetLicenceFileAsync()
        {
            if (!IsConnected)
            {
                Logger.Warning("WebSocket not connected - GetLicenceFile");
                return;
            }

            try
            {
                Logger.Debug("Getting licence file...");
                await _connection.InvokeAsync("GetLicenceFile");
                Logger.Debug("GetLicenceFile request sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting licence file: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The flag is set before StopAsync, because StopAsync raises Closed and the handler would
        /// otherwise start a reconnect loop. _connection still points to the disposed object
        /// afterwards, so EnsureConnectionAsync sees it as not Connected and builds a new one.
        /// </summary>
        public static async Task DisconnectAsync()
        {
            try
            {
                _isManualDisconnect = true;
                _reconnectCts?.Cancel();

                if (_connection != null)
                {
                    Logger.Info("Disconnecting WebSocket...");
                    await _connection.StopAsync();
                    await _connection.DisposeAsync();
                    Logger.Info("WebSocket connection closed successfully");
                    IsConnected = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; if StopAsync or DisposeAsync throws, IsConnected keeps
                // its old value.
                Logger.Error("Error disconnecting WebSocket: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the connection's real State rather than the IsConnected flag. Any state but
        /// Connected, including Reconnecting during built-in retries, leads to a full ConnectAsync
        /// that replaces the connection. It uses the URL from current settings, whereas
        /// ReconnectLoopAsync reuses _lastHubUrl. A ConnectAsync failure is caught here and becomes
        /// false.
        /// </summary>
        public static async Task<bool> EnsureConnectionAsync()
        {
            try
            {
                if (_connection == null || _connection.State != HubConnectionState.Connected)
                {
                    Logger.Warning("WebSocket connection lost, attempting to reconnect...");
                    IsConnected = false;
                    if (MainWindow != null && !MainWindow.IsDisposed)
                    {
                        await ConnectAsync(AppSettings.CurrentSettings.WebSocketUrl, MainWindow);
                    }
                }
                // With no live window nothing is attempted, and this returns false.
                return IsConnected;
            }
            catch (Exception ex)
            {
                Logger.Error("Error ensuring WebSocket connection: " + ex.Message);
                return false;
            }
        }
    }
}
