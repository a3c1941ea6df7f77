/*
 * Coordinates a Windows Forms dashboard, a smart card reader manager and a WebSocket link for a
 * signing client, and turns signing requests into calls on a signing engine chosen by signature
 * type. ShowAsync creates and shows the dashboard, then starts InitializeAsync on a pool thread,
 * which creates the smart card manager, lists terminals and connects the WebSocket using the
 * dashboard. Signing and terminal queries create the manager lazily when it is still null. State
 * changes reach listeners through three events, and Cleanup disposes the manager, closes the
 * dashboard and clears the flags so that a later ShowAsync starts over.
 */
using System.Text;
using System.Windows.Forms;
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.Helpers;
using ESigner.ClientApp.Log;
using ESigner.ClientApp.SignEngine;
using ESigner.Common.Enums;

namespace ESigner.ClientApp
{
    public class MainController
    {
        /// <summary>
        /// Created by InitializeSmartCardManagerAsync, which replaces any earlier instance; set to
        /// null only by Cleanup. Most query methods treat null as "not ready" and return a default
        /// value instead of throwing.
        /// </summary>
        private SmartCardManager _smartCardManager;
        /// <summary>
        /// Written from the pool thread during initialization, from reconnects and from
        /// SetWebSocketConnectionStatus, so readers see the last value written by any of them.
        /// </summary>
        private bool _isWebSocketConnected;
        private Dashboard _dashboard;
        /// <summary>
        /// Becomes true only after both the smart card step and the WebSocket step return, and goes
        /// back to false in Cleanup.
        /// </summary>
        private bool _isInitialized;
        private ESignerService _eSignerService;

        public SmartCardManager SmartCardManager => _smartCardManager;

        public bool IsWebSocketConnected => _isWebSocketConnected;

        public bool IsInitialized => _isInitialized;
        /// <summary>
        /// Handlers run synchronously on the thread that raises the event, which during
        /// initialization is a thread-pool thread, so a handler that touches controls must marshal
        /// to the UI thread itself.
        /// </summary>
        public event EventHandler<bool> ConnectionStatusChanged;
        public event EventHandler<List<string>> TerminalsChanged;
        public event EventHandler<string> ErrorOccurred;

        /// <summary>
        /// Guards the reads and writes of _isInitialized and the double-checked creation of the
        /// smart card manager in ProcessSigningRequestAsync.
        /// </summary>
        private readonly object _lockObject = new object();

        public MainController(ESignerService eSignerService)
        {
            // A null argument falls back to a newly constructed default service instead of being
            // rejected.
            if (eSignerService == null)
            {
                _eSignerService = new ESignerService();
            }
            else
            {
                _eSignerService = eSignerService;
            }
        }

