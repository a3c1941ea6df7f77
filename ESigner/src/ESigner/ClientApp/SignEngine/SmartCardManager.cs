using ESigner.ClientApp.Log;
using iaik.pkcs.pkcs11.wrapper;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;
using tr.gov.tubitak.uekae.esya.api.crypto.util;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;

namespace ESigner.ClientApp.SignEngine
{
    /// <summary>
    /// Manages smart card operations for digital signature creation in the ESigner application.
    /// This class handles smart card detection, initialization, authentication, and certificate management
    /// using the ESYA PKCS#11 smart card API framework.
    /// </summary>
    /// <remarks>
    /// The SmartCardManager provides functionality for:
    /// - Smart card reader enumeration and detection
    /// - Smart card session management and authentication
    /// - Certificate retrieval and validation for signing operations
    /// - Signer creation for RSA and ECDSA keys on the card
    /// - Event notifications for terminal changes, card insertion and errors
    /// 
    /// This class supports both qualified and non-qualified certificates.
    /// </remarks>
    public class SmartCardManager : IDisposable
    {
        /// <summary>
        /// Base smart card interface for PKCS#11 operations.
        /// Provides access to cryptographic functions and certificate management.
        /// </summary>
        private IBaseSmartCard _bsc;

        /// <summary>
        /// Cache of available terminal names for quick access.
        /// Updated when terminals are enumerated.
        /// </summary>
        private string[] _terminals = [];

        /// <summary>
        /// Encryption certificate from the smart card.
        /// Cached to avoid repeated certificate retrieval operations.
        /// </summary>
        private ECertificate _encryptionCert;

        /// <summary>
        /// Signature certificate from the smart card.
        /// Cached to avoid repeated certificate retrieval operations.
        /// </summary>
        private ECertificate _signatureCert;

        /// <summary>
        /// Currently initialized signer for digital signature operations.
        /// Created after successful authentication and algorithm selection.
        /// </summary>
        private BaseSigner _signer;

        /// <summary>
        /// Indicates whether the smart card manager has been successfully initialized.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Indicates whether a user is currently logged into the smart card.
        /// </summary>
        private bool _isLoggedIn;

        /// <summary>
        /// Indicates whether the object has been disposed to prevent further operations.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The currently selected slot index for smart card operations.
        /// </summary>
        private int _currentSlotIndex = -1;

        /// <summary>
        /// Lock object for thread safety in smart card operations.
        /// Ensures that smart card operations are atomic and prevent resource conflicts.
        /// </summary>
        private readonly object _lockObject = new();

        /// <summary>
        /// Default timeout for smart card operations in milliseconds.
        /// </summary>
        private readonly int _defaultTimeout;

        /// <summary>
        /// Number of retry attempts for smart card login.
        /// </summary>
        private readonly int _retryAttempts;

        /// <summary>
        /// Whether to automatically select terminal with card present.
        /// </summary>
        private readonly bool _autoSelectTerminal;

        /// <summary>
        /// Event raised when smart card terminals are enumerated or updated.
        /// </summary>
        public event EventHandler<List<string>> TerminalsChanged;

        /// <summary>
        /// Event raised when a smart card is detected.
        /// </summary>
        public event EventHandler<CardEventArgs> CardStatusChanged;

        /// <summary>
        /// Event raised when a smart card error occurs.
        /// </summary>
        public event EventHandler<string> ErrorOccurred;

        /// <summary>
        /// Gets whether the smart card manager is currently initialized.
        /// </summary>
        public bool IsInitialized => _isInitialized;

        /// <summary>
        /// Gets whether a user is currently logged in.
        /// </summary>
        public bool IsLoggedIn => _isLoggedIn;

        /// <summary>
        /// Gets the current slot index being used.
        /// </summary>
        public int CurrentSlotIndex => _currentSlotIndex;

        /// <summary>
        /// Gets the available terminals.
        /// </summary>
        public string[] Terminals => _terminals;

        /// <summary>
        /// Gets the current signature certificate.
        /// </summary>
        public ECertificate CurrentSignatureCertificate => _signatureCert;

