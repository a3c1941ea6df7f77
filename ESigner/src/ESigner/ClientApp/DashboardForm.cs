/*
 * Code-behind for the main signing window: it downloads sign parameters by a six-digit code
 * through WebSocketHelper, collects a PIN on an on-screen keypad, signs with the sign engine
 * chosen by the parameter type on the selected smart card terminal, and reports the result back
 * over the socket. Three fields drive the signing flow: Parameter, _currentPin and SmartCard;
 * together they decide when the sign button is enabled. At load the form connects, fetches the
 * root certificate version and then binds the terminal list; a download fills Parameter via
 * CompleteDownload, four or more PIN digits enable signing, and a successful signing resets all
 * three. The form also runs a tray icon, reacts to auto-updater events and writes its
 * start-with-Windows choice to the current user's Run registry key. Public methods that other
 * threads may call marshal onto the UI thread with Invoke before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.Helpers;
using ESigner.ClientApp.SignEngine;
using Newtonsoft.Json;
using ESigner.ClientApp.Log;
using Microsoft.Win32;
using QuasaNo.ClientApp.AutoUpdate;
using System.Diagnostics;


namespace ESigner.ClientApp
{
    public partial class Dashboard : Form
    {
        /// <summary>
        /// Created in the constructor and disposed on exit, on FormClosed and in Dispose;
        /// Dashboard_Load and updateButton_Click both call its update check.
        /// </summary>
        private EnhancedAutoUpdater? _enhancedUpdater;

        /// <summary>
        /// Set from outside by SetController, or created in Dashboard_Load when still null, so
        /// after Load it is non-null; its presence changes how FormClosing behaves.
        /// </summary>
        private MainController _controller;
        /// <summary>
        /// Keypad input only, capped at six characters by PinDigitButton_Click; the dots in
        /// pinDisplayLabel mirror its length.
        /// </summary>
        private string _currentPin = "";
        private ESignerService _eSignerService;
        /// <summary>
        /// Null until CompleteDownload succeeds and again after ResetForNextOperation;
        /// signButton_Click refuses to run without it and UpdatePinDisplay enables signing only
        /// when it is set.
        /// </summary>
        private SignParameter? Parameter = null;
        /// <summary>
        /// Assigned by CompleteVersionControl or the refresh button, taking the controller's
        /// manager when there is one; RefreshTerminals and slot selection do nothing while it is
        /// null.
        /// </summary>
        private SmartCardManager? SmartCard = null;
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        /// <summary>
        /// Folder named ToBeSigned beside the executable, built from the application base directory
        /// rather than the working directory.
        /// </summary>
        private string toBeSignedFilesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToBeSigned");
        /// <summary>
        /// Folder named Signed beside the executable; LoadSignedFiles lists it and the double-click
        /// handler copies files out of it.
        /// </summary>
        private string signedFilesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Signed");
        /// <summary>
        /// Set by SafeClose just before Close so Dashboard_FormClosing lets that close through
        /// instead of hiding the window.
        /// </summary>
        private bool _safeClosing;

        /// <summary>
        /// The service is stored first because later steps and the exit paths call Stop and
        /// Shutdown on it.
        /// </summary>
        public Dashboard(ESignerService eSignerService)
        {
            _eSignerService = eSignerService;
            // Must run before CreatePinButtons, which adds the keypad to pinGroup, and before the
            // combo box and version labels are touched.
            InitializeComponent();

            // The keypad is built in code, not in the designer, so pinButtonsPanel exists only
            // after this call.
            CreatePinButtons();
            InitializeTrayIcon();
            InitializeEnhancedAutoUpdater();

            // The server choice is fixed to its first entry and locked, so the user cannot change
            // it from the settings page.
            serverOptionCombobox.SelectedIndex = 0;
            serverOptionCombobox.Enabled = false;

            // Both labels show the executing assembly's version, replacing the placeholder text
            // set in the designer.
            applicationVersionLabel.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            aboutUsVersionLabel.Text = "PD Signer Client v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }


        /// <summary>
        /// Creates the tray icon, its menu and the minimize-to-tray behaviour; the icon stays
        /// visible for the whole life of the form.
        /// </summary>
        private void InitializeTrayIcon()
        {
            trayIcon = new NotifyIcon();

            try
            {

                byte[] iconData = global::QuasaNo.ClientApp.Properties.Resources.pd_icon;
                if (iconData != null)
                {
                    using (var ms = new MemoryStream(iconData))
                    {
                        using (var bitmap = new Bitmap(ms))
                        {
                            // The resource image is scaled to 16 by 16 pixels, the small tray icon
                            // size, before a Windows icon handle is taken from it.
                            using (var resizedIcon = new Bitmap(bitmap, new Size(16, 16)))
                            {
                                trayIcon.Icon = Icon.FromHandle(resizedIcon.GetHicon());
                            }
                        }
                    }
                }
                else
                {

                    // A missing resource, like any exception while decoding it, falls back to the
                    // stock application icon so the tray icon is never blank.
                    trayIcon.Icon = SystemIcons.Application;
                }
            }
            catch (Exception)
            {
                trayIcon.Icon = SystemIcons.Application;
            }

            trayIcon.Text = "QuasaNo - Dijital İmza Aracı";
            trayIcon.Visible = true;

            CreateTrayMenu();

            trayIcon.DoubleClick += TrayIcon_DoubleClick;

            // Hooking Resize here is what sends a minimized window to the tray; see
            // Dashboard_Resize.
            this.Resize += Dashboard_Resize;

        }


        /// <summary>
        /// Builds the right-click menu: show, hide, a status balloon and exit, with two separators
        /// between the groups.
        /// </summary>
        private void CreateTrayMenu()
        {
            trayMenu = new ContextMenuStrip();

            // Image.FromFile resolves these relative paths against the current working directory
            // and throws if a file is absent; nothing in this method catches that, so a missing
            // file stops the constructor.
            var showMenuItem = new ToolStripMenuItem("Göster", Image.FromFile("pd.png"), ShowApplication);
            var hideMenuItem = new ToolStripMenuItem("Gizle", Image.FromFile("Resources/hide.png"), HideApplication);
            var separator1 = new ToolStripSeparator();
            var statusMenuItem = new ToolStripMenuItem("Durum Kontrolü", Image.FromFile("Resources/circle.png"), CheckStatus);
            var separator2 = new ToolStripSeparator();
            var exitMenuItem = new ToolStripMenuItem("Çıkış", Image.FromFile("Resources/switch.png"), ExitApplication);

            trayMenu.Items.AddRange(new ToolStripItem[]
            {
                showMenuItem,
                hideMenuItem,
                separator1,
                statusMenuItem,
                separator2,
                exitMenuItem
            });

            trayIcon.ContextMenuStrip = trayMenu;
        }


        /// <summary>
        /// Minimizing hides the form and drops it from the taskbar; only the tray icon, its
        /// double-click or the Show menu item bring it back.
        /// </summary>
        private void Dashboard_Resize(object? sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Hide();
                this.ShowInTaskbar = false;

                trayIcon.BalloonTipTitle = "QuasaNo Küçültüldü";
                trayIcon.BalloonTipText = "QuasaNo sistem tepsisinde çalışmaya devam ediyor.";
                trayIcon.BalloonTipIcon = ToolTipIcon.Info;
                // The balloon asks Windows to show it for 3000 ms; Windows may shorten or lengthen
                // that.
                trayIcon.ShowBalloonTip(3000);
            }
        }


        private void TrayIcon_DoubleClick(object? sender, EventArgs e)
        {

            ShowApplication(sender, e);
        }


        /// <summary>
        /// Shared by the Show menu item and the tray double-click; the window state is reset to
        /// Normal after Show because a minimized, hidden window would otherwise come back
        /// minimized.
        /// </summary>
        private void ShowApplication(object? sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
            this.Activate();
            this.BringToFront();
        }


        /// <summary>
        /// Hides without closing, so the connection, the service and the form's state all stay
        /// alive.
        /// </summary>
        private void HideApplication(object? sender, EventArgs e)
        {
            this.Hide();
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Builds a three-line balloon from the socket flag, the terminal count and the current
        /// status bar text.
        /// </summary>
        private void CheckStatus(object? sender, EventArgs e)
        {
            string statusInfo = "Bağlantı: " + (WebSocketHelper.IsConnected ? "Bağlı" : "Bağlantı Yok") + "\n";


            // When SmartCard is null, the null-conditional chain yields a null count and null > 0
            // is false, so the not-found text is chosen; with two terminals the text reads "2 adet
            // bulundu".
            statusInfo += "Smart Card: " + (SmartCard?.GetTerminals()?.Count > 0 ? $"{SmartCard.GetTerminals()?.Count} adet bulundu" : "Bulunamadı") + "\n";

            statusInfo += "Durum: " + statusLabel.Text;

            trayIcon.BalloonTipTitle = "PSigner Durum";
            trayIcon.BalloonTipText = statusInfo;
            trayIcon.BalloonTipIcon = ToolTipIcon.Info;
            trayIcon.ShowBalloonTip(5000);
        }


        /// <summary>
        /// Tray Exit: hides the icon first so it does not linger, releases the updater, stops and
        /// shuts down the service, then asks the application to exit.
        /// </summary>
        private void ExitApplication(object? sender, EventArgs e)
        {
            trayIcon.Visible = false;
            _enhancedUpdater?.Dispose();

            if (_eSignerService != null)
            {
                _eSignerService.Stop();
                _eSignerService.Shutdown();
            }

            // Application.Exit closes the forms with CloseReason.ApplicationExitCall, which
            // Dashboard_FormClosing does not turn into a hide for the first Dashboard.
            Application.Exit();
        }


        /// <summary>
        /// Public balloon helper; it silently does nothing if the tray icon has not been created
        /// yet.
        /// </summary>
        public void ShowTrayNotification(string title, string message, ToolTipIcon icon = ToolTipIcon.Info)
        {
            if (trayIcon != null)
            {
                trayIcon.BalloonTipTitle = title;
                trayIcon.BalloonTipText = message;
                trayIcon.BalloonTipIcon = icon;
                trayIcon.ShowBalloonTip(3000);
            }
        }

        #region AUTO UPDATE

        /// <summary>
        /// The updater gets the update URL from the current settings plus a fixed application name;
        /// its three events are wired to the handlers below.
        /// </summary>
        private void InitializeEnhancedAutoUpdater()
        {
            _enhancedUpdater = new EnhancedAutoUpdater(
                AppSettings.CurrentSettings.UpdateUrl,
                "QuasaNo");


            _enhancedUpdater.UpdateAvailable += OnUpdateAvailable;
            _enhancedUpdater.UpdateError += OnUpdateError;
            _enhancedUpdater.UpdateCompleted += OnUpdateCompleted;
        }

        /// <summary>
        /// When raised off the UI thread, the dialog is queued with BeginInvoke so the updater's
        /// thread is not blocked; on the UI thread it opens directly and blocks until the dialog
        /// closes.
        /// </summary>
        private void OnUpdateAvailable(object? sender, UpdatePackageEventArgs e)
        {
            try
            {

                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            var updateDialog = new EnhancedUpdateDialog(e.UpdatePackage, _enhancedUpdater);
                            // Passing this as owner keeps the update dialog modal over the
                            // dashboard; it gets the same updater instance to carry out the
                            // update.
                            updateDialog.ShowDialog(this);
                        }
                        catch (Exception dialogEx)
                        {
                            Console.WriteLine($"Güncelleme diyalogu gösterilirken hata: {dialogEx.Message}");
                        }
                    }));
                }
                else
                {
                    var updateDialog = new EnhancedUpdateDialog(e.UpdatePackage, _enhancedUpdater);
                    updateDialog.ShowDialog(this);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine($"OnUpdateAvailable hatası: {ex.Message}");
            }
        }

        /// <summary>
        /// Reports the outcome on the UI thread: failure, success, or success that needs a restart,
        /// in which case the user confirms before the app exits.
        /// </summary>
        private void OnUpdateCompleted(object? sender, UpdateCompletedEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (e.Success)
                            {
                                if (e.NeedsRestart)
                                {
                                    var result = MessageBox.Show(
                                        $"{e.Message}\n\nUygulama güncelleme işlemini tamamlamak için yeniden başlatılacak. Devam edilsin mi?",
                                        "Yeniden Başlatma Gerekli",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Information);

                                    // On Yes the app shuts down the same way as the tray Exit, but
                                    // schedules the update with ExecuteUpdateOnRestart before
                                    // exiting; on No nothing else happens and the update waits.
                                    if (result == DialogResult.Yes)
                                    {
                                        trayIcon.Visible = false;

                                        if (_eSignerService != null)
                                        {
                                            _eSignerService.Stop();
                                            _eSignerService.Shutdown();
                                        }

                                        _enhancedUpdater.ExecuteUpdateOnRestart();
                                        Application.Exit();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show($"{e.Message}\n\nGüncelleme başarıyla tamamlandı!",
                                        "Güncelleme Tamamlandı",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show($"Güncelleme başarısız: {e.Message}",
                                    "Güncelleme Hatası",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                            }
                        }
                        catch (Exception innerEx)
                        {
                            Console.WriteLine($"Güncelleme tamamlama işleminde hata: {innerEx.Message}");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"OnUpdateCompleted hatası: {ex.Message}");
            }
        }


        /// <summary>
        /// Update errors are written only to the console; the user sees no dialog for them.
        /// </summary>
        private void OnUpdateError(object? sender, UpdateErrorEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            Console.WriteLine($"Güncelleme kontrolü başarısız: {e.ErrorMessage}");
                        }
                        catch (Exception innerEx)
                        {
                            Console.WriteLine($"Güncelleme hatası kaydedilirken hata: {innerEx.Message}");
                        }
                    }));
                }
                else
                {
                    Console.WriteLine($"Güncelleme kontrolü başarısız: {e.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"OnUpdateError hatası: {ex.Message}");
            }
        }



        #endregion

        /// <summary>
        /// Lets the creator supply a controller before Load; if none is given, Dashboard_Load makes
        /// its own.
        /// </summary>
        public void SetController(MainController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Maps each log level to an emoji prefix; any level outside the five listed gets the memo
        /// icon.
        /// </summary>
        private string GetLogIcon(LogLevel level)
        {
            return level switch
            {
                LogLevel.Critical => "💥",
                LogLevel.Error => "❌",
                LogLevel.Warning => "⚠️",
                LogLevel.Info => "ℹ️",
                LogLevel.Debug => "🐛",
                _ => "📝"
            };
        }

        /// <summary>
        /// Reloads the list from LogManager each time, so entries are never duplicated across
        /// refreshes.
        /// </summary>
        private void RefreshLogs(object sender, EventArgs e)
        {
            logListBox.Items.Clear();
            var logs = LogManager.Instance.GetLogs();
            foreach (var log in logs)
            {
                logListBox.Items.Add(log);
            }


            // Only a click on the refresh button passes a Button as sender; opening the log tab
            // passes the tab control, so no message box appears then.
            if (sender is Button)
            {
                MessageBox.Show("Loglar başarıyla yenilendi!", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            if (logListBox.Items.Count > 0)
            {
                // Scrolling so the last item is at the top shows the newest entries; on an empty
                // list TopIndex is left alone.
                logListBox.TopIndex = logListBox.Items.Count - 1;
            }
        }

        /// <summary>
        /// A double-click on the form's own surface, not on a child control, opens the detail
        /// window with a fixed placeholder entry.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            var logEntry = new LogEntry(LogLevel.Info, "Dashboard double-clicked", "No details available", "Dashboard");
            ShowLogDetails(logEntry);
        }

        /// <summary>
        /// Shows one entry's detailed text in a read-only, fully docked text box inside a modal
        /// window.
        /// </summary>
        private void ShowLogDetails(LogEntry logEntry)
        {
            Form detailForm = new Form();
            detailForm.Text = "Günlük Detayları";
            detailForm.Size = new Size(560, 360);
            detailForm.StartPosition = FormStartPosition.CenterParent;
            detailForm.BackColor = Color.FromArgb(248, 250, 252);
            detailForm.ForeColor = Color.FromArgb(30, 41, 59);


            TextBox detailsTextBox = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                ReadOnly = true,
                Dock = DockStyle.Fill,
                Text = logEntry.ToDetailedString(),
                Font = new Font("Consolas", 9.5f),
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.FromArgb(203, 213, 225),
                BorderStyle = BorderStyle.None
            };

            detailForm.Controls.Add(detailsTextBox);
            detailForm.ShowDialog();
            // A form shown with ShowDialog is hidden, not disposed, when closed, so it is disposed
            // here once ShowDialog returns.
            detailForm.Dispose();
        }

        /// <summary>
        /// Returns a text colour per log level; unknown levels fall back to black, the same as
        /// Info.
        /// </summary>
        private Color GetLogLevelColor(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return Color.Gray;
                case LogLevel.Info: return Color.Black;
                case LogLevel.Warning: return Color.Orange;
                case LogLevel.Error: return Color.Red;
                case LogLevel.Critical: return Color.DarkRed;
                default: return Color.Black;
            }
        }

        /// <summary>
        /// Picks the smart card manager, binds the terminal list and updates the counts; it runs at
        /// the end of Dashboard_Load whether or not the connection succeeded.
        /// </summary>
        public void CompleteVersionControl()
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so a caller on another thread waits until the terminal
                // list has been bound on the UI thread.
                Invoke(new Action(CompleteVersionControl));
                return;
            }

            try
            {
                // Reusing the controller's manager keeps one shared card session; a new manager is
                // made only when the controller has none.
                if (_controller?.SmartCardManager != null)
                {
                    SmartCard = _controller.SmartCardManager;
                }
                else
                {
                    SmartCard = new SmartCardManager();
                }

                var terminals = SmartCard.GetTerminals();
                // SmartCard is assigned before the binding, so the SelectedIndexChanged raised by
                // binding and by choosing index 0 reaches InitSmartCardManager with a non-null
                // manager.
                slotComboBox.DataSource = terminals;

                if (terminals.Count > 0)
                {
                    slotComboBox.SelectedIndex = 0;
                    UpdateStatusMessage($"{terminals.Count} terminal bulundu");
                    smartCardLabel.Text = terminals.Count.ToString() + " adet";
                }
                else
                {
                    smartCardLabel.Text = "Kart yok";
                    UpdateStatusMessage("Smart card terminali bulunamadı");
                }

                // This runs after either branch, so the status bar ends on the ready text and the
                // terminal count stays visible only in smartCardLabel.
                UpdateStatusMessage("Hazır");
            }
            catch (Exception ex)
            {
                Logger.Error("Smart card sistemi başlatma hatası: " + ex.Message, "", "");
                MessageBox.Show("Smart card sistemi başlatma hatası: " + ex.Message, "Başlatma Hatası",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStatusMessage("Smart card hatası");
            }
        }

        /// <summary>
        /// Receives the result of a parameter download; it always re-enables the download controls
        /// first, then stores the parameters on success or shows the server's message on failure.
        /// </summary>
        public void CompleteDownload(FunctionResultWithData<SignParameter> response)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<FunctionResultWithData<SignParameter>>(CompleteDownload), response);
                return;
            }

            SetDownloadState(false);

            if (response.Success)
            {
                Parameter = response.Data;
                // The sign button stays off here even if a PIN is already typed; UpdatePinDisplay
                // turns it on at the next keypad change that leaves four or more digits.
                signButton.Enabled = false;
                slotComboBox.Enabled = true;
                EnablePinButtons(true);
                UpdateStatusMessage("İmza için PIN girin");
                MessageBox.Show(response.Message, "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                UpdateStatusMessage("İndirme başarısız");
                MessageBox.Show(response.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// True when this instance is the first Dashboard in Application.OpenForms; FormClosing
        /// uses it to decide whether a close should only hide the window.
        /// </summary>
        private bool IsStandaloneMode()
        {
            var openForms = Application.OpenForms.OfType<Dashboard>();
            return openForms.FirstOrDefault() == this;
        }

        /// <summary>
        /// Startup sequence: status texts, controller creation, a 2000 ms pause, connecting if
        /// needed, fetching the certificate version, binding terminals, and after another 5000 ms
        /// an update check.
        /// </summary>
        private async void Dashboard_Load(object sender, EventArgs e)
        {
            try
            {
                UpdateStatusMessage("ESigner başlatılıyor...");
                UpdateConnectionStatus(false, "Bağlanıyor...");

                // A controller given through SetController before Load is kept; only a missing one
                // is created here.
                if (_controller == null)
                {
                    _controller = new MainController(_eSignerService);
                }

                UpdateStatusMessage("Versiyon kontrol ediliyor...");

                await Task.Delay(2000);

                if (!WebSocketHelper.IsConnected)
                {
                    UpdateStatusMessage("Servise bağlanılıyor...");
                    // The form is passed to the helper along with the socket URL from the current
                    // settings; the connected flag is read again afterwards rather than relying on
                    // the call to throw.
                    await WebSocketHelper.ConnectAsync(AppSettings.CurrentSettings.WebSocketUrl, this);
                }

                if (WebSocketHelper.IsConnected)
                {
                    UpdateConnectionStatus(true, "Bağlı");
                    UpdateStatusMessage("Sertifika bilgileri alınıyor...");

                    await WebSocketHelper.GetRootCertificateVersionAsync();

                    // The label is set to the current-version text after the awaited request
                    // returns without throwing.
                    certificateLabelButton.Text = "Güncel";
                    certificateLabelButton.ForeColor = Color.DarkGreen;
                }
                else
                {
                    UpdateConnectionStatus(false, "Bağlantı Hatası");
                    MessageBox.Show("ESigner servisine bağlanılamadı. Servisin çalıştığından emin olun.",
                        "Bağlantı Hatası", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Reached on both branches above, so terminals are listed even when the service
                // could not be reached.
                CompleteVersionControl();
            }
            catch (Exception ex)
            {
                UpdateConnectionStatus(false, "Hata");
                Logger.Error("Başlatma hatası: " + ex.Message, "", "");
                ShowTrayNotification("Başlatma Hatası", "Uygulama başlatılırken hata oluştu", ToolTipIcon.Error);
                MessageBox.Show("Başlatma sırasında hata oluştu: " + ex.Message, "Başlatma Hatası",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The update check runs outside the first try, so it happens even if startup failed;
            // its own errors go only to the console.
            await Task.Delay(5000);
            try
            {
                await _enhancedUpdater.CheckForUpdatesAsync();
            }
            catch (Exception updateEx)
            {
                Console.WriteLine($"Başlangıç güncelleme kontrolü başarısız: {updateEx.Message}");
            }

        }

        /// <summary>
        /// Builds a 4 by 3 grid of twelve buttons, each column a third and each row a quarter of
        /// the 240 by 150 panel.
        /// </summary>
        private void CreatePinButtons()
        {
            pinButtonsPanel = new TableLayoutPanel
            {
                Location = new Point(0, 9),
                Size = new Size(240, 150),
                RowCount = 4,
                ColumnCount = 3
            };



            for (int i = 0; i < 3; i++)
            {
                pinButtonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            }

            for (int i = 0; i < 4; i++)
            {
                pinButtonsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            }

            // Order fills the grid row by row: digits 1 to 9, then clear, zero and backspace on
            // the last row.
            string[] buttonTexts = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "C", "0", "⌫" };

            for (int i = 0; i < buttonTexts.Length; i++)
            {
                var button = new Button
                {
                    Text = buttonTexts[i],
                    Dock = DockStyle.Fill,
                    Margin = new Padding(1),
                    BackColor = Color.White,
                    ForeColor = Color.FromArgb(30, 41, 59),
                    FlatStyle = FlatStyle.Flat,
                    Cursor = Cursors.Hand,
                    Font = new Font("Segoe UI", 11, FontStyle.Bold)
                };

                button.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
                button.FlatAppearance.BorderSize = 1;
                button.FlatAppearance.MouseOverBackColor = Color.FromArgb(226, 232, 240);
                button.FlatAppearance.MouseDownBackColor = Color.FromArgb(203, 213, 225);

                if (buttonTexts[i] == "C")
                {
                    button.ForeColor = Color.FromArgb(239, 68, 68);
                    button.Click += ClearPinButton_Click;
                }
                else if (buttonTexts[i] == "⌫")
                {
                    button.Click += BackspacePinButton_Click;
                }
                else
                {
                    button.Click += PinDigitButton_Click;
                }

                // Index to cell: i = 10, the zero key, gives row 10 / 3 = 3 and column 10 % 3 = 1,
                // the middle of the bottom row.
                int row = i / 3;
                int col = i % 3;
                pinButtonsPanel.Controls.Add(button, col, row);
            }

            // The grid sits inside pinGroup, which the designer places below the PIN display and
            // above the sign button.
            pinGroup.Controls.Add(pinButtonsPanel);
        }

        /// <summary>
        /// The button's own text is the digit appended; presses beyond six characters are ignored.
        /// </summary>
        private void PinDigitButton_Click(object sender, EventArgs e)
        {
            if (sender is Button button && _currentPin.Length < 6)
            {
                _currentPin += button.Text;
                UpdatePinDisplay();
            }
        }

        private void ClearPinButton_Click(object sender, EventArgs e)
        {
            _currentPin = "";
            UpdatePinDisplay();
        }

        /// <summary>
        /// Removes the last character; on an empty PIN it does nothing and skips the display
        /// update.
        /// </summary>
        private void BackspacePinButton_Click(object sender, EventArgs e)
        {
            if (_currentPin.Length > 0)
            {
                _currentPin = _currentPin.Substring(0, _currentPin.Length - 1);
                UpdatePinDisplay();
            }
        }

        /// <summary>
        /// Walks the panel's controls, so every keypad key is switched together; non-button
        /// children would be skipped.
        /// </summary>
        private void EnablePinButtons(bool enabled)
        {
            foreach (Control control in pinButtonsPanel.Controls)
            {
                if (control is Button button)
                {
                    button.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Shows one dot per digit and keeps the sign button in step with the PIN length and the
        /// downloaded parameters.
        /// </summary>
        private void UpdatePinDisplay()
        {
            pinDisplayLabel.Text = new string('●', _currentPin.Length);

            // Four digits with parameters enables signing; fewer than four disables it; four or
            // more without parameters leaves the button as it was.
            if (Parameter != null && _currentPin.Length >= 4)
            {
                signButton.Enabled = true;
            }
            else if (_currentPin.Length < 4)
            {
                signButton.Enabled = false;
            }
        }

        /// <summary>
        /// Marshals to the UI thread with Invoke, so any thread may call it; the caller waits until
        /// the label is updated.
        /// </summary>
        private void UpdateStatusMessage(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(UpdateStatusMessage), message);
                return;
            }

            statusLabel.Text = message;
        }

        /// <summary>
        /// Green dot for connected, red for not; an empty message selects a default text from the
        /// flag, otherwise the given text is shown as is.
        /// </summary>
        private void UpdateConnectionStatus(bool connected, string message = "")
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool, string>(UpdateConnectionStatus), connected, message);
                return;
            }

            connectionStatusIndicator.ForeColor = connected ? Color.FromArgb(34, 197, 94) : Color.FromArgb(239, 68, 68);
            connectionStatusLabel.Text = string.IsNullOrEmpty(message) ? (connected ? "Bağlı" : "Bağlantı Yok") : message;
        }

        /// <summary>
        /// While downloading, the code box and download picture are disabled and the progress bar
        /// shown; ending clears the status text.
        /// </summary>
        private void SetDownloadState(bool isDownloading)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(SetDownloadState), isDownloading);
                return;
            }

            downloadPicture.Enabled = !isDownloading;
            signProgressBar.Visible = isDownloading;
            digitKeyTextBox.Enabled = !isDownloading;
            // The label is written directly, so this replaces any message set just before by
            // UpdateStatusMessage.
            statusLabel.Text = isDownloading ? "İndiriliyor..." : "";
        }

        /// <summary>
        /// Locks every input during signing and restores them afterwards; signButton_Click calls it
        /// in both the try and the finally.
        /// </summary>
        private void SetSigningState(bool isSigning)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(SetSigningState), isSigning);
                return;
            }

            // The button comes back only while a downloaded request is kept; a finished signing
            // clears it.
            signButton.Enabled = !isSigning && Parameter != null;
            slotComboBox.Enabled = !isSigning;
            digitKeyTextBox.Enabled = !isSigning;
            downloadPicture.Enabled = !isSigning;
            EnablePinButtons(!isSigning);
            signProgressBar.Visible = isSigning;
        }

        /// <summary>
        /// Clears the downloaded parameters and the PIN so the next operation starts with a new
        /// download and an empty keypad.
        /// </summary>
        private void ResetForNextOperation()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(ResetForNextOperation));
                return;
            }

            Parameter = null;
            _currentPin = "";
            UpdatePinDisplay();
            signButton.Enabled = false;
            UpdateStatusMessage("Yeni işlem için hazır");
        }

        /// <summary>
        /// Public message box helper; through Invoke a caller on another thread stays blocked until
        /// the user dismisses the box.
        /// </summary>
        public void ShowNotification(string message, bool isError = false)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, bool>(ShowNotification), message, isError);
                return;
            }

            var icon = isError ? MessageBoxIcon.Error : MessageBoxIcon.Information;
            var title = isError ? "Hata" : "Bildirim";
            MessageBox.Show(message, title, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Rebinds the terminal list; before a manager exists it does nothing, and errors are
        /// reported in the status bar and the log.
        /// </summary>
        public void RefreshTerminals()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(RefreshTerminals));
                return;
            }

            try
            {
                if (SmartCard != null)
                {
                    var currentTerminals = SmartCard.GetTerminals();
                    slotComboBox.DataSource = currentTerminals;
                    UpdateStatusMessage($"Terminaller yenilendi. {currentTerminals.Count} terminal bulundu.");
                }
            }
            catch (Exception ex)
            {
                UpdateStatusMessage($"Terminal yenileme hatası: {ex.Message}");
                Logger.Error($"Terminal yenileme hatası: {ex.Message}", "", "");
            }
        }

        /// <summary>
        /// Updates the indicator with the default text and passes the same flag on to the
        /// controller when there is one.
        /// </summary>
        public void SetWebSocketConnectionStatus(bool connected)
        {
            UpdateConnectionStatus(connected);

            if (_controller != null)
            {
                _controller.SetWebSocketConnectionStatus(connected);
            }
        }

        /// <summary>
        /// Hides the inherited BringToFront with a version that also restores a hidden or minimized
        /// window and activates it.
        /// </summary>
        public new void BringToFront()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(BringToFront));
                return;
            }

            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
            this.Activate();
            // Setting TopMost and clearing it at once raises the window above others without
            // leaving it pinned on top.
            this.TopMost = true;
            this.TopMost = false;
            this.Focus();
        }

        /// <summary>
        /// Closes the form for real; passing true skips the controller's Cleanup, false runs
        /// Cleanup first.
        /// </summary>
        public void SafeClose(bool fromCleanup = false)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => SafeClose(fromCleanup)));
                return;
            }

            try
            {
                if (!fromCleanup)
                {
                    _controller?.Cleanup();
                }
                // The flag must be set before Close, because Close raises FormClosing
                // synchronously and that handler checks it.
                _safeClosing = true;
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error during safe close: {ex.Message}", "", "");
            }
        }

        /// <summary>
        /// Checks parameters, PIN and terminal in that order, each with its own warning, before any
        /// signing work begins.
        /// </summary>
        private async void signButton_Click(object sender, EventArgs e)
        {
            if (Parameter == null)
            {
                MessageBox.Show("İmza parametreleri yüklenmedi. Lütfen önce indirin.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (string.IsNullOrEmpty(_currentPin))
            {
                MessageBox.Show("Lütfen PIN kodunuzu girin.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A terminal has to be selected, which also means InitSmartCardManager has been run
            // for it by the selection handler.
            if (slotComboBox.SelectedIndex < 0)
            {
                MessageBox.Show("Lütfen bir smart card terminali seçin.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                SetSigningState(true);
                UpdateStatusMessage("Belge imzalanıyor...");

                // The engine is chosen by the downloaded parameter type; a null result is turned
                // into an exception that ends in the catch below.
                var signEngine = SignEngineHelper.GetSignEngine(Parameter.Type);
                if (signEngine == null)
                    throw new Exception($"Desteklenmeyen imza türü: {Parameter.Type}");

                // Signing runs synchronously on the UI thread with the PIN as typed and the shared
                // smart card manager.
                var result = signEngine.Sign(Parameter, _currentPin, SmartCard);
                // The serialized result is sent back before its success flag is checked, so a
                // failed signing is reported to the server too, and then shown to the user through
                // the catch.
                await WebSocketHelper.CompleteSignatureAsync(JsonConvert.SerializeObject(result));
                if (!result.Success)
                    throw new Exception(result.Message);

                UpdateStatusMessage("İmza başarıyla tamamlandı!");
                MessageBox.Show("Belge başarıyla imzalandı!", "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Only a successful signing clears the parameters and PIN; after a failure both
                // are kept so the user can retry.
                ResetForNextOperation();
            }
            catch (Exception ex)
            {
                UpdateStatusMessage("İmzalama başarısız");
                Logger.Error($"İmzalama hatası: {ex.Message}", "", "");
                MessageBox.Show($"İmzalama hatası: {ex.Message}", "İmzalama Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after the reset, so the sign button ends up disabled because Parameter is
                // null by then.
                SetSigningState(false);
            }
        }

        /// <summary>
        /// Wired to the download picture's Click; sends the six-character code and leaves the
        /// controls locked until a result arrives.
        /// </summary>
        private async void downloadButton_Click(object sender, EventArgs e)
        {
            string digitKey = digitKeyTextBox.Text.Trim();

            // Only the trimmed length is checked; "12345" or "1234567" is rejected, while six
            // non-digit characters are sent as they are.
            if (digitKey.Length != 6)
            {
                MessageBox.Show("Lütfen 6 haneli bir kod girin.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                SetDownloadState(true);
                UpdateStatusMessage("İmza parametreleri indiriliyor...");

                // On success the download state is not cleared here; CompleteDownload does that
                // when the parameters arrive.
                await WebSocketHelper.GetSignParameterAsync(digitKey);
            }
            catch (Exception ex)
            {
                SetDownloadState(false);
                UpdateStatusMessage("İndirme hatası");
                Logger.Error($"Parametre indirme hatası: {ex.Message}", "", "");
                MessageBox.Show($"Parametre indirme hatası: {ex.Message}", "İndirme Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the chosen terminal by its list index; errors, including the inner exception, are
        /// logged and shown.
        /// </summary>
        private void slotComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (slotComboBox.SelectedItem != null && SmartCard != null)
            {
                try
                {
                    SmartCard.InitSmartCardManager(slotComboBox.SelectedIndex);
                    UpdateStatusMessage($"Terminal seçildi: {slotComboBox.SelectedItem}");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Terminal seçme hatası: {ex.Message} {ex.InnerException}", "", "");
                    MessageBox.Show($"Terminal seçme hatası: {ex.Message} {ex.InnerException}", "Terminal Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Decides whether a close really closes the form or only hides it to the tray.
        /// </summary>
        private void Dashboard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // SafeClose closes the form for real; Close reports that as UserClosing too.
            if (_safeClosing)
                return;
            // Any Dashboard other than the first open one only hides when a controller exists,
            // whatever the close reason.
            if (_controller != null && !IsStandaloneMode())
            {

                e.Cancel = true;
                this.Hide();
                this.ShowInTaskbar = false;
                return;
            }
            // For the first Dashboard, only a user close, such as the title bar button, is turned
            // into a hide; other close reasons go through.
            if (e.CloseReason == CloseReason.UserClosing  )
            {
                e.Cancel = true;
                this.Hide();
                this.ShowInTaskbar = false;                
            }
        }



        /// <summary>
        /// Opening the log tab reloads logs and opening the sign tab reloads the signed file list;
        /// the check uses tab names.
        /// </summary>
        private void mainTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mainTabControl.SelectedTab.Name == "LogPage")
            {
                RefreshLogs(sender, e);
            }

            if (mainTabControl.SelectedTab.Name == "SignPage")
            {
                LoadSignedFiles();
            }
        }


        /// <summary>
        /// Opens the Logs folder beside the executable in Explorer, or shows a message if the
        /// folder does not exist.
        /// </summary>
        private void openLogsFolder_Click(object sender, EventArgs e)
        {
            var logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

            if (Directory.Exists(logFolder))
            {
                Process.Start("explorer.exe", logFolder);
            }
            else
            {
                MessageBox.Show("Kayıt defteri klasörü bulunamadı.");
            }
        }


        /// <summary>
        /// Owner-draws each tab: white background with a blue text colour and underline for the
        /// selected tab, grey-blue on light grey otherwise.
        /// </summary>
        private void mainTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            Rectangle tabRect = tabControl.GetTabRect(e.Index);

            Color tabTextColor = Color.FromArgb(100, 116, 139);
            Color tabBackgroundColor = Color.FromArgb(59, 130, 246);
            Color inactiveTabBackgroundColor = Color.FromArgb(241, 245, 249);
            Color activeTabBackgroundColor = Color.White;

            Color textColor = e.Index == tabControl.SelectedIndex ? tabBackgroundColor : tabTextColor;

            using (SolidBrush brush = new SolidBrush(e.Index == tabControl.SelectedIndex ? activeTabBackgroundColor : inactiveTabBackgroundColor))
            {
                e.Graphics.FillRectangle(brush, tabRect);
            }

            if (e.Index == tabControl.SelectedIndex)
            {
                using (Pen pen = new Pen(Color.FromArgb(59, 130, 246), 2))
                {
                    // A 2-pixel line along the bottom edge marks the selected tab.
                    e.Graphics.DrawLine(pen, tabRect.Left, tabRect.Bottom - 1, tabRect.Right, tabRect.Bottom - 1);
                }
            }

            using (SolidBrush textBrush = new SolidBrush(textColor))
            {
                StringFormat stringFormat = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };

                e.Graphics.DrawString(tabControl.TabPages[e.Index].Text, tabControl.Font, textBrush, tabRect, stringFormat);
            }
        }

        /// <summary>
        /// Opens the details of the selected entry and logs the selection at debug level; items are
        /// the LogEntry objects added by RefreshLogs.
        /// </summary>
        private void logListBox_DoubleClick(object sender, EventArgs e)
        {

            if (logListBox.SelectedIndex >= 0)
            {
                LogEntry entry = (LogEntry)logListBox.SelectedItem;
                ShowLogDetails(entry);
                Logger.Debug(
                            $"Selected log at index {logListBox.SelectedIndex}: {entry}"
                            , "", "");
            }
            else
            {
                MessageBox.Show("Günlük kaydı seçilmedi.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Hover and leave swap the download image and its background so the picture behaves like a
        /// button.
        /// </summary>
        private void downloadPicture_MouseHover(object sender, EventArgs e)
        {
            downloadPicture.Image = global::QuasaNo.ClientApp.Properties.Resources.download_hover;
            downloadPicture.BackColor = Color.FromArgb(241, 245, 249);
        }

        private void downloadPicture_MouseLeave(object sender, EventArgs e)
        {
            downloadPicture.Image = global::QuasaNo.ClientApp.Properties.Resources.download;
            downloadPicture.BackColor = Color.FromArgb(248, 250, 252);
        }

        /// <summary>
        /// Lists the Signed folder newest first; any error, such as a missing folder, is only
        /// logged and leaves the list empty.
        /// </summary>
        private void LoadSignedFiles()
        {
            try
            {
                signedFilesListBox.Items.Clear();
                DirectoryInfo directory = new DirectoryInfo(signedFilesPath);
                foreach (FileInfo file in directory.GetFiles().OrderByDescending(f => f.CreationTime))
                {
                    // The date format contains no " - ", so the first " - " in the entry is always
                    // the separator added here.
                    string entry = $"{file.CreationTime:yyyy/MM/dd HH:mm} - {file.Name}";
                    signedFilesListBox.Items.Add(entry);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading files: " + ex.Message, "", "");
            }
        }

        private void signedFilesListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (signedFilesListBox.SelectedItem != null)
            {
                try
                {
                    string selectedItem = signedFilesListBox.SelectedItem.ToString();
                    // Entries use the "date - name" format built in LoadSignedFiles. Everything after
                    // the first " - " is the file name inside the Signed folder.
                    string[] parts = selectedItem.Split(new[] { " - " }, 2, StringSplitOptions.None);

                    if (parts.Length >= 2)
                    {
                        // With the two-part split, an entry for "report - final.pdf" yields that
                        // whole name, because later " - " sequences stay in the second part.
                        string fileName = parts[parts.Length - 1];
                        string sourceFilePath = Path.Combine(signedFilesPath, fileName);
                        if (File.Exists(sourceFilePath))
                        {
                            DownloadFile(sourceFilePath, fileName);

                        }
                        else
                        {
                            Logger.Error("Dosya bulunamadı!", "", "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error downloading file: " + ex.Message, "", "");
                }
            }
        }

        /// <summary>
        /// Lets the user copy a signed file elsewhere; cancelling the dialog copies nothing, and
        /// errors are only logged.
        /// </summary>
        private void DownloadFile(string sourceFilePath, string fileName)
        {
            try
            {

                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.FileName = fileName;
                    saveFileDialog.Filter = "Tüm Dosyalar (*.*)|*.*";
                    saveFileDialog.Title = "Dosyayı Farklı Kaydet";

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The save dialog already asks before replacing an existing file, so
                        // overwriting here matches the user's answer.
                        File.Copy(sourceFilePath, saveFileDialog.FileName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error saving file: " + ex.Message, "", "");
            }
        }

        /// <summary>
        /// Connects when not connected and shows the result in serverConnectionLabel; when already
        /// connected it only confirms.
        /// </summary>
        private async void connectServerButton_Click(object sender, EventArgs e)
        {
            serverConnectionLabel.Text = "Bağlanıyor.";
            serverConnectionLabel.ForeColor = Color.DarkRed;
            if (!WebSocketHelper.IsConnected)
            {
                UpdateStatusMessage("Servise bağlanılıyor...");
            
                try
                {
                    await WebSocketHelper.ConnectAsync(AppSettings.CurrentSettings.WebSocketUrl, this);
                }
                catch (Exception)
                {
                    // The helper has logged the failure; it is shown below as a failed connect.
                }
                if (WebSocketHelper.IsConnected)
                {
                    serverConnectionLabel.Text = "Var";
                    serverConnectionLabel.ForeColor = Color.DarkGreen;
                    MessageBox.Show("Bağlantı başarıyla oluşturuldu", "Bağlantı Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                else
                {
                    serverConnectionLabel.Text = "Yok";
                    serverConnectionLabel.ForeColor = Color.DarkRed;
                    MessageBox.Show("Bağlantı oluşturulamadı", "Bağlantı Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
            else
            {
                serverConnectionLabel.Text = "Var";
                serverConnectionLabel.ForeColor = Color.DarkGreen;
                MessageBox.Show("Zaten bağlantı mevcut", "Bağlantı Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// A false result means no update was found; a true result shows nothing here, and errors
        /// are shown in a message box.
        /// </summary>
        private async void updateButton_Click(object sender, EventArgs e)
        {
            try
            {
                var result = await _enhancedUpdater.CheckForUpdatesAsync();
                if (!result)
                {
                    MessageBox.Show("Uygulamanız güncel. En güncel versiyonu kullanıyorsunuz.",
                        "Güncelleme Kontrol",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show($"Güncelleme kontrolü sırasında hata oluştu: {ex.Message}",
                    "Güncelleme Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same selection and binding as CompleteVersionControl, but it reports the count in a
        /// message box instead of the status bar.
        /// </summary>
        private void refreshSmartCardButton_Click(object sender, EventArgs e)
        {
            if (_controller?.SmartCardManager != null)
            {
                SmartCard = _controller.SmartCardManager;
            }
            else
            {
                SmartCard = new SmartCardManager();
            }

            var terminals = SmartCard.GetTerminals();
            slotComboBox.DataSource = terminals;

            if (terminals.Count > 0)
            {
                slotComboBox.SelectedIndex = 0;
                smartCardLabel.Text = terminals.Count.ToString() + " adet";
                MessageBox.Show(terminals.Count.ToString() + " adet akıllı kart bulundu.", "Terminal Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            else
            {
                smartCardLabel.Text = "Kart yok";
                MessageBox.Show("Hiçbir akıllı kart bulunamadı", "Terminal Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Requests the root certificate version again, but only when the socket is connected;
        /// otherwise it marks the label as failed.
        /// </summary>
        private async void updateCertificateButton_Click(object sender, EventArgs e)
        {
            if (WebSocketHelper.IsConnected)
            {
                UpdateConnectionStatus(true, "Bağlı");
                // The label shows the current-version text before the request; the catch
                // overwrites it if the request throws.
                certificateLabelButton.Text = "Güncel";
                certificateLabelButton.ForeColor = Color.DarkGreen;
                UpdateStatusMessage("Sertifika bilgileri alınıyor...");
                // The helper clears the flag when its version handler reads it, so it can tell a
                // button press from the automatic request made at startup.
                WebSocketHelper.manualTrigger = true;
                try
                {
                    await WebSocketHelper.GetRootCertificateVersionAsync();
                }
                catch (Exception ex)
                {
                    WebSocketHelper.manualTrigger = false;
                    certificateLabelButton.Text = "Alınamadı";
                    certificateLabelButton.ForeColor = Color.DarkRed;
                    MessageBox.Show($"Sertifikalar alınamadı: {ex.Message}", "Sertifika Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                MessageBox.Show("Sertifikalar başarıyla alındı", "Sertifika Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Information);
                

            }
            else
            {
                certificateLabelButton.Text = "Alınamadı";
                certificateLabelButton.ForeColor = Color.DarkRed;
                UpdateConnectionStatus(false, "Bağlantı Hatası");
                MessageBox.Show("Bağlantı oluşturulamadı. Lütfen bağlantınızı kontrol edip tekrar deneyin", "Sertifika Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts the service's WebSocket server with the flag set to true; nothing on the form is
        /// updated afterwards.
        /// </summary>
        private async void connectAppButton_Click(object sender, EventArgs e)
        {
           await _eSignerService.WebSocketServer.StartAsync(true);
            
        }

        /// <summary>
        /// Runs once the close went through: releases the updater, tray icon and menu, then stops
        /// and shuts down the service.
        /// </summary>
        private void Dashboard_FormClosed(object sender, FormClosedEventArgs e)
        {
            _enhancedUpdater?.Dispose();
            trayIcon?.Dispose();
            trayMenu?.Dispose();
            if (_eSignerService != null)
            {
                _eSignerService.Stop();
                _eSignerService.Shutdown();
            }
        }

        /// <summary>
        /// Index 0 adds the start-with-Windows entry and any other index removes it; the message
        /// box appears either way.
        /// </summary>
        private void startOptionCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (startOptionCombobox.SelectedIndex == 0)
            {
                AddToStartup();
            }
            else
            {
                RemoveFromStartup();
            }

            MessageBox.Show("Seçilen tercih kaydedildi", "Uygulama Başlangıç", MessageBoxButtons.OK, MessageBoxIcon.Information);

        }

       /// <summary>
       /// Downloads the license file when connected; licenseFileLabel gets the same text on both
       /// branches and only its colour differs.
       /// </summary>
       private async void UpdateLicenseButton_Click(object sender, EventArgs e)
        {   
            if (WebSocketHelper.IsConnected)
            {
                licenseFileLabel.Text = "V.2";
                licenseFileLabel.ForeColor = Color.DarkGreen;

                await WebSocketHelper.DownloadLicenseFileOnlyAsync();

                MessageBox.Show("Lisans başarıyla alındı", "Lisans Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                licenseFileLabel.Text = "V.2";
                licenseFileLabel.ForeColor = Color.DarkRed;
                MessageBox.Show("Lisans Alınamadı. Lütfen bağlantınızı kontrol edip tekrar deneyin", "Lisans Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes a value under the current user's Run key so Windows starts the app at logon.
        /// </summary>
        private void AddToStartup()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            string appPath = Application.ExecutablePath;
            string workDir = Path.GetDirectoryName(appPath);
            // The command line quotes the executable path and passes its folder after --workdir,
            // so paths with spaces stay whole.
            rk.SetValue("QuasaNo.ClientApp", $"\"{appPath}\" --workdir \"{workDir}\"");
            rk.Close();
        }

        private void RemoveFromStartup()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            // With throwOnMissingValue false, removing an entry that is not there is not an error.
            rk.DeleteValue("QuasaNo.ClientApp", false);
            rk.Close();
        }

        /// <summary>
        /// Releases the tray icon, its menu and the updater before the base form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                trayIcon?.Dispose();
                trayMenu?.Dispose();
                _enhancedUpdater?.Dispose();
            }
            base.Dispose(disposing);
        }


    }
}