        /// <summary>
        /// Calling this again while the dashboard is alive only brings it to the front and does not
        /// start initialization a second time.
        /// </summary>
        public async Task ShowAsync()
        {
            try
            {
                Logger.Debug("ShowAsync started...");

                // Check if already running on STA thread
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    // This throw is caught by the catch block below, which logs it, raises
                    // ErrorOccurred and rethrows it to the caller.
                    throw new InvalidOperationException("ShowAsync must be called on STA thread for Windows Forms");
                }

                // Check if GUI already exists
                if (_dashboard != null && !_dashboard.IsDisposed)
                {
                    Logger.Debug("Dashboard already exists, bringing to front...");

                    // Invoke on GUI thread
                    if (_dashboard.InvokeRequired)
                    {
                        // Invoke blocks until the UI thread has run ShowDashboardOnGuiThread.
                        _dashboard.Invoke(new Action(ShowDashboardOnGuiThread));
                    }
                    else
                    {
                        _dashboard.BringToFront();
                    }

                    return;
                }

                Logger.Debug("Creating Dashboard...");
                // Create and show dashboard
                _dashboard = new Dashboard(_eSignerService);
                // The controller must be attached before Show, so that the dashboard can reach it
                // from its first events.
                _dashboard.SetController(this);

                Logger.Info("Showing Dashboard...");
                // Use Show instead of Application.Run for control
                _dashboard.Show();

                // This branch only logs; no form is registered with Application here.
                if (Application.OpenForms.Count == 1)
                {
                    Logger.Debug("Setting as main application form");
                }

                // Start initialization in background (don't await - let GUI show first)
                if (!_isInitialized)
                {
                    Logger.Info("Initializing controller...");
                    // The task is discarded so that the form can appear at once. Its exceptions
                    // are caught inside the lambda, because nothing awaits the task. A failure can
                    // raise ErrorOccurred more than once, since InitializeAsync and
                    // InitializeSmartCardManagerAsync each raise it before rethrowing.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await InitializeAsync();
                            Logger.Info("Controller initialization completed successfully");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Controller initialization failed: " + ex.Message);
                            OnErrorOccurred("Initialization error: " + ex.Message);
                        }
                    });
                }

                Logger.Info("GUI mode initialized successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error showing GUI: {ex}");
                Logger.Error("Exception Type: " + ex.GetType().Name);
                Logger.Error("Message: " + ex.Message);
                Logger.Error("Stack Trace: " + ex.StackTrace);

                OnErrorOccurred("GUI initialization error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The smart card step must come first. It rethrows on failure and stops initialization.
        /// The WebSocket step swallows its own errors, so a failed connection still leaves the
        /// controller marked as initialized.
        /// </summary>
        private async Task InitializeAsync()
        {
            // The lock covers only the read of the flag; the slow steps below run outside it.
            lock (_lockObject)
            {
                if (_isInitialized)
                {
                    Logger.Debug("Already initialized, skipping...");
                    return;
                }
            }

            try
            {
                Logger.Info("Starting MainController initialization...");

                // Initialize SmartCardManager
                Logger.Debug("About to initialize SmartCardManager...");
                await InitializeSmartCardManagerAsync();
                Logger.Info("SmartCardManager initialization completed");

                // Initialize WebSocket client
                Logger.Debug("About to initialize WebSocket client...");
                await InitializeWebSocketClientAsync();
                Logger.Info("WebSocket client initialization completed");

                // Check current connection status
                _isWebSocketConnected = WebSocketHelper.IsConnected;
                Logger.Debug($"Connection status set to: {_isWebSocketConnected}");

                lock (_lockObject)
                {
                    _isInitialized = true;
                }

                Logger.Info("MainController initialized successfully");
                // Raised even when the WebSocket step has already raised it, so listeners can
                // receive the same status twice.
                OnConnectionStatusChanged(_isWebSocketConnected);
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing MainController: " + ex.Message);
                Logger.Error("Stack trace: " + ex.StackTrace);
                OnErrorOccurred("Initialization error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Each call builds a new manager on a pool thread, then reports the terminal list through
        /// TerminalsChanged. The list is empty if enumeration fails or takes longer than ten
        /// seconds. Exceptions from the constructor are logged, reported and rethrown.
        /// </summary>
        public async Task InitializeSmartCardManagerAsync()
        {
            try
            {
                Logger.Debug("Creating SmartCardManager instance...");

                // Create instance on background thread to avoid blocking
                await Task.Run(() =>
                {
                    _smartCardManager = new SmartCardManager();
                    Logger.Debug("Smart card manager created successfully");
                });

                // Get terminals with timeout protection
                Logger.Debug("Getting available terminals...");
                var terminals = await GetAvailableTerminalsWithTimeoutAsync();
                Logger.Info($"Found {terminals.Count} terminals");

                OnTerminalsChanged(terminals);
                Logger.Debug("Terminal change notification sent");
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing smart card manager: " + ex.Message);
                Logger.Error("Stack trace: " + ex.StackTrace);
                OnErrorOccurred("Smart card initialization error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The method never throws. A timeout, an exception from GetTerminals or a null manager all
        /// produce an empty list. Only the timeout also raises ErrorOccurred, while an exception is
        /// just logged.
        /// </summary>
        private async Task<List<string>> GetAvailableTerminalsWithTimeoutAsync()
        {
            try
            {
                Logger.Debug("Starting terminal enumeration with timeout...");

                // Create a timeout task
                var timeoutTask = Task.Delay(10000); // 10 second timeout
                var terminalsTask = Task.Run(() =>
                {
                    try
                    {
                        Logger.Debug("Calling GetTerminals()...");
                        var result = _smartCardManager?.GetTerminals() ?? new List<string>();
                        Logger.Debug($"GetTerminals() returned {result.Count} terminals");
                        return result;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("GetTerminals() threw exception: " + ex.Message);
                        throw;
                    }
                });

                // Wait for either completion or timeout
                var completedTask = await Task.WhenAny(terminalsTask, timeoutTask);
                if (completedTask == timeoutTask)
                {
                    Logger.Warning("Terminal enumeration timed out!");
                    OnErrorOccurred("Terminal enumeration timed out");
                    return new List<string>();
                }

                // Awaiting a finished task returns its list, or rethrows its exception into the
                // catch block below, which turns it into an empty list.
                return await terminalsTask;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetAvailableTerminalsWithTimeoutAsync: " + ex.Message);
                return new List<string>();
            }
        }

        private async Task InitializeWebSocketClientAsync()
        {
            // The dashboard is handed to WebSocketHelper.ConnectAsync, so with no dashboard this
            // method does nothing and the connection flag keeps its previous value.
            if (_dashboard != null)
            {
                try
                {
                    string wsUrl = AppSettings.CurrentSettings.WebSocketUrl;
                    Logger.Info("Connecting to WebSocket");

                    // Add timeout for WebSocket connection
                    var connectionTask = WebSocketHelper.ConnectAsync(wsUrl, _dashboard);
                    var timeoutTask = Task.Delay(5000); // 5 second timeout

                    var completedTask = await Task.WhenAny(connectionTask, timeoutTask);
                    // After five seconds the method gives up and reports a disconnected status.
                    // The connection attempt is not awaited and may still complete later.
                    if (completedTask == timeoutTask)
                    {
                        Logger.Warning("WebSocket connection timed out");
                        _isWebSocketConnected = false;
                        OnConnectionStatusChanged(false);
                        OnErrorOccurred("WebSocket connection timeout");
                        return;
                    }

                    // Awaiting the finished connect task rethrows any connection exception into
                    // the catch block below.
                    await connectionTask;

                    if (WebSocketHelper.IsConnected)
                    {
                        Logger.Info("WebSocket client connected successfully");
                        _isWebSocketConnected = true;
                        OnConnectionStatusChanged(true);

                        Logger.Debug("Getting root certificate version...");
                        // The root certificate version is requested only after a confirmed
                        // connection; a failure here is handled like a connection failure.
                        await WebSocketHelper.GetRootCertificateVersionAsync();
                        Logger.Debug("Root certificate version obtained");
                    }
                    else
                    {
                        Logger.Warning("WebSocket client connection failed");
                        _isWebSocketConnected = false;
                        OnConnectionStatusChanged(false);
                    }
                }
                catch (Exception ex)
                {
                    // The error is reported but not rethrown, so InitializeAsync goes on and
                    // completes.
                    Logger.Error("WebSocket client connection failed: " + ex.Message);
                    Logger.Error("Stack trace: " + ex.StackTrace);
                    _isWebSocketConnected = false;
                    OnConnectionStatusChanged(false);
                    OnErrorOccurred("WebSocket connection error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Creates the manager on first use. The listing itself goes through the ten-second guard
        /// and returns an empty list on timeout or error.
        /// </summary>
        public async Task<List<string>> GetAvailableTerminalsAsync()
        {
            if (_smartCardManager == null)
            {
                Logger.Debug("SmartCardManager not initialized, initializing now...");
                await InitializeSmartCardManagerAsync();
            }

            return await GetAvailableTerminalsWithTimeoutAsync();
        }

        /// <summary>
        /// Blocks the calling thread. Unlike the async version, enumeration has no timeout. A
        /// failure while creating the manager comes out of Wait as an AggregateException, because
        /// that call sits outside the try block.
        /// </summary>
        public List<string> GetAvailableTerminals()
        {
            if (_smartCardManager == null)
            {
                Logger.Debug("SmartCardManager not initialized for sync call");
                InitializeSmartCardManagerAsync().Wait();
            }

            try
            {
                Logger.Debug("Getting terminals synchronously...");
                var result = _smartCardManager.GetTerminals();
                Logger.Debug($"Sync GetTerminals returned {result.Count} terminals");
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting terminals: " + ex.Message);
                OnErrorOccurred("Terminal enumeration error: " + ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// The index is passed to the manager unchecked. Any exception, and a manager that is still
        /// null, both give false.
        /// </summary>
        public async Task<bool> IsCardPresentInTerminalAsync(int terminalIndex)
        {
            if (_smartCardManager == null)
            {
                return false;
            }

            return await Task.Run(() =>
            {
                try
                {
                    return _smartCardManager.IsCardPresent(terminalIndex);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error checking card presence: " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Blocks until the check finishes; the async method never throws, so Result is always a
        /// plain bool.
        /// </summary>
        public bool IsCardPresentInTerminal(int terminalIndex)
        {
            var task = IsCardPresentInTerminalAsync(terminalIndex);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Errors come back as text instead of exceptions. For example, with terminals ["A", "B"],
        /// index 1 and a card inserted the result is "B (Card: Present)", while index 2 gives
        /// "Invalid terminal index". The terminal list is read again on every call, without the
        /// ten-second guard.
        /// </summary>
        public async Task<string> GetTerminalInfoAsync(int terminalIndex)
        {
            if (_smartCardManager == null)
            {
                return "Smart card manager not initialized";
            }

            return await Task.Run(() =>
            {
                try
                {
                    var terminals = _smartCardManager.GetTerminals();
                    if (terminalIndex >= 0 && terminalIndex < terminals.Count)
                    {
                        string terminalName = terminals[terminalIndex];
                        bool cardPresent = _smartCardManager.IsCardPresent(terminalIndex);
                        return terminalName + " (Card: " + (cardPresent ? "Present" : "Absent") + ")";
                    }
                    return "Invalid terminal index";
                }
                catch (Exception ex)
                {
                    Logger.Error("Error getting terminal info: " + ex.Message);
                    return "Error: " + ex.Message;
                }
            });
        }

        public string GetTerminalInfo(int terminalIndex)
        {
            var task = GetTerminalInfoAsync(terminalIndex);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Does nothing while the manager is null. Otherwise it raises TerminalsChanged with the
        /// fresh list and then asks the dashboard to refresh, on the calling thread.
        /// </summary>
        public async Task RefreshTerminalsAsync()
        {
            try
            {
                Logger.Debug("Refreshing terminals...");

                if (_smartCardManager != null)
                {
                    var terminals = await GetAvailableTerminalsAsync();
                    OnTerminalsChanged(terminals);

                    if (_dashboard != null)
                    {
                        _dashboard.RefreshTerminals();
                    }

                    Logger.Info($"Terminals refreshed: {terminals.Count} found");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error refreshing terminals: " + ex.Message);
                OnErrorOccurred("Terminal refresh error: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks run in this order: parameter validation, PIN, manager creation, engine lookup,
        /// terminal selection and card presence. Then the engine signs on a pool thread. Each check
        /// that fails returns Success = false with a message, and exceptions become a failed
        /// result, so the caller gets a result object instead of an exception.
        /// </summary>
        public async Task<FunctionResultWithData<CompleteSign>> ProcessSigningRequestAsync(SignParameter signParam)
        {
            try
            {
                Logger.Info("Processing signing request for digitKey: " + signParam.DigitKey);

                // Validate input
                var validation = signParam.Validate();
                if (!validation.IsValid)
                {
                    return new FunctionResultWithData<CompleteSign>
                    {
                        Success = false,
                        Message = $"Validation failed: {validation}"
                    };
                }

                if (string.IsNullOrEmpty(signParam.Pin))
                {
                    return new FunctionResultWithData<CompleteSign>
                    {
                        Success = false,
                        Message = "PIN is required"
                    };
                }

                // Initialize smart card manager if needed
                if (_smartCardManager == null)
                {
                    // Double-checked creation keeps two concurrent requests from both building a
                    // manager. The Wait blocks inside the lock until creation and terminal listing
                    // finish.
                    lock (_lockObject)
                    {
                        if (_smartCardManager == null)
                        {
                            InitializeSmartCardManagerAsync().Wait();
                        }
                    }
                }

                // Get the appropriate signing engine based on SignTypeEnum
                var engine = SignEngineHelper.GetSignEngine(signParam.Type);
                if (engine == null)
                {
                    return new FunctionResultWithData<CompleteSign>
                    {
                        Success = false,
                        Message = $"Unsupported signature type: {signParam.Type}"
                    };
                }

                // Set terminal if specified
                if (signParam.TerminalIndex.HasValue && signParam.TerminalIndex.Value >= 0)
                {
                    var availableTerminals = await GetAvailableTerminalsAsync();
                    if (signParam.TerminalIndex.Value >= availableTerminals.Count)
                    {
                        return new FunctionResultWithData<CompleteSign>
                        {
                            Success = false,
                            Message = $"Invalid terminal index: {signParam.TerminalIndex.Value}"
                        };
                    }

                    // Selection happens on the shared manager, so it stays in effect for later
                    // requests that give no index.
                    _smartCardManager.InitSmartCardManager(signParam.TerminalIndex.Value);
                    Logger.Info($"Using terminal {signParam.TerminalIndex.Value}: {availableTerminals[signParam.TerminalIndex.Value]}");
                }

                // Check if card is present
                if (signParam.TerminalIndex.HasValue)
                {
                    bool cardPresent = await IsCardPresentInTerminalAsync(signParam.TerminalIndex.Value);
                    if (!cardPresent)
                    {
                        return new FunctionResultWithData<CompleteSign>
                        {
                            Success = false,
                            Message = "No smart card detected in the selected terminal"
                        };
                    }
                }

                // Perform the signing operation
                var result = await Task.Run(() =>
                {
                    try
                    {
                        // If FileBase64 is not set but Data is available, convert it
                        if (signParam.FileBase64 == null)
                        {
                            if (!string.IsNullOrEmpty(signParam.Data))
                            {
                                byte[] dataBytes = Encoding.UTF8.GetBytes(signParam.Data);
                                signParam.FileBase64 = Convert.ToBase64String(dataBytes);
                            }
                            else
                            {
                                return new FunctionResultWithData<CompleteSign>
                                {
                                    Success = false,
                                    Message = "No file or data content provided for signing"
                                };
                            }
                        }

                        // The caller's FileName is always replaced by a new GUID with an extension
                        // chosen by type: .xml for XmlSignature, .pdf for PadesSignature, .p7s for
                        // CadesSignature and .txt for any other type.
                        signParam.FileName = $"{Guid.NewGuid()}{(signParam.Type == SignTypeEnum.XmlSignature ? ".xml" : signParam.Type == SignTypeEnum.PadesSignature ? ".pdf" : signParam.Type == SignTypeEnum.CadesSignature ? ".p7s" : ".txt")}";

                        // A timestamp is filled in only when the caller gave none. Its URL and
                        // password come from settings or fall back to fixed values, and UserId is
                        // copied with no fallback.
                        if (signParam.TimeStamp == null)
                        {
                            signParam.TimeStamp = new TimeStampParameter
                            {
                                Url = AppSettings.CurrentSettings.TimeStampUrl ?? "http://zd.kamusm.gov.tr",
                                Password = AppSettings.CurrentSettings.TimeStampPassword ?? "",
                                UserId = AppSettings.CurrentSettings.TimeStampUserId
                            };
                        }

                        // Call the signing engine
                        return engine.Sign(signParam, signParam.Pin, _smartCardManager);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Signing engine error: " + ex.Message);
                        // The exception is rethrown so that the outer catch turns it into a failed
                        // result and raises ErrorOccurred.
                        throw;
                    }
                });

                Logger.Info("Signing completed successfully");

                // Success and Message are the engine's own, so a failed signing is not reported
                // as a success.
                return new FunctionResultWithData<CompleteSign>
                {
                    Success = result.Success,
                    Message = result.Message,
                    Data = result.Data // Extract the CompleteSign from FunctionResultWithData
                };
            }
            catch (Exception ex)
            {
                Logger.Error("Signing failed: " + ex.Message);
                Logger.Error(ex.StackTrace);
                OnErrorOccurred("Signing error: " + ex.Message);

                return new FunctionResultWithData<CompleteSign>
                {
                    Success = false,
                    Message = "Signing failed: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Blocks the caller until signing ends. The async method catches its own exceptions, so a
        /// result object comes back in the usual case.
        /// </summary>
        public FunctionResultWithData<CompleteSign> ProcessSigningRequestSync(SignParameter signParam)
        {
            var task = ProcessSigningRequestAsync(signParam);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Raises ConnectionStatusChanged only when the value really changes; for example,
        /// reporting true twice in a row raises the event once.
        /// </summary>
        public void SetWebSocketConnectionStatus(bool connected)
        {
            if (_isWebSocketConnected != connected)
            {
                _isWebSocketConnected = connected;
                OnConnectionStatusChanged(connected);
                Logger.Info("WebSocket connection status changed: " + (connected ? "Connected" : "Disconnected"));
            }
        }

        /// <summary>
        /// Unlike the first connection, there is no five-second limit here. The status goes through
        /// SetWebSocketConnectionStatus, so listeners hear only of changes. The method returns
        /// false without trying when there is no dashboard.
        /// </summary>
        public async Task<bool> ReconnectWebSocketAsync()
        {
            try
            {
                if (_dashboard != null)
                {
                    await WebSocketHelper.ConnectAsync(AppSettings.CurrentSettings.WebSocketUrl, _dashboard);
                    bool connected = WebSocketHelper.IsConnected;
                    SetWebSocketConnectionStatus(connected);
                    return connected;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("WebSocket reconnection failed: " + ex.Message);
                SetWebSocketConnectionStatus(false);
                OnErrorOccurred("WebSocket reconnection error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Shows the dashboard through ShowAsync when it is missing or disposed, which also starts
        /// initialization when needed; otherwise only brings the existing form to the front.
        /// </summary>
        public async Task ShowGuiAsync()
        {
            if (_dashboard == null || _dashboard.IsDisposed)
            {
                await ShowAsync();
            }
            else
            {
                if (_dashboard.InvokeRequired)
                {
                    _dashboard.Invoke(new Action(() => _dashboard.BringToFront()));
                }
                else
                {
                    _dashboard.BringToFront();
                }
            }
        }

        /// <summary>
        /// A handler exception is caught and logged so that a faulty subscriber cannot abort
        /// initialization or signing midway.
        /// </summary>
        protected virtual void OnConnectionStatusChanged(bool connected)
        {
            try
            {
                if (ConnectionStatusChanged != null)
                {
                    ConnectionStatusChanged(this, connected);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in ConnectionStatusChanged event: " + ex.Message);
            }
        }

        protected virtual void OnTerminalsChanged(List<string> terminals)
        {
            try
            {
                // Logging the count sits inside the try, so a null list is logged as a handler
                // error instead of escaping.
                Logger.Debug($"Firing TerminalsChanged event with {terminals.Count} terminals");
                if (TerminalsChanged != null)
                {
                    TerminalsChanged(this, terminals);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in TerminalsChanged event: " + ex.Message);
            }
        }

        protected virtual void OnErrorOccurred(string error)
        {
            try
            {
                Logger.Warning("Firing ErrorOccurred event: " + error);
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, error);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in ErrorOccurred event: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the manager if needed, and that creation can throw. Each terminal costs a
        /// presence check plus GetTerminalInfoAsync, which lists the terminals again and checks the
        /// card again, so N terminals mean N + 1 listings and 2N presence checks.
        /// </summary>
        public async Task<Dictionary<string, object>> GetStatusInfoAsync()
        {
            var terminals = await GetAvailableTerminalsAsync();
            var terminalInfo = new List<Dictionary<string, object>>();

            for (int i = 0; i < terminals.Count; i++)
            {
                terminalInfo.Add(new Dictionary<string, object>
                {
                    { "index", i },
                    { "name", terminals[i] },
                    { "cardPresent", await IsCardPresentInTerminalAsync(i) },
                    { "info", await GetTerminalInfoAsync(i) }
                });
            }

            return new Dictionary<string, object>
            {
                { "isInitialized", _isInitialized },
                { "isWebSocketConnected", _isWebSocketConnected },
                { "terminalsCount", terminals.Count },
                { "terminals", terminalInfo },
                { "smartCardManagerAvailable", _smartCardManager != null },
                { "guiAvailable", _dashboard != null && !_dashboard.IsDisposed },
                { "appSettings", new Dictionary<string, object>
                    {
                        { "webSocketUrl", AppSettings.CurrentSettings.WebSocketUrl },
                        { "servicePort", AppSettings.CurrentSettings.ServiceSettings?.WebSocketPort ?? 8765 }
                    }
                }
            };
        }

        /// <summary>
        /// Order matters: the manager is disposed and cleared before the dashboard closes, and the
        /// flags are reset last so that a later ShowAsync builds a new dashboard and runs
        /// initialization again. An exception stops the remaining steps and is only logged.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                Logger.Info("Starting MainController cleanup...");

                // Dispose smart card manager
                if (_smartCardManager != null)
                {
                    _smartCardManager.Dispose();
                    _smartCardManager = null;
                }

                // Close dashboard if open
                if (_dashboard != null && !_dashboard.IsDisposed)
                {
                    if (_dashboard.InvokeRequired)
                    {
                        // The form is closed through Invoke when called off the UI thread, and
                        // _dashboard is cleared only after that call returns.
                        _dashboard.Invoke(new Action(() => _dashboard.SafeClose(true)));
                    }
                    else
                    {
                        _dashboard.SafeClose(true);
                    }
                    _dashboard = null;
                }

                _isInitialized = false;
                _isWebSocketConnected = false;

                Logger.Info("MainController cleanup completed");
            }
            catch (Exception ex)
            {
                Logger.Error("Error during cleanup: " + ex.Message);
            }
        }

        /// <summary>
        /// Target of the Invoke in ShowAsync, so it always runs on the dashboard's UI thread.
        /// </summary>
        private void ShowDashboardOnGuiThread()
        {
            _dashboard.BringToFront();
        }
    }
}