        /// <summary>
        /// Gets the current encryption certificate.
        /// </summary>
        public ECertificate CurrentEncryptionCertificate => _encryptionCert;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartCardManager"/> class.
        /// </summary>
        public SmartCardManager()
        {
            try
            {
                // Get settings from configuration
                _defaultTimeout = Helpers.AppSettings.CurrentSettings.SmartCardSettings?.DefaultTimeout ?? 90000;
                // Each setting falls back on its own when SmartCardSettings or that value is null:
                // a 90000 ms timeout, 3 login attempts, and auto-select on.
                _retryAttempts = Helpers.AppSettings.CurrentSettings.SmartCardSettings?.RetryAttempts ?? 3;
                _autoSelectTerminal = Helpers.AppSettings.CurrentSettings.SmartCardSettings?.AutoSelectTerminal ?? true;

                Logger.Debug($"SmartCardManager settings - Timeout: {_defaultTimeout}ms, Retry attempts: {_retryAttempts}, Auto-select: {_autoSelectTerminal}");

                // InitializeLicense catches its own failures, so a missing or unreadable license
                // file is only logged and construction still succeeds. The catch below therefore
                // sees settings errors.
                InitializeLicense();
                Logger.Info("SmartCardManager initialized successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"SmartCardManager initialization failed: {ex.Message}");
                Logger.Error($"Stack trace: {ex.StackTrace}");
                // No handler can be subscribed before the constructor returns, so this event
                // reaches none; only the log records the failure.
                OnErrorOccurred($"Initialization error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Initializes the ESYA license for smart card operations.
        /// </summary>
        private void InitializeLicense()
        {
            try
            {
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                // The license path is built from the application base directory, not the working
                // directory.
                var licenseFile = Path.Combine(appDir, "Configs", "lisans.xml");

                Logger.Debug($"Looking for license file at: {licenseFile}");

                if (!File.Exists(licenseFile))
                {
                    throw new FileNotFoundException($"License file not found: {licenseFile}");
                }

                using var stream = new FileStream(licenseFile, FileMode.Open, FileAccess.Read);
                LicenseUtil.setLicenseXml(stream);

                Logger.Info("ESYA license loaded successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"License initialization failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Gets the list of available PKCS#11 smart card terminals.
        /// </summary>
        /// <returns>List of terminal names, empty list if none found.</returns>
        public List<string> GetTerminals()
        {
            try
            {
                Logger.Debug("Scanning for smart card terminals...");
                // On failure the cached list keeps its previous contents. Only a successful scan
                // replaces it, even with an empty array.
                _terminals = SmartOp.getCardTerminals();

                // Handlers get a copy, so changing it does not alter the cache. They run on the
                // calling thread, which is a thread-pool thread when reached through the async
                // variants.
                OnTerminalsChanged(_terminals.ToList());

                Logger.Info($"Found {_terminals.Length} smart card terminal(s)");
                if (_terminals.Length > 0)
                {
                    for (int i = 0; i < _terminals.Length; i++)
                    {
                        Logger.Debug($"Terminal {i}: {_terminals[i]}");
                    }
                }

                // A separate copy is returned so callers cannot change the cached array through
                // it.
                return _terminals.ToList();
            }
            catch (SmartCardException ex)
            {
                Logger.Error($"SmartCard error getting terminals: {ex.Message}");
                OnErrorOccurred($"Terminal enumeration error: {ex.Message}");
                return new List<string>();
            }
            catch (IOException ex)
            {
                Logger.Error($"IO error getting terminals: {ex.Message}");
                OnErrorOccurred($"Terminal IO error: {ex.Message}");
                return new List<string>();
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error getting terminals: {ex.Message}");
                OnErrorOccurred($"Terminal error: {ex.Message}");
                return new List<string>();
            }
        }

        /// <summary>
        /// Gets the list of available PKCS#11 smart card terminals asynchronously.
        /// </summary>
        /// <returns>List of terminal names, empty list if none found.</returns>
        public async Task<List<string>> GetTerminalsAsync()
        {
            // Task.Run moves the blocking reader scan off the calling thread. Events raised inside
            // run on the pool thread.
            return await Task.Run(() => GetTerminals());
        }

        /// <summary>
        /// Checks if a card is present in the specified terminal.
        /// </summary>
        /// <param name="terminalIndex">Index of the terminal to check.</param>
        /// <returns>True if a card is present, false otherwise.</returns>
        public bool IsCardPresent(int terminalIndex)
        {
            try
            {
                // This uses the cached list without rescanning, so indices refer to the last
                // successful GetTerminals.
                if (terminalIndex < 0 || terminalIndex >= _terminals.Length)
                {
                    Logger.Warning($"Invalid terminal index for card presence check: {terminalIndex} (available: {_terminals.Length})");
                    return false;
                }

                var terminalName = _terminals[terminalIndex];
                Logger.Debug($"Checking card presence in terminal {terminalIndex}: {terminalName}");

                var slotAndCardType = SmartOp.getSlotAndCardType(terminalName);
                // A null lookup means no card. Any exception also yields false, so false does not
                // distinguish an empty reader from a failing one.
                bool isPresent = slotAndCardType != null;

                Logger.Debug($"Card present in terminal {terminalIndex}: {isPresent}");
                return isPresent;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error checking card presence in terminal {terminalIndex}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Asynchronously checks if a card is present in the specified terminal.
        /// </summary>
        /// <param name="terminalIndex">Index of the terminal to check.</param>
        /// <returns>True if a card is present, false otherwise.</returns>
        public async Task<bool> IsCardPresentAsync(int terminalIndex)
        {
            return await Task.Run(() => IsCardPresent(terminalIndex));
        }

        /// <summary>
        /// Initializes the smart card manager for the specified slot.
        /// </summary>
        /// <param name="slotIndex">Index of the smart card slot to initialize.</param>
        /// <exception cref="SmartCardException">Thrown when smart card operations fail.</exception>
        public void InitSmartCardManager(int slotIndex)
        {
            // This serializes concurrent initializations, including ones started through
            // InitSmartCardManagerAsync, so cleanup and session opening from two threads cannot
            // interleave.
            lock (_lockObject)
            {
                try
                {
                    // Cleanup runs before anything else so certificates, signer and login state
                    // from a previous card are never carried over. A failure further down leaves
                    // the manager uninitialized rather than pointing at the old session.
                    Logger.Info($"Initializing smart card manager for slot {slotIndex}");

                    // Clean up any existing session first
                    CleanupSession();

                    // Get terminals if not already done
                    if (!_terminals.Any())
                    {
                        Logger.Debug("No terminals cached, refreshing terminal list");
                        // The cache is refreshed only when empty, so a reader attached after the
                        // last scan is not seen until GetTerminals runs again. This call raises
                        // TerminalsChanged while the lock is held.
                        GetTerminals();
                    }

                    // slotIndex is a position in the cached terminal list, not a PKCS#11 slot
                    // number; the slot comes from the lookup below. This exception reaches the
                    // general catch and is rethrown with its own type after ErrorOccurred.
                    if (slotIndex < 0 || slotIndex >= _terminals.Length)
                    {
                        throw new ArgumentOutOfRangeException(nameof(slotIndex),
                            $"Invalid slot index: {slotIndex}. Available terminals: {_terminals.Length}");
                    }

                    var terminalName = _terminals[slotIndex];
                    Logger.Info($"Initializing smart card on terminal: {terminalName}");

                    var slotAndCardType = SmartOp.getSlotAndCardType(terminalName);
                    if (slotAndCardType == null)
                    {
                        throw new SmartCardException($"No card found in terminal: {terminalName}");
                    }

                    Logger.Debug($"Card type detected: {slotAndCardType.getmObj2()}");

                    // Create base smart card
                    _bsc = new P11SmartCard(slotAndCardType.getmObj2());
                    // The card object is built from getmObj2() and the session opened on
                    // getmObj1(). Both halves must come from the same lookup for the same
                    // terminal.
                    _bsc.openSession(slotAndCardType.getmObj1());

                    // These are set only after openSession returns. If it throws, _bsc may already
                    // hold the new card object, but _isInitialized stays false and
                    // EnsureInitialized still rejects calls.
                    _currentSlotIndex = slotIndex;
                    _isInitialized = true;

                    // Handlers run synchronously while the lock is held, on the calling thread.
                    // Through InitSmartCardManagerAsync that is a thread-pool thread, not the UI
                    // thread.
                    OnCardStatusChanged(new CardEventArgs
                    {
                        TerminalIndex = slotIndex,
                        TerminalName = terminalName,
                        IsPresent = true,
                        EventType = CardEventType.Inserted
                    });

                    Logger.Info($"Smart card initialized successfully on slot {slotIndex}");
                }
                catch (SmartCardException ex)
                {
                    // A missing card arrives here too, since it is thrown as SmartCardException
                    // above.
                    Logger.Error($"Smart card error during initialization: {ex.Message}");
                    OnErrorOccurred($"Smart card error: {ex.Message}");
                    throw;
                }
                catch (PKCS11Exception ex)
                {
                    Logger.Error($"PKCS11 error during initialization: {ex.Message}");
                    // PKCS#11 and IO failures are wrapped, so callers see SmartCardException with
                    // the cause as InnerException. Other exceptions propagate with their own type.
                    var scEx = new SmartCardException("PKCS11 exception", ex);
                    OnErrorOccurred($"PKCS11 error: {ex.Message}");
                    throw scEx;
                }
                catch (IOException ex)
                {
                    Logger.Error($"IO error during smart card initialization: {ex.Message}");
                    var scEx = new SmartCardException("Smart Card IO exception", ex);
                    OnErrorOccurred($"IO error: {ex.Message}");
                    throw scEx;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Unexpected error during smart card initialization: {ex.Message}");
                    OnErrorOccurred($"Initialization error: {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Asynchronously initializes the smart card manager for the specified slot.
        /// </summary>
        /// <param name="slotIndex">Index of the smart card slot to initialize.</param>
        public async Task InitSmartCardManagerAsync(int slotIndex)
        {
            await Task.Run(() => InitSmartCardManager(slotIndex));
        }

        /// <summary>
        /// Automatically initializes the smart card manager using the first available terminal with a card.
        /// </summary>
        /// <returns>True if initialization was successful, false otherwise.</returns>
        public bool AutoInitialize()
        {
            try
            {
                // With auto-select off this returns false without scanning, the same result as
                // finding no card.
                if (!_autoSelectTerminal)
                {
                    Logger.Debug("Auto-select terminal is disabled");
                    return false;
                }

                Logger.Info("Starting auto-initialization process");
                // This always rescans, so the indices below refer to the fresh list.
                GetTerminals();

                for (int i = 0; i < _terminals.Length; i++)
                {
                    // The first terminal with a card wins, in the order the library reported them.
                    if (IsCardPresent(i))
                    {
                        InitSmartCardManager(i);
                        Logger.Info($"Auto-initialized with terminal {i}: {_terminals[i]}");
                        return true;
                    }
                }

                Logger.Warning("No terminals with cards found for auto-initialization");
                return false;
            }
            catch (Exception ex)
            {
                // Initialization errors become false here. Since InitSmartCardManager already
                // raised ErrorOccurred, subscribers see that failure twice.
                Logger.Error($"Auto-initialization failed: {ex.Message}");
                OnErrorOccurred($"Auto-initialization error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Gets signature certificate from the smart card with basic qualification check.
        /// </summary>
        /// <param name="isQualified">Whether to only return qualified certificates.</param>
        /// <returns>The signature certificate.</returns>
        public ECertificate GetSignatureCertificate(bool isQualified)
        {
            // A single flag always asks for exactly one class: true gives qualified only, false
            // gives non-qualified only. The mode that accepts any certificate is reachable only
            // through the two-flag overload with both flags false.
            return GetSignatureCertificate(isQualified, !isQualified);
        }

        /// <summary>
        /// Gets signature certificate from the smart card with detailed qualification filtering.
        /// </summary>
        /// <param name="checkIsQualified">Whether to check for qualified certificates.</param>
        /// <param name="checkBeingNonQualified">Whether to check for non-qualified certificates.</param>
        /// <returns>The signature certificate that meets the specified criteria.</returns>
        public ECertificate GetSignatureCertificate(bool checkIsQualified, bool checkBeingNonQualified)
        {
            try
            {
                Logger.Debug($"Getting signature certificate (qualified: {checkIsQualified}, non-qualified: {checkBeingNonQualified})");

                EnsureInitialized();

                // Once a certificate is cached, every later call returns it whatever flags it
                // passes, until CleanupSession clears it. SelectCertificate either throws or
                // returns a certificate, so a failed selection leaves the cache empty and the next
                // call reads the card again.
                if (_signatureCert == null)
                {
                    Logger.Debug("Retrieving signature certificates from smart card");
                    var allSignatureCertByteArray = _bsc.getSignatureCertificates();
                    Logger.Debug($"Found {allSignatureCertByteArray.Count} signature certificates on card");

                    _signatureCert = SelectCertificate(checkIsQualified, checkBeingNonQualified, allSignatureCertByteArray);

                    if (_signatureCert != null)
                    {
                        Logger.Info($"Signature certificate selected: {_signatureCert.getSubject()}");
                        Logger.Debug($"Certificate valid from: {_signatureCert.getNotBefore()} to: {_signatureCert.getNotAfter()}");
                    }
                    else
                    {
                        Logger.Warning("No suitable signature certificate found");
                    }
                }
                else
                {
                    Logger.Debug("Using cached signature certificate");
                }

                return _signatureCert;
            }
            catch (Exception ex)
            {
                Logger.Error($"Certificate retrieval error: {ex.Message}");
                OnErrorOccurred($"Certificate retrieval error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Gets encryption certificate from the smart card with qualification filtering.
        /// </summary>
        /// <param name="checkIsQualified">Whether to check for qualified certificates.</param>
        /// <param name="checkBeingNonQualified">Whether to check for non-qualified certificates.</param>
        /// <returns>The encryption certificate that meets the specified criteria.</returns>
        public ECertificate GetEncryptionCertificate(bool checkIsQualified, bool checkBeingNonQualified)
        {
            try
            {
                Logger.Debug($"Getting encryption certificate (qualified: {checkIsQualified}, non-qualified: {checkBeingNonQualified})");

                EnsureInitialized();

                // This follows the same caching rule as the signature certificate: flags only
                // matter on the call that fills the cache.
                if (_encryptionCert == null)
                {
                    Logger.Debug("Retrieving encryption certificates from smart card");
                    var allEncryptionCertByteArray = _bsc.getEncryptionCertificates();
                    Logger.Debug($"Found {allEncryptionCertByteArray.Count} encryption certificates on card");

                    _encryptionCert = SelectCertificate(checkIsQualified, checkBeingNonQualified, allEncryptionCertByteArray);

                    if (_encryptionCert != null)
                    {
                        Logger.Info($"Encryption certificate selected: {_encryptionCert.getSubject()}");
                        Logger.Debug($"Certificate valid from: {_encryptionCert.getNotBefore()} to: {_encryptionCert.getNotAfter()}");
                    }
                    else
                    {
                        Logger.Warning("No suitable encryption certificate found");
                    }
                }
                else
                {
                    Logger.Debug("Using cached encryption certificate");
                }

                return _encryptionCert;
            }
            catch (Exception ex)
            {
                Logger.Error($"Certificate retrieval error: {ex.Message}");
                OnErrorOccurred($"Certificate retrieval error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Selects suitable certificate from a list of available certificates.
        /// </summary>
        /// <param name="checkIsQualified">Whether to filter for qualified certificates.</param>
        /// <param name="checkBeingNonQualified">Whether to filter for non-qualified certificates.</param>
        /// <param name="allCerts">List of certificate byte arrays to process.</param>
        /// <returns>The first certificate that meets the criteria.</returns>
        private ECertificate SelectCertificate(bool checkIsQualified, bool checkBeingNonQualified, List<byte[]> allCerts)
        {
            // Empty or null input throws rather than returning null, so callers never receive null
            // from this method.
            if (allCerts == null || allCerts.Count == 0)
            {
                Logger.Error("No certificates found on smart card");
                throw new ESYAException("Kartta sertifika bulunmuyor");
            }

            // Both flags true is contradictory and is rejected before any parsing. Both flags
            // false means any date-valid certificate is accepted.
            if (checkIsQualified && checkBeingNonQualified)
            {
                Logger.Error("Invalid certificate selection criteria - cannot be both qualified and non-qualified");
                throw new ESYAException("Bir sertifika ya nitelikli sertifikadir, ya niteliksiz sertifikadir. Hem nitelikli hem niteliksiz olamaz");
            }

            var suitableCerts = new List<ECertificate>();
            Logger.Debug($"Processing {allCerts.Count} certificates for selection");

            foreach (var x509CertByte in allCerts)
            {
                try
                {
                    // Each entry is parsed on its own. An entry that fails to parse or read is
                    // logged and skipped, so one bad certificate does not stop the scan.
                    var potentialCert = new ECertificate(x509CertByte);
                    // The date check runs before the qualification filter, so a certificate
                    // outside its validity range is dropped whatever its kind. The log says
                    // expired even for one not yet valid.
                    Logger.Debug($"Processing certificate: {potentialCert.getSubject()}");

                    // Check certificate validity dates
                    if (!CheckIsDateValid(potentialCert))
                    {
                        Logger.Warning($"Certificate expired, skipping: {potentialCert.getSubject()}");
                        continue;
                    }

                    // Apply qualification filters
                    if (checkIsQualified)
                    {
                        if (potentialCert.isQualifiedCertificate())
                        {
                            Logger.Debug($"Adding qualified certificate: {potentialCert.getSubject()}");
                            suitableCerts.Add(potentialCert);
                        }
                        else
                        {
                            Logger.Debug($"Skipping non-qualified certificate: {potentialCert.getSubject()}");
                        }
                    }
                    else if (checkBeingNonQualified)
                    {
                        if (!potentialCert.isQualifiedCertificate())
                        {
                            Logger.Debug($"Adding non-qualified certificate: {potentialCert.getSubject()}");
                            suitableCerts.Add(potentialCert);
                        }
                        else
                        {
                            Logger.Debug($"Skipping qualified certificate: {potentialCert.getSubject()}");
                        }
                    }
                    else
                    {
                        Logger.Debug($"Adding certificate (no qualification check): {potentialCert.getSubject()}");
                        suitableCerts.Add(potentialCert);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error parsing certificate: {ex.Message}");
                    continue;
                }
            }

            // The exception message reflects which filter was active, so the three empty outcomes
            // can be told apart.
            if (suitableCerts.Count == 0)
            {
                if (checkIsQualified)
                {
                    Logger.Error("No qualified certificates found on smart card");
                    throw new ESYAException("Kartta nitelikli sertifika bulunmuyor");
                }
                else if (checkBeingNonQualified)
                {
                    Logger.Error("No non-qualified certificates found on smart card");
                    throw new ESYAException("Kartta niteliksiz sertifika bulunmuyor");
                }
                else
                {
                    Logger.Error("No valid certificates found on smart card");
                    throw new ESYAException("Kartta geçerli sertifika bulunmuyor");
                }
            }

            Logger.Info($"Found {suitableCerts.Count} suitable certificates, selecting the first one");
            // Candidates keep the card's order and the first one wins. The count check above means
            // this never yields null.
            return suitableCerts.FirstOrDefault();
        }

        /// <summary>
        /// Checks if a certificate is within its valid date range.
        /// </summary>
        /// <param name="cert">The certificate to validate.</param>
        /// <returns>True if the certificate is within its valid date range, false otherwise.</returns>
        private bool CheckIsDateValid(ECertificate cert)
        {
            try
            {
                var validFrom = cert.getNotBefore();
                var validTo = cert.getNotAfter();
                var currentTime = DateTime.UtcNow;

                // Both bounds are inclusive. A certificate missing either date, or whose dates
                // throw when read, counts as invalid and is skipped.
                if (validFrom.HasValue && validTo.HasValue)
                {
                    var isValid = currentTime >= validFrom.Value && currentTime <= validTo.Value;
                    Logger.Debug($"Certificate validity check - Valid from: {validFrom}, Valid to: {validTo}, Current: {currentTime}, Is valid: {isValid}");
                    return isValid;
                }

                Logger.Warning("Certificate has invalid date fields");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error checking certificate validity: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Creates a signer with specific signing algorithm.
        /// </summary>
        /// <param name="aCardPIN">The smart card PIN.</param>
        /// <param name="aCert">The signing certificate.</param>
        /// <param name="aSigningAlg">The signing algorithm to use.</param>
        /// <param name="aParams">Algorithm parameter specification.</param>
        /// <returns>A configured signer for digital signature operations.</returns>
        public BaseSigner GetSigner(string aCardPIN, ECertificate aCert, string aSigningAlg, IAlgorithmParameterSpec aParams)
        {
            try
            {
                Logger.Debug($"Getting signer with specific algorithm: {aSigningAlg}");

                EnsureInitialized();

                // A cached signer is returned as is. Later calls ignore their PIN, certificate,
                // algorithm and parameters until Logout or CleanupSession clears it.
                if (_signer == null)
                {
                    // Login runs before getSigner. If getSigner then throws, the card stays logged
                    // in and _signer stays null, so the next call skips login and retries only
                    // getSigner.
                    Login(aCardPIN);
                    _signer = _bsc.getSigner(aCert, aSigningAlg, aParams);
                    Logger.Info($"Signer created with algorithm: {aSigningAlg}");
                }
                else
                {
                    Logger.Debug("Using cached signer");
                }

                return _signer;
            }
            catch (Exception ex)
            {
                Logger.Error($"Signer creation error: {ex.Message}");
                OnErrorOccurred($"Signer creation error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Creates a signer with automatic algorithm selection based on certificate type.
        /// </summary>
        /// <param name="aCardPIN">The smart card PIN.</param>
        /// <param name="aCert">The signing certificate.</param>
        /// <returns>A configured signer for digital signature operations.</returns>
        public BaseSigner GetSigner(string aCardPIN, ECertificate aCert)
        {
            try
            {
                Logger.Debug("Getting signer with automatic algorithm selection");

                EnsureInitialized();

                // The same caching rule applies here: once _signer is set, the certificate passed
                // in is not looked at again until Logout or CleanupSession clears it.
                if (_signer == null)
                {
                    // Login happens before the key type is checked, so a certificate with an
                    // unsupported key still leaves the card logged in.
                    Login(aCardPIN);
                    // The key type is read from the certificate's public key algorithm. Only RSA
                    // and ECDSA are handled; anything else throws below.
                    var signatureAlg = SignatureAlg.fromAlgorithmIdentifier(aCert.getPublicKeyAlgorithm()).getmObj1();
                    Logger.Debug($"Certificate algorithm type: {signatureAlg.getAsymmetricAlg()}");

                    if (signatureAlg.getAsymmetricAlg().Equals(AsymmetricAlg.RSA))
                    {
                        // RSA always signs with SHA-256 here, whatever the key size.
                        _signer = _bsc.getSigner(aCert, Algorithms.SIGNATURE_RSA_SHA256);
                        Logger.Info("RSA signer created with SHA256");
                    }
                    else if (signatureAlg.getAsymmetricAlg().Equals(AsymmetricAlg.ECDSA))
                    {
                        // For EC keys the library chooses the signature algorithm from the
                        // certificate, rather than using a fixed one as for RSA.
                        var signatureAlgToSign = ECUtil.getConvenientECSignatureAlgForECCertificate(aCert);
                        _signer = _bsc.getSigner(aCert, signatureAlgToSign.ToString());
                        Logger.Info($"ECDSA signer created with algorithm: {signatureAlgToSign}");
                    }
                    else
                    {
                        Logger.Error($"Unknown algorithm type: {signatureAlg}");
                        // This SmartCardException is caught by the general catch below and
                        // rethrown unchanged after ErrorOccurred.
                        throw new SmartCardException("Unknown algorithm type: " + signatureAlg);
                    }
                }
                else
                {
                    Logger.Debug("Using cached signer");
                }

                return _signer;
            }
            catch (Exception ex)
            {
                Logger.Error($"Signer creation error: {ex.Message}");
                OnErrorOccurred($"Signer creation error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Authenticates the user with the smart card using the provided PIN.
        /// </summary>
        /// <param name="pin">The user's smart card PIN.</param>
        /// <exception cref="SmartCardException">Thrown when authentication fails.</exception>
        private void Login(string pin)
        {
            // _isLoggedIn is the only guard. Once it is set, later calls skip login even with a
            // different PIN, until Logout clears it.
            if (!_isLoggedIn)
            {
                Logger.Debug($"Attempting smart card login (max attempts: {_retryAttempts})");

                for (int attempt = 0; attempt < _retryAttempts; attempt++)
                {
                    try
                    {
                        _bsc.login(pin);
                        _isLoggedIn = true;
                        Logger.Info("Smart card login successful");
                        break;
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"Login attempt {attempt + 1} failed: {ex.Message}");

                        // Earlier failures are only logged. The last one, or a PKCS#11 answer of
                        // the card such as a wrong PIN, which trying the same PIN again would only
                        // repeat until the card blocks, is wrapped in SmartCardException with the
                        // card's exception as InnerException.
                        if (attempt == _retryAttempts - 1 || ex is PKCS11Exception)
                        {
                            Logger.Error($"Login failed after {attempt + 1} attempts: {ex.Message}");
                            OnErrorOccurred($"Login failed after {attempt + 1} attempts: {ex.Message}");
                            throw new SmartCardException($"Login failed: {ex.Message}", ex);
                        }
                    }
                }
            }
            else
            {
                Logger.Debug("Already logged in to smart card");
            }
        }

        /// <summary>
        /// Logs out from the smart card and clears authentication state.
        /// </summary>
        public void Logout()
        {
            try
            {
                if (_isLoggedIn && _bsc != null)
                {
                    // The signer is dropped before logout, so no signer from the old login
                    // survives even if logout throws. In that case _isLoggedIn stays true.
                    _signer = null;
                    _bsc.logout();
                    _isLoggedIn = false;
                    Logger.Info("Smart card logout successful");
                }
                else
                {
                    Logger.Debug("Smart card logout skipped - not logged in");
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through ErrorOccurred and not rethrown, so CleanupSession
                // always goes on to clear its fields after calling this.
                Logger.Error($"Logout error: {ex.Message}");
                OnErrorOccurred($"Logout error: {ex.Message}");
            }
        }

        /// <summary>
        /// Cleans up the current smart card session and clears all cached data.
        /// </summary>
        private void CleanupSession()
        {
            try
            {
                Logger.Debug("Cleaning up smart card session");

                // Logout if logged in
                if (_isLoggedIn)
                {
                    Logout();
                }

                // Clear cached objects
                _signer = null;
                _signatureCert = null;
                _encryptionCert = null;
                // A logout that failed above must not carry its login over to the next session.
                _isLoggedIn = false;
                // The session is closed and the reference dropped. EnsureInitialized fails until
                // InitSmartCardManager runs again.
                _bsc?.closeSession();
                _bsc = null;
                _isInitialized = false;
                // -1 marks no selected terminal, matching the field's initial value.
                _currentSlotIndex = -1;

                Logger.Debug("Session cleanup completed");
            }
            catch (Exception ex)
            {
                Logger.Error($"Session cleanup error: {ex.Message}");
            }
        }

        /// <summary>
        /// Ensures that the smart card manager is properly initialized.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the manager is not initialized.</exception>
        private void EnsureInitialized()
        {
            // Both the flag and the card object are checked, since a failed initialization can
            // leave _bsc set while the flag is false.
            if (!_isInitialized || _bsc == null)
            {
                Logger.Error("Smart card manager is not initialized");
                throw new InvalidOperationException("Smart card manager is not initialized. Call InitSmartCardManager first.");
            }
        }

        /// <summary>
        /// Gets information about a smart card terminal.
        /// </summary>
        /// <param name="terminalIndex">Index of the terminal.</param>
        /// <returns>Information string about the terminal.</returns>
        public string GetTerminalInfo(int terminalIndex)
        {
            try
            {
                if (terminalIndex < 0 || terminalIndex >= _terminals.Length)
                {
                    Logger.Warning($"Invalid terminal index for info request: {terminalIndex}");
                    return "Invalid terminal index";
                }

                var terminalName = _terminals[terminalIndex];
                var cardPresent = IsCardPresent(terminalIndex);
                // IsCardPresent reports errors as false, so an unreadable reader shows as No Card.
                var info = $"{terminalName} ({(cardPresent ? "Card Present" : "No Card")})";

                Logger.Debug($"Terminal info for index {terminalIndex}: {info}");
                return info;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error getting terminal info for index {terminalIndex}: {ex.Message}");
                return $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Raises the TerminalsChanged event.
        /// </summary>
        /// <param name="terminals">The updated list of terminals.</param>
        protected virtual void OnTerminalsChanged(List<string> terminals)
        {
            try
            {
                Logger.Debug($"Firing TerminalsChanged event with {terminals.Count} terminals");
                TerminalsChanged?.Invoke(this, terminals);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in TerminalsChanged event: {ex.Message}");
            }
        }

        /// <summary>
        /// Raises the CardStatusChanged event.
        /// </summary>
        /// <param name="args">Card event arguments.</param>
        protected virtual void OnCardStatusChanged(CardEventArgs args)
        {
            try
            {
                Logger.Debug($"Firing CardStatusChanged event - Terminal: {args.TerminalName}, Present: {args.IsPresent}, Type: {args.EventType}");
                CardStatusChanged?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in CardStatusChanged event: {ex.Message}");
            }
        }

        /// <summary>
        /// Raises the ErrorOccurred event.
        /// </summary>
        /// <param name="error">The error message.</param>
        protected virtual void OnErrorOccurred(string error)
        {
            try
            {
                Logger.Warning($"Firing ErrorOccurred event: {error}");
                ErrorOccurred?.Invoke(this, error);
            }
            catch (Exception ex)
            {
                // Prevent infinite loop if error handler throws
                Logger.Error($"Error in ErrorOccurred event: {ex.Message}");
            }
        }

        /// <summary>
        /// Disposes the smart card manager and releases all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer has no work left once cleanup has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the resources held by the smart card manager.
        /// </summary>
        /// <param name="disposing">True if the method is called from Dispose, false if from finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Cleanup runs only from Dispose(). The finalizer path touches no other objects
                // and only sets the flag.
                if (disposing)
                {
                    try
                    {
                        Logger.Info("Disposing SmartCardManager");
                        CleanupSession();
                        Logger.Info("SmartCardManager disposed successfully");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Error during SmartCardManager disposal: {ex.Message}");
                    }
                }

                // This is set even when cleanup failed, so a second Dispose does nothing.
                _disposed = true;
            }
        }

        /// <summary>
        /// Finalizer for the SmartCardManager class.
        /// </summary>
        ~SmartCardManager()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Event arguments for smart card events.
    /// </summary>
    public class CardEventArgs : EventArgs
    {
        /// <summary>
        /// Index of the terminal where the event occurred.
        /// </summary>
        public int TerminalIndex { get; set; }

        /// <summary>
        /// Name of the terminal where the event occurred.
        /// </summary>
        public string TerminalName { get; set; }

        /// <summary>
        /// Whether a card is present in the terminal.
        /// </summary>
        public bool IsPresent { get; set; }

        /// <summary>
        /// Type of card event.
        /// </summary>
        public CardEventType EventType { get; set; }
    }
}
