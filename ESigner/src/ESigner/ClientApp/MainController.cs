namespace ESigner.ClientApp
{
    public class MainController
    {
        private ESigner.ClientApp.SignEngine.SmartCardManager _smartCardManager;
        private bool _isWebSocketConnected;
        private Dashboard _dashboard;
        private bool _isInitialized;
        private ESignerService _eSignerService;

        public ESigner.ClientApp.SignEngine.SmartCardManager SmartCardManager => _smartCardManager;

        public bool IsWebSocketConnected => _isWebSocketConnected;

        public bool IsInitialized => _isInitialized;
        public event System.EventHandler<bool> ConnectionStatusChanged;
        public event System.EventHandler<System.Collections.Generic.List<string>> TerminalsChanged;
        public event System.EventHandler<string> ErrorOccurred;

        private readonly object _lockObject = new object();

        public MainController(ESignerService eSignerService)
        {
            if (eSignerService == null)
            {
                _eSignerService = new ESignerService();
            }
            else
            {
                _eSignerService = eSignerService;
            }
        }

        public async System.Threading.Tasks.Task ShowAsync()
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Debug("ShowAsync started...");

                // Check if already running on STA thread
                if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
                {
                    throw new System.InvalidOperationException("ShowAsync must be called on STA thread for Windows Forms");
                }

                // Check if GUI already exists
                if (_dashboard != null && !_dashboard.IsDisposed)
                {
                    ESigner.ClientApp.Log.Logger.Debug("Dashboard already exists, bringing to front...");

                    // Invoke on GUI thread
                    if (_dashboard.InvokeRequired)
                    {
                        _dashboard.Invoke(new System.Action(ShowDashboardOnGuiThread));
                    }
                    else
                    {
                        _dashboard.BringToFront();
                    }

                    return;
                }

                ESigner.ClientApp.Log.Logger.Debug("Creating Dashboard...");
                // Create and show dashboard
                _dashboard = new Dashboard(_eSignerService);
                _dashboard.SetController(this);

                ESigner.ClientApp.Log.Logger.Info("Showing Dashboard...");
                // Use Show instead of Application.Run for control
                _dashboard.Show();

                // Only logs; the form is shown with Show(), so no message loop is started here and
                // the caller must already be running one.
                if (System.Windows.Forms.Application.OpenForms.Count == 1)
                {
                    ESigner.ClientApp.Log.Logger.Debug("Setting as main application form");
                }

                // Start initialization in background (don't await - let GUI show first)
                if (!_isInitialized)
                {
                    ESigner.ClientApp.Log.Logger.Info("Initializing controller...");
                    // Fire-and-forget so the dashboard paints before slow card and server setup
                    // runs. Any failure is logged and raised through ErrorOccurred, never thrown
                    // back to the ShowAsync caller.
                    _ = System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            await InitializeAsync();
                            ESigner.ClientApp.Log.Logger.Info("Controller initialization completed successfully");
                        }
                        catch (System.Exception ex)
                        {
                            ESigner.ClientApp.Log.Logger.Error("Controller initialization failed: " + ex.Message);
                            OnErrorOccurred("Initialization error: " + ex.Message);
                        }
                    });
                }

                ESigner.ClientApp.Log.Logger.Info("GUI mode initialized successfully");
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error($"Error showing GUI: {ex}");
                ESigner.ClientApp.Log.Logger.Error("Exception Type: " + ex.GetType().Name);
                ESigner.ClientApp.Log.Logger.Error("Message: " + ex.Message);
                ESigner.ClientApp.Log.Logger.Error("Stack Trace: " + ex.StackTrace);

                OnErrorOccurred("GUI initialization error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs card setup, then the server connection. _isInitialized turns true only after both
        /// steps return, so a failure leaves it false and a later ShowAsync starts initialization
        /// again.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeAsync()
        {
            lock (_lockObject)
            {
                if (_isInitialized)
                {
                    ESigner.ClientApp.Log.Logger.Debug("Already initialized, skipping...");
                    return;
                }
            }

            try
            {
                ESigner.ClientApp.Log.Logger.Info("Starting MainController initialization...");

                // Initialize SmartCardManager
                ESigner.ClientApp.Log.Logger.Debug("About to initialize SmartCardManager...");
                await InitializeSmartCardManagerAsync();
                ESigner.ClientApp.Log.Logger.Info("SmartCardManager initialization completed");

                // Initialize WebSocket client
                ESigner.ClientApp.Log.Logger.Debug("About to initialize WebSocket client...");
                await InitializeWebSocketClientAsync();
                ESigner.ClientApp.Log.Logger.Info("WebSocket client initialization completed");

                // Check current connection status
                _isWebSocketConnected = ESigner.ClientApp.Helpers.WebSocketHelper.IsConnected;
                ESigner.ClientApp.Log.Logger.Debug($"Connection status set to: {_isWebSocketConnected}");

                // The flag is written under the same lock as the early check above, so readers
                // that take the lock see a consistent value.
                lock (_lockObject)
                {
                    _isInitialized = true;
                }

                ESigner.ClientApp.Log.Logger.Info("MainController initialized successfully");
                OnConnectionStatusChanged(_isWebSocketConnected);
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error initializing MainController: " + ex.Message);
                ESigner.ClientApp.Log.Logger.Error("Stack trace: " + ex.StackTrace);
                OnErrorOccurred("Initialization error: " + ex.Message);
                throw;
            }
        }

        public async System.Threading.Tasks.Task InitializeSmartCardManagerAsync()
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Debug("Creating SmartCardManager instance...");

                // Create instance on background thread to avoid blocking
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // The constructor may touch the card subsystem, so it runs off the calling
                    // thread.
                    _smartCardManager = new ESigner.ClientApp.SignEngine.SmartCardManager();
                    ESigner.ClientApp.Log.Logger.Debug("Smart card manager created successfully");
                });

                // Get terminals with timeout protection
                ESigner.ClientApp.Log.Logger.Debug("Getting available terminals...");
                var terminals = await GetAvailableTerminalsWithTimeoutAsync();
                ESigner.ClientApp.Log.Logger.Info($"Found {terminals.Count} terminals");

                OnTerminalsChanged(terminals);
                ESigner.ClientApp.Log.Logger.Debug("Terminal change notification sent");
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error initializing smart card manager: " + ex.Message);
                ESigner.ClientApp.Log.Logger.Error("Stack trace: " + ex.StackTrace);
                OnErrorOccurred("Smart card initialization error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Never throws. A timeout, a null manager or an enumeration error all come back as an
        /// empty list, so callers cannot tell "no readers" from "enumeration failed".
        /// </summary>
        private async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetAvailableTerminalsWithTimeoutAsync()
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Debug("Starting terminal enumeration with timeout...");

                // Create a timeout task
                var timeoutTask = System.Threading.Tasks.Task.Delay(10000); // 10 second timeout
                var terminalsTask = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        ESigner.ClientApp.Log.Logger.Debug("Calling GetTerminals()...");
                        var result = _smartCardManager?.GetTerminals() ?? new System.Collections.Generic.List<string>();
                        ESigner.ClientApp.Log.Logger.Debug($"GetTerminals() returned {result.Count} terminals");
                        return result;
                    }
                    catch (System.Exception ex)
                    {
                        ESigner.ClientApp.Log.Logger.Error("GetTerminals() threw exception: " + ex.Message);
                        throw;
                    }
                });

                // Wait for either completion or timeout
                var completedTask = await System.Threading.Tasks.Task.WhenAny(terminalsTask, timeoutTask);
                // On timeout the caller gets an empty list and one ErrorOccurred notice, not an
                // exception.
                if (completedTask == timeoutTask)
                {
                    ESigner.ClientApp.Log.Logger.Warning("Terminal enumeration timed out!");
                    OnErrorOccurred("Terminal enumeration timed out");
                    return new System.Collections.Generic.List<string>();
                }

                return await terminalsTask;
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error in GetAvailableTerminalsWithTimeoutAsync: " + ex.Message);
                return new System.Collections.Generic.List<string>();
            }
        }

        private async System.Threading.Tasks.Task InitializeWebSocketClientAsync()
        {
            // Without a dashboard no connection is attempted and the status is left as it was,
            // because ConnectAsync is given the dashboard.
            if (_dashboard != null)
            {
                try
                {
                    string wsUrl = ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.WebSocketUrl;
                    ESigner.ClientApp.Log.Logger.Info("Connecting to WebSocket");

                    // Add timeout for WebSocket connection
                    var connectionTask = ESigner.ClientApp.Helpers.WebSocketHelper.ConnectAsync(wsUrl, _dashboard);
                    // The 5 second limit only stops waiting. connectionTask is not cancelled and
                    // may still finish later without this method updating the status.
                    var timeoutTask = System.Threading.Tasks.Task.Delay(5000); // 5 second timeout

                    var completedTask = await System.Threading.Tasks.Task.WhenAny(connectionTask, timeoutTask);
                    if (completedTask == timeoutTask)
                    {
                        ESigner.ClientApp.Log.Logger.Warning("WebSocket connection timed out");
                        _isWebSocketConnected = false;
                        OnConnectionStatusChanged(false);
                        OnErrorOccurred("WebSocket connection timeout");
                        return;
                    }

                    await connectionTask;

                    // Success is judged by the helper's IsConnected flag, not by ConnectAsync
                    // returning normally.
                    if (ESigner.ClientApp.Helpers.WebSocketHelper.IsConnected)
                    {
                        ESigner.ClientApp.Log.Logger.Info("WebSocket client connected successfully");
                        _isWebSocketConnected = true;
                        OnConnectionStatusChanged(true);

                        // The root certificate version is requested only after a confirmed
                        // connection.
                        ESigner.ClientApp.Log.Logger.Debug("Getting root certificate version...");
                        await ESigner.ClientApp.Helpers.WebSocketHelper.GetRootCertificateVersionAsync();
                        ESigner.ClientApp.Log.Logger.Debug("Root certificate version obtained");
                    }
                    else
                    {
                        ESigner.ClientApp.Log.Logger.Warning("WebSocket client connection failed");
                        _isWebSocketConnected = false;
                        OnConnectionStatusChanged(false);
                    }
                }
                catch (System.Exception ex)
                {
                    ESigner.ClientApp.Log.Logger.Error("WebSocket client connection failed: " + ex.Message);
                    ESigner.ClientApp.Log.Logger.Error("Stack trace: " + ex.StackTrace);
                    _isWebSocketConnected = false;
                    OnConnectionStatusChanged(false);
                    OnErrorOccurred("WebSocket connection error: " + ex.Message);
                }
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetAvailableTerminalsAsync()
        {
            if (_smartCardManager == null)
            {
                ESigner.ClientApp.Log.Logger.Debug("SmartCardManager not initialized, initializing now...");
                await InitializeSmartCardManagerAsync();
            }

            return await GetAvailableTerminalsWithTimeoutAsync();
        }

        public System.Collections.Generic.List<string> GetAvailableTerminals()
        {
            if (_smartCardManager == null)
            {
                ESigner.ClientApp.Log.Logger.Debug("SmartCardManager not initialized for sync call");
                // Blocks the calling thread until the manager is created and readers are
                // enumerated. A failure surfaces as an AggregateException from Wait().
                InitializeSmartCardManagerAsync().Wait();
            }

            try
            {
                ESigner.ClientApp.Log.Logger.Debug("Getting terminals synchronously...");
                var result = _smartCardManager.GetTerminals();
                ESigner.ClientApp.Log.Logger.Debug($"Sync GetTerminals returned {result.Count} terminals");
                return result;
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error getting terminals: " + ex.Message);
                OnErrorOccurred("Terminal enumeration error: " + ex.Message);
                return new System.Collections.Generic.List<string>();
            }
        }

        public async System.Threading.Tasks.Task<bool> IsCardPresentInTerminalAsync(int terminalIndex)
        {
            if (_smartCardManager == null)
            {
                return false;
            }

            return await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    return _smartCardManager.IsCardPresent(terminalIndex);
                }
                catch (System.Exception ex)
                {
                    ESigner.ClientApp.Log.Logger.Error("Error checking card presence: " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Blocking wrapper around the async check. It holds the caller until the background probe
        /// finishes.
        /// </summary>
        public bool IsCardPresentInTerminal(int terminalIndex)
        {
            var task = IsCardPresentInTerminalAsync(terminalIndex);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Re-enumerates readers on each call so the index is checked against the current list.
        /// Out-of-range input returns a message string rather than throwing.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetTerminalInfoAsync(int terminalIndex)
        {
            if (_smartCardManager == null)
            {
                return "Smart card manager not initialized";
            }

            return await System.Threading.Tasks.Task.Run(() =>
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
                catch (System.Exception ex)
                {
                    ESigner.ClientApp.Log.Logger.Error("Error getting terminal info: " + ex.Message);
                    return "Error: " + ex.Message;
                }
            });
        }

        /// <summary>
        /// Blocking wrapper, same pattern as IsCardPresentInTerminal.
        /// </summary>
        public string GetTerminalInfo(int terminalIndex)
        {
            var task = GetTerminalInfoAsync(terminalIndex);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Does nothing until the manager exists, so it cannot be used to create one. Listeners get
        /// the list through TerminalsChanged before the dashboard is told to redraw.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshTerminalsAsync()
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Debug("Refreshing terminals...");

                if (_smartCardManager != null)
                {
                    var terminals = await GetAvailableTerminalsAsync();
                    OnTerminalsChanged(terminals);

                    if (_dashboard != null)
                    {
                        _dashboard.RefreshTerminals();
                    }

                    ESigner.ClientApp.Log.Logger.Info($"Terminals refreshed: {terminals.Count} found");
                }
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error refreshing terminals: " + ex.Message);
                OnErrorOccurred("Terminal refresh error: " + ex.Message);
            }
        }

        /// <summary>
        /// Every failure path returns Success = false with a message instead of throwing.
        /// Exceptions are also raised through ErrorOccurred.
        /// </summary>
        public async System.Threading.Tasks.Task<ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>> ProcessSigningRequestAsync(ESigner.Business.Dtos.Signer.SignParameter signParam)
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Info("Processing signing request for digitKey: " + signParam.DigitKey);

                // Validate input
                var validation = signParam.Validate();
                if (!validation.IsValid)
                {
                    return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                    {
                        Success = false,
                        Message = $"Validation failed: {validation}"
                    };
                }

                // The PIN is checked separately from Validate(), so an empty PIN is rejected even
                // if validation passes.
                if (string.IsNullOrEmpty(signParam.Pin))
                {
                    return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                    {
                        Success = false,
                        Message = "PIN is required"
                    };
                }

                // Initialize smart card manager if needed
                if (_smartCardManager == null)
                {
                    // Double-checked so that only one caller creates the manager. Wait() blocks
                    // inside the lock until creation and enumeration finish.
                    lock (_lockObject)
                    {
                        if (_smartCardManager == null)
                        {
                            InitializeSmartCardManagerAsync().Wait();
                        }
                    }
                }

                // Get the appropriate signing engine based on SignTypeEnum
                var engine = ESigner.ClientApp.SignEngine.SignEngineHelper.GetSignEngine(signParam.Type);
                if (engine == null)
                {
                    return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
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
                        return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                        {
                            Success = false,
                            Message = $"Invalid terminal index: {signParam.TerminalIndex.Value}"
                        };
                    }

                    // The index is checked against a fresh enumeration, so a reader unplugged
                    // since the UI listed it is reported as invalid here.
                    _smartCardManager.InitSmartCardManager(signParam.TerminalIndex.Value);
                    ESigner.ClientApp.Log.Logger.Info($"Using terminal {signParam.TerminalIndex.Value}: {availableTerminals[signParam.TerminalIndex.Value]}");
                }

                // Check if card is present
                if (signParam.TerminalIndex.HasValue)
                {
                    bool cardPresent = await IsCardPresentInTerminalAsync(signParam.TerminalIndex.Value);
                    if (!cardPresent)
                    {
                        return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                        {
                            Success = false,
                            Message = "No smart card detected in the selected terminal"
                        };
                    }
                }

                // Perform the signing operation
                var result = await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // If FileBase64 is not set but Data is available, convert it
                        if (signParam.FileBase64 == null)
                        {
                            if (!string.IsNullOrEmpty(signParam.Data))
                            {
                                byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(signParam.Data);
                                signParam.FileBase64 = System.Convert.ToBase64String(dataBytes);
                            }
                            else
                            {
                                return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                                {
                                    Success = false,
                                    Message = "No file or data content provided for signing"
                                };
                            }
                        }

                        // Every request gets a fresh random name whose extension follows the type:
                        // XmlSignature gives .xml, PadesSignature gives .pdf, CadesSignature gives
                        // .p7s, and any other type gives .txt. For example, "3f2c…e1.pdf". Any
                        // FileName the caller supplied is overwritten.
                        signParam.FileName = $"{System.Guid.NewGuid().ToString()}{(signParam.Type == ESigner.Common.Enums.SignTypeEnum.XmlSignature ? ".xml" : signParam.Type == ESigner.Common.Enums.SignTypeEnum.PadesSignature ? ".pdf" : signParam.Type == ESigner.Common.Enums.SignTypeEnum.CadesSignature ? ".p7s" : ".txt")}";

                        // A caller-supplied timestamp setting wins. Otherwise the settings are
                        // used, with fallbacks when the URL or password is null.
                        if (signParam.TimeStamp == null)
                        {
                            signParam.TimeStamp = new ESigner.Business.Dtos.Signer.TimeStampParameter
                            {
                                Url = ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.TimeStampUrl ?? "http://zd.kamusm.gov.tr",
                                Password = ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.TimeStampPassword ?? "",
                                UserId = ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.TimeStampUserId
                            };
                        }

                        // Call the signing engine
                        var signingResult = engine.Sign(signParam, signParam.Pin, _smartCardManager);

                        return signingResult;
                    }
                    catch (System.Exception ex)
                    {
                        ESigner.ClientApp.Log.Logger.Error("Signing engine error: " + ex.Message);
                        throw;
                    }
                });

                ESigner.ClientApp.Log.Logger.Info("Signing completed successfully");

                // Success and Message are the engine's own, so a failed signing is not reported
                // as a success.
                return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                {
                    Success = result.Success,
                    Message = result.Message,
                    Data = result.Data // Extract the CompleteSign from FunctionResultWithData
                };
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Signing failed: " + ex.Message);
                ESigner.ClientApp.Log.Logger.Error(ex.StackTrace);
                OnErrorOccurred("Signing error: " + ex.Message);

                return new ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign>
                {
                    Success = false,
                    Message = "Signing failed: " + ex.Message
                };
            }
        }

        public ESigner.Business.Dtos.FunctionResultWithData<ESigner.Business.Dtos.Signer.CompleteSign> ProcessSigningRequestSync(ESigner.Business.Dtos.Signer.SignParameter signParam)
        {
            var task = ProcessSigningRequestAsync(signParam);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Raises the event and logs only when the value actually changes, so repeated reports of
        /// the same state stay silent.
        /// </summary>
        public void SetWebSocketConnectionStatus(bool connected)
        {
            if (_isWebSocketConnected != connected)
            {
                _isWebSocketConnected = connected;
                OnConnectionStatusChanged(connected);
                ESigner.ClientApp.Log.Logger.Info("WebSocket connection status changed: " + (connected ? "Connected" : "Disconnected"));
            }
        }

        /// <summary>
        /// Reconnects only while a dashboard exists. The result is read from the helper after
        /// ConnectAsync, and any exception counts as disconnected.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReconnectWebSocketAsync()
        {
            try
            {
                if (_dashboard != null)
                {
                    await ESigner.ClientApp.Helpers.WebSocketHelper.ConnectAsync(ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.WebSocketUrl, _dashboard);
                    bool connected = ESigner.ClientApp.Helpers.WebSocketHelper.IsConnected;
                    SetWebSocketConnectionStatus(connected);
                    return connected;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("WebSocket reconnection failed: " + ex.Message);
                SetWebSocketConnectionStatus(false);
                OnErrorOccurred("WebSocket reconnection error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the dashboard through ShowAsync when none is alive; otherwise it only raises the
        /// existing window on its own thread.
        /// </summary>
        public async System.Threading.Tasks.Task ShowGuiAsync()
        {
            if (_dashboard == null || _dashboard.IsDisposed)
            {
                await ShowAsync();
            }
            else
            {
                if (_dashboard.InvokeRequired)
                {
                    _dashboard.Invoke(new System.Action(() => _dashboard.BringToFront()));
                }
                else
                {
                    _dashboard.BringToFront();
                }
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed so a faulty subscriber cannot abort
        /// initialization or signing. The same applies to the two raisers below.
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
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error in ConnectionStatusChanged event: " + ex.Message);
            }
        }

        protected virtual void OnTerminalsChanged(System.Collections.Generic.List<string> terminals)
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Debug($"Firing TerminalsChanged event with {terminals.Count} terminals");
                if (TerminalsChanged != null)
                {
                    TerminalsChanged(this, terminals);
                }
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error in TerminalsChanged event: " + ex.Message);
            }
        }

        protected virtual void OnErrorOccurred(string error)
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Warning("Firing ErrorOccurred event: " + error);
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, error);
                }
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error in ErrorOccurred event: " + ex.Message);
            }
        }

        /// <summary>
        /// Terminals are probed one at a time. Each GetTerminalInfoAsync enumerates readers again,
        /// so n terminals cost about n+1 enumerations.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, object>> GetStatusInfoAsync()
        {
            var terminals = await GetAvailableTerminalsAsync();
            var terminalInfo = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();

            for (int i = 0; i < terminals.Count; i++)
            {
                terminalInfo.Add(new System.Collections.Generic.Dictionary<string, object>
                {
                    { "index", i },
                    { "name", terminals[i] },
                    { "cardPresent", await IsCardPresentInTerminalAsync(i) },
                    { "info", await GetTerminalInfoAsync(i) }
                });
            }

            return new System.Collections.Generic.Dictionary<string, object>
            {
                { "isInitialized", _isInitialized },
                { "isWebSocketConnected", _isWebSocketConnected },
                { "terminalsCount", terminals.Count },
                { "terminals", terminalInfo },
                { "smartCardManagerAvailable", _smartCardManager != null },
                { "guiAvailable", _dashboard != null && !_dashboard.IsDisposed },
                { "appSettings", new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "webSocketUrl", ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.WebSocketUrl },
                        { "servicePort", ESigner.ClientApp.Helpers.AppSettings.CurrentSettings.ServiceSettings?.WebSocketPort ?? 8765 }
                    }
                }
            };
        }

        /// <summary>
        /// The card manager is released before the dashboard closes. Both flags are reset so a
        /// later ShowAsync builds and initializes everything again. Errors are logged, not thrown.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                ESigner.ClientApp.Log.Logger.Info("Starting MainController cleanup...");

                // Dispose smart card manager
                if (_smartCardManager != null)
                {
                    _smartCardManager.Dispose();
                    _smartCardManager = null;
                }

                // Close dashboard if open
                if (_dashboard != null && !_dashboard.IsDisposed)
                {
                    // SafeClose must run on the dashboard's UI thread, so off-thread callers
                    // marshal through Invoke, which blocks until the close completes.
                    if (_dashboard.InvokeRequired)
                    {
                        _dashboard.Invoke(new System.Action(() => _dashboard.SafeClose(true)));
                    }
                    else
                    {
                        _dashboard.SafeClose(true);
                    }
                    _dashboard = null;
                }

                _isInitialized = false;
                _isWebSocketConnected = false;

                ESigner.ClientApp.Log.Logger.Info("MainController cleanup completed");
            }
            catch (System.Exception ex)
            {
                ESigner.ClientApp.Log.Logger.Error("Error during cleanup: " + ex.Message);
            }
        }

        private void ShowDashboardOnGuiThread()
        {
            _dashboard.BringToFront();
        }
    }
}
