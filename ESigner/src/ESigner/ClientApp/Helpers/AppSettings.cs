/*
 * Keeps one process-wide Settings object backed by an indented JSON file in a folder under the
 * user's roaming application data. The static constructor fixes both paths and then runs
 * Initialize. Initialize creates the folder, loads the file or writes a fresh default one, and
 * then repairs missing sections and an out-of-range port, saving only when something changed.
 * Every load or save failure is written to the console and swallowed, so initialization ends with
 * a non-null CurrentSettings. Changes made through UpdateSetting or ResetToDefaults are written
 * straight back to the same file.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ESigner.ClientApp.Helpers
{
    public static class AppSettings
    {
        /// <summary>
        /// Set once by the static constructor and never changed afterwards, so every save, load and
        /// the default audit log path point into this folder.
        /// </summary>
        private static string appDataPath;
        private static string settingsFilePath;

        /// <summary>
        /// Load, reload and reset each replace the whole object. A caller that kept an earlier
        /// reference keeps reading the old values after ReloadSettings or ResetToDefaults.
        /// </summary>
        public static Settings CurrentSettings { get; private set; }

        /// <summary>
        /// Runs once, before the first member is used. Both paths must be assigned before
        /// Initialize, because every method it calls reads settingsFilePath or appDataPath.
        /// </summary>
        static AppSettings()
        {
            // Get AppData folder path
            appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ESigner");

            // Derived from appDataPath, so it has to be assigned after that field.
            settingsFilePath = Path.Combine(appDataPath, "settings.json");

            // Initialize settings
            Initialize();
        }

        /// <summary>
        /// Public, so it can run again after the static constructor; each call re-reads the file
        /// and replaces CurrentSettings. The folder is created first because SaveSettings writes
        /// into it.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // Create directory if it doesn't exist
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                // Load or create settings
                if (File.Exists(settingsFilePath))
                {
                    // If the file cannot be read or parsed, LoadSettings falls back to defaults.
                    // Those defaults pass validation, so nothing is saved and the broken file
                    // stays on disk unchanged.
                    LoadSettings();
                }
                else
                {
                    CreateDefaultSettings();
                    // The defaults are written at once so that the next start finds a file and
                    // takes the load branch.
                    SaveSettings();
                }

                // Validate and update settings
                ValidateSettings();
            }
            catch (Exception ex)
            {
                // Log error and use default settings
                Console.WriteLine($"Error initializing settings: {ex.Message}");
                // Reached when, for example, the folder cannot be created. The defaults exist only
                // in memory and are not saved.
                CreateDefaultSettings();
            }
        }

        /// <summary>
        /// Any read or parse error ends here with in-memory defaults, which are not written back.
        /// Validation is left to the caller.
        /// </summary>
        private static void LoadSettings()
        {
            try
            {
                var json = File.ReadAllText(settingsFilePath);
                // Json.NET builds Settings through its constructor, so properties missing from the
                // file keep their initializer values. The four section objects have no
                // initializer, so a file without a section leaves it null.
                CurrentSettings = JsonConvert.DeserializeObject<Settings>(json);

                // A file holding the literal null deserializes to a null object. Throwing here
                // sends that case through the same fallback as a parse error.
                if (CurrentSettings == null)
                {
                    throw new InvalidOperationException("Failed to deserialize settings");
                }

                Console.WriteLine("Settings loaded successfully");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading settings: {ex.Message}");
                CreateDefaultSettings();
            }
        }

        /// <summary>
        /// Serializes the whole current object, not just changed fields. On failure only a console
        /// line is written, and the caller has no way to tell the file was not updated.
        /// </summary>
        public static void SaveSettings()
        {
            try
            {
                var json = JsonConvert.SerializeObject(CurrentSettings, Formatting.Indented);
                // Replaces the entire file content rather than merging with it.
                File.WriteAllText(settingsFilePath, json);
                Console.WriteLine("Settings saved successfully");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Fields not set here, such as TimeStampUrl, ServiceName or MinPinLength, take the
        /// initializer values of their classes. AuditLogPath depends on appDataPath already being
        /// assigned.
        /// </summary>
        private static void CreateDefaultSettings()
        {
            CurrentSettings = new Settings
            {
                WebSocketUrl = "http://signhub.example:8080/signhub",
                RootCertVersion = "1",

                // Service settings
                ServiceSettings = new ServiceSettings
                {
                    WebSocketPort = 8765,
                    EnableSystemTray = true,
                    LogLevel = "Information",
                    AllowedOrigins = new string[0],
                    RequireAuthentication = false,
                    MaxConnections = 100,
                    ConnectionTimeout = 90000,
                    EnableGui = true
                },

                SmartCardSettings = new SmartCardSettings
                {
                    DefaultTimeout = 90000,
                    RetryAttempts = 3,
                    AutoSelectTerminal = true,
                    EnableCardDetection = true,
                    CardDetectionInterval = 2000
                },

                UISettings = new UISettings
                {
                    Theme = "Light",
                    Language = "tr-TR",
                    AutoStartMinimized = false,
                    ShowNotifications = true,
                    RememberWindowPosition = true,
                    WindowWidth = 800,
                    WindowHeight = 600
                },

                SecuritySettings = new SecuritySettings
                {
                    EncryptLocalStorage = false,
                    SessionTimeout = 3600000,
                    MaxPinAttempts = 3,
                    EnableAuditLog = true,
                    AuditLogPath = Path.Combine(appDataPath, "audit.log")
                }
            };

            Console.WriteLine("Default settings created");
        }

        /// <summary>
        /// Requires a non-null CurrentSettings, which Initialize guarantees before calling it. The
        /// file is written only when at least one repair was made.
        /// </summary>
        private static void ValidateSettings()
        {
            bool needsSave = false;

            // Ensure WebSocket URL is valid
            if (string.IsNullOrEmpty(CurrentSettings.WebSocketUrl))
            {
                CurrentSettings.WebSocketUrl = "http://192.168.1.250:8080/signhub";
                needsSave = true;
            }

            // Validate service settings
            if (CurrentSettings.ServiceSettings == null)
            {
                // A new ServiceSettings carries its initializer values, including port 8765, so
                // the port check below then passes without a second repair.
                CurrentSettings.ServiceSettings = new ServiceSettings();
                needsSave = true;
            }

            // Validate port range
            if (CurrentSettings.ServiceSettings.WebSocketPort <= 0 || CurrentSettings.ServiceSettings.WebSocketPort > 65535)
            {
                // Examples: a port of 0 or 70000 is reset to 8765, while 1 and 65535 are kept.
                CurrentSettings.ServiceSettings.WebSocketPort = 8765;
                needsSave = true;
            }

            // Validate SmartCard settings
            if (CurrentSettings.SmartCardSettings == null)
            {
                CurrentSettings.SmartCardSettings = new SmartCardSettings();
                needsSave = true;
            }

            // Validate UI settings
            if (CurrentSettings.UISettings == null)
            {
                CurrentSettings.UISettings = new UISettings();
                needsSave = true;
            }

            // Validate Security settings
            if (CurrentSettings.SecuritySettings == null)
            {
                CurrentSettings.SecuritySettings = new SecuritySettings();
                needsSave = true;
            }

            if (needsSave)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Unlike Initialize, this does not run ValidateSettings, so a reloaded file that lacks a
        /// section leaves that section null.
        /// </summary>
        public static void ReloadSettings()
        {
            LoadSettings();
        }

        /// <summary>
        /// Overwrites the settings file with the defaults, so any custom values on disk are lost.
        /// </summary>
        public static void ResetToDefaults()
        {
            CreateDefaultSettings();
            SaveSettings();
        }

        /// <summary>
        /// The action edits the live object directly. If it throws part-way, the save is skipped
        /// but the edits already made stay in memory until the next load.
        /// </summary>
        public static void UpdateSetting<T>(Action<Settings> updateAction)
        {
            try
            {
                updateAction(CurrentSettings);
                SaveSettings();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error updating setting: {ex.Message}");
            }
        }

        public static string GetSettingsFilePath()
        {
            return settingsFilePath;
        }

        public static string GetAppDataPath()
        {
            return appDataPath;
        }
    }

    /// <summary>
    /// Shape of the JSON file; Json.NET matches JSON names to these property names. The four
    /// section properties stay null unless the file or CreateDefaultSettings supplies them.
    /// </summary>
    public class Settings
    {
        public string WebSocketUrl { get; set; }
        public string RootCertVersion { get; set; } = "";
        public string TimeStampUrl { get; set; } = "http://zd.kamusm.gov.tr";
        public string TimeStampPassword { get; set; } = "";
        public int TimeStampUserId { get; set; }
        public string UpdateUrl { get; set; } = "https://updates.example/api/quasano/updates/check";
        public ServiceSettings ServiceSettings { get; set; }
        public SmartCardSettings SmartCardSettings { get; set; }
        public UISettings UISettings { get; set; }
        public SecuritySettings SecuritySettings { get; set; }
    }

    public class ServiceSettings
    {
        public int WebSocketPort { get; set; } = 8765;
        public bool EnableSystemTray { get; set; } = true;
        public string LogLevel { get; set; } = "Information";
        public string[] AllowedOrigins { get; set; } = new string[0];
        public bool RequireAuthentication { get; set; } = false;
        public int MaxConnections { get; set; } = 100;
        public int ConnectionTimeout { get; set; } = 90000;
        public bool EnableGui { get; set; } = true;
        public string ServiceName { get; set; } = "ESigner Service";
        public string ServiceDescription { get; set; } = "Digital signature service with WebSocket support";
    }

    public class SmartCardSettings
    {
        public int DefaultTimeout { get; set; } = 90000;
        public int RetryAttempts { get; set; } = 3;
        public bool AutoSelectTerminal { get; set; } = true;
        public bool EnableCardDetection { get; set; } = true;
        public int CardDetectionInterval { get; set; } = 2000;
        public string PreferredReader { get; set; } = "";
        public bool EnableMiddleware { get; set; } = true;
    }

    public class UISettings
    {
        public string Theme { get; set; } = "Light";
        public string Language { get; set; } = "tr-TR";
        public bool ShowNotifications { get; set; } = true;
        public bool RememberWindowPosition { get; set; } = true;
        public int WindowWidth { get; set; } = 800;
        public int WindowHeight { get; set; } = 600;
        public int WindowX { get; set; } = -1;
        public int WindowY { get; set; } = -1;
        public bool MinimizeToTray { get; set; } = true;
        public bool AutoStartMinimized { get; set; } = false;
        public bool ShowSplashScreen { get; set; } = true;
    }

    public class SecuritySettings
    {
        public bool EncryptLocalStorage { get; set; } = false;
        public int SessionTimeout { get; set; } = 3600000;
        public int MaxPinAttempts { get; set; } = 3;
        public bool EnableAuditLog { get; set; } = true;
        public string AuditLogPath { get; set; } = "";
        public bool RequireStrongPin { get; set; } = false;
        public int MinPinLength { get; set; } = 4;
        public int MaxPinLength { get; set; } = 8;
        public bool EnablePinComplexity { get; set; } = false;
    }
}
