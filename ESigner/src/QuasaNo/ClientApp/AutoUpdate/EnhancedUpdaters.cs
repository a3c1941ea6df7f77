/*
 * Shows an available update package in a WinForms dialog (version, release notes and file list),
 * starts its download through a shared updater, and reflects that updater's progress, completion
 * and error events in the controls. UpdateManager creates the updater, and when the updater
 * reports a package it opens the dialog modally. Updater events may arrive off the UI thread, so
 * the dialog marshals them before touching controls and unsubscribes when it closes. The dialog's
 * buttons are disabled while an update runs, enabled again on every failure path, and left
 * disabled after a successful completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QuasaNo.ClientApp.AutoUpdate
{
    /// <summary>
    /// Each dialog is bound to one package and one updater for its whole lifetime.
    /// </summary>
    public class EnhancedUpdateDialog : Form
    {
        private UpdatePackage _updatePackage;
        private EnhancedAutoUpdater _updater;
        private ProgressBar _progressBar;
        private Label _statusLabel;
        private Button _downloadButton;
        private Button _cancelButton;
        private Button _installButton;
        private TextBox _releaseNotesTextBox;
        private ListView _fileListView;
        /// <summary>
        /// Set only from the awaited result in DownloadAndInstallUpdate and read right after, so it
        /// reflects the latest attempt.
        /// </summary>
        private bool _downloadCompleted = false;

        public EnhancedUpdateDialog(UpdatePackage updatePackage, EnhancedAutoUpdater updater)
        {
            _updatePackage = updatePackage;
            _updater = updater;
            // Must run before SetupEventHandlers and PopulateFileList, because both dereference
            // controls created here and would otherwise hit null fields.
            InitializeComponent();
            SetupEventHandlers();
            PopulateFileList();
        }

        /// <summary>
        /// Controls sit at fixed pixel positions in a 600x500 non-resizable dialog. The progress
        /// bar starts hidden and is shown by DownloadAndInstallUpdate. Assigning CancelButton makes
        /// Escape press the cancel button, whose DialogResult closes the modal dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(600, 500);
            this.Text = "Güncelleme Mevcut";
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // Version Label
            var versionLabel = new Label
            {
                Text = $"Sürüm {_updatePackage.Version} güncellemesi mevcut!",
                Font = new System.Drawing.Font("Microsoft Sans Serif", 12, System.Drawing.FontStyle.Bold),
                Location = new System.Drawing.Point(20, 20),
                Size = new System.Drawing.Size(550, 25),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            // Release Notes
            var notesLabel = new Label
            {
                Text = "Sürüm Notları:",
                Location = new System.Drawing.Point(20, 60),
                Size = new System.Drawing.Size(100, 20)
            };

            _releaseNotesTextBox = new TextBox
            {
                Text = _updatePackage.ReleaseNotes ?? "Sürüm notu mevcut değil.",
                Multiline = true,
                ReadOnly = true,
                Location = new System.Drawing.Point(20, 85),
                Size = new System.Drawing.Size(550, 100),
                ScrollBars = ScrollBars.Vertical
            };

            // File List Label
            var filesLabel = new Label
            {
                Text = "Güncellenecek dosyalar:",
                Location = new System.Drawing.Point(20, 195),
                Size = new System.Drawing.Size(150, 20)
            };

            // File List
            _fileListView = new ListView
            {
                Location = new System.Drawing.Point(20, 220),
                Size = new System.Drawing.Size(550, 120),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            _fileListView.Columns.Add("Dosya Adı", 200);
            _fileListView.Columns.Add("Tür", 100);
            _fileListView.Columns.Add("Boyut", 80);
            _fileListView.Columns.Add("Gerekli", 80);

            // Progress Bar
            _progressBar = new ProgressBar
            {
                Location = new System.Drawing.Point(20, 350),
                Size = new System.Drawing.Size(550, 25),
                Visible = false
            };

            // Status Label
            _statusLabel = new Label
            {
                Text = "Güncelleme paketi indirmeye hazır",
                Location = new System.Drawing.Point(20, 385),
                Size = new System.Drawing.Size(550, 20),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            // Buttons
            _downloadButton = new Button
            {
                Text = "Güncellemeyi İndir ve Yükle",
                Location = new System.Drawing.Point(20, 420),
                Size = new System.Drawing.Size(150, 30)
            };

            _installButton = new Button
            {
                Text = "Test File Operations",
                Location = new System.Drawing.Point(180, 420),
                Size = new System.Drawing.Size(150, 30),
                Enabled = true
            };

            _cancelButton = new Button
            {
                Text = "İptal",
                Location = new System.Drawing.Point(450, 420),
                Size = new System.Drawing.Size(120, 30),
                DialogResult = DialogResult.Cancel
            };

            // Add controls
            this.Controls.AddRange(new Control[]
            {
                versionLabel,
                notesLabel,
                _releaseNotesTextBox,
                filesLabel,
                _fileListView,
                _progressBar,
                _statusLabel,
                _downloadButton,
                _installButton,
                _cancelButton
            });

            this.CancelButton = _cancelButton;
        }

        /// <summary>
        /// Adds one row per package file, with subitems in the same order as the four columns added
        /// in InitializeComponent. An empty Files collection leaves the list empty.
        /// </summary>
        private void PopulateFileList()
        {
            foreach (var file in _updatePackage.Files)
            {
                var item = new ListViewItem(file.FileName);
                item.SubItems.Add(file.Type);
                item.SubItems.Add(FormatFileSize(file.FileSize));
                item.SubItems.Add(file.IsRequired ? "Evet" : "Hayır");
                _fileListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Scales by 1024 while the rounded quotient is at least 1, so values from 512 up are
        /// promoted; e.g. 1536 bytes gives 1.5 KB, and 600 bytes gives 0.6 KB.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            // Decimal keeps the repeated division exact enough for one displayed fraction digit.
            decimal size = bytes;

            // Sizes of a terabyte or more would push order past the last unit and index outside
            // the array.
            while (Math.Round(size / 1024) >= 1)
            {
                size /= 1024;
                order++;
            }

            // The n1 format uses the current culture, so group and decimal separators follow the
            // user's locale.
            return $"{size:n1} {sizes[order]}";
        }

        /// <summary>
        /// Updater events may fire on a worker thread, so each handler marshals to the UI thread
        /// with BeginInvoke before touching controls.
        /// </summary>
        private void SetupEventHandlers()
        {
            // Async lambda on an event handler: exceptions are caught inside
            // DownloadAndInstallUpdate, since an escaping one would reach the message loop.
            _downloadButton.Click += async (s, e) => await DownloadAndInstallUpdate();
            // Runs the updater's test routine synchronously on the UI thread. Its details go to
            // console output, not to this dialog.
            _installButton.Click += (s, e) => TestFileOperations();
            // The else branch covers events raised on the UI thread itself, where the controls can
            // be updated directly.
            EventHandler<ProgressEventArgs> progress = (s, e) =>
            {
                try
                {
                    // BeginInvoke throws if the form handle is gone, for example after the dialog
                    // closed; the outer catch swallows that case.
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // Clamped because a ProgressBar throws when Value exceeds its
                                // Maximum of 100.
                                _progressBar.Value = Math.Min(e.ProgressPercentage, 100);
                                // Example: 50 percent with 524288 of 1048576 bytes shows "%50
                                // (512.0 KB / 1.0 MB)". Math.Round on a decimal rounds the 0.5
                                // step to even, so 512 KB stays in KB.
                                _statusLabel.Text = $"İndiriliyor... %{e.ProgressPercentage} ({FormatFileSize(e.BytesReceived)} / {FormatFileSize(e.TotalBytes)})";
                            }
                            catch (Exception)
                            {
                                // Ignore UI update errors
                            }
                        }));
                    }
                    else
                    {
                        _progressBar.Value = Math.Min(e.ProgressPercentage, 100);
                        _statusLabel.Text = $"İndiriliyor... %{e.ProgressPercentage} ({FormatFileSize(e.BytesReceived)} / {FormatFileSize(e.TotalBytes)})";
                    }
                }
                catch (Exception)
                {
                    // Ignore UI update errors
                }
            };

            // BeginInvoke posts the work without waiting, so the raising thread is not blocked
            // while HandleUpdateCompleted shows message boxes.
            EventHandler<UpdateCompletedEventArgs> completed = (s, e) =>
            {
                try
                {
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new Action(() => HandleUpdateCompleted(e)));
                    }
                    else
                    {
                        HandleUpdateCompleted(e);
                    }
                }
                catch (Exception)
                {
                    // Ignore completion handling errors
                }
            };

            EventHandler<UpdateErrorEventArgs> error = (s, e) =>
            {
                try
                {
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new Action(() => HandleUpdateError(e)));
                    }
                    else
                    {
                        HandleUpdateError(e);
                    }
                }
                catch (Exception)
                {
                    // Ignore error handling errors
                }
            };

            // The updater is shared by every dialog, so a closed dialog stops listening to it.
            _updater.DownloadProgress += progress;
            _updater.UpdateCompleted += completed;
            _updater.UpdateError += error;
            // The handlers are kept in locals so these exact delegate instances can be removed.
            // Lambdas written inline with -= would be new instances and would leave the originals
            // subscribed.
            FormClosed += (s, e) =>
            {
                _updater.DownloadProgress -= progress;
                _updater.UpdateCompleted -= completed;
                _updater.UpdateError -= error;
            };
        }

        private void TestFileOperations()
        {
            // Exceptions from the test are shown in a message box instead of escaping the click
            // handler.
            try
            {
                _updater.TestFileOperations();
                MessageBox.Show("Dosya işlemleri testi tamamlandı. Detaylar için konsol çıktısını kontrol edin.", 
                    "Test Tamamlandı", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Test başarısız: {ex.Message}", 
                    "Test Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Buttons are disabled first so a second update cannot start while
        /// the result message box is open; they are enabled again only on failure.
        /// </summary>
        private void HandleUpdateCompleted(UpdateCompletedEventArgs e)
        {
            // The outer catch also swallows failures from the message boxes themselves, so a
            // completion event never throws back into the UI loop.
            try
            {
                _progressBar.Visible = false;
                _statusLabel.Text = e.Message;
                _downloadButton.Enabled = false;
                _installButton.Enabled = false;
                
                if (e.Success)
                {
                    if (e.NeedsRestart)
                    {
                        var result = MessageBox.Show(
                            "Güncelleme tamamlandı! Bazı bileşenler uygulama yeniden başlatılmasını gerektiriyor. Şimdi yeniden başlatılsın mı?",
                            "Yeniden Başlatma Gerekli",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Information);

                        if (result == DialogResult.Yes)
                        {
                            // Restart work is handed to the updater before Application.Exit,
                            // because exiting ends the message loop and this dialog.
                            try
                            {
                                // If this throws, the method returns without exiting. The dialog
                                // stays open with both buttons still disabled.
                                _updater.ExecuteUpdateOnRestart();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show($"Yeniden başlatma başlatılamadı: {ex.Message}", "Güncelleme Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            Application.Exit();
                        }
                        else
                        {
                            // Declining the restart still closes with OK, so the ShowDialog caller
                            // sees success without any restart having been scheduled.
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Güncelleme başarıyla tamamlandı!", 
                            "Güncelleme Tamamlandı", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
                else
                {
                    MessageBox.Show($"Güncelleme başarısız: {e.Message}", 
                        "Güncelleme Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _downloadButton.Enabled = true;
                    _installButton.Enabled = true;
                }
            }
            catch (Exception)
            {
                // Ignore completion handling errors
            }
        }

        /// <summary>
        /// Restores the same idle state as the failure branches of DownloadAndInstallUpdate, apart
        /// from the status text wording.
        /// </summary>
        private void HandleUpdateError(UpdateErrorEventArgs e)
        {
            try
            {
                MessageBox.Show($"Güncelleme Hatası: {e.ErrorMessage}", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "Güncelleme başarısız.";
                _downloadButton.Enabled = true;
                _installButton.Enabled = true;
                _progressBar.Visible = false;
            }
            catch (Exception)
            {
                // Ignore error handling errors
            }
        }

        /// <summary>
        /// A false result and a thrown exception both restore the idle UI state, so the user can
        /// retry the download.
        /// </summary>
        private async Task DownloadAndInstallUpdate()
        {
            // This method starts from a UI click, and the WinForms synchronization context resumes
            // the code after the await on the UI thread. That is why controls are touched here
            // without BeginInvoke.
            try
            {
                _downloadButton.Enabled = false;
                _installButton.Enabled = false;
                _progressBar.Visible = true;
                // Resetting to 0 keeps a retry from starting at the previous attempt's value.
                _progressBar.Value = 0;
                _statusLabel.Text = "İndirme ve yükleme başlatılıyor...";

                // Completion and error events may also fire during this call, so failure can be
                // reported both here and by HandleUpdateError.
                _downloadCompleted = await _updater.DownloadAndApplyUpdateAsync(_updatePackage);

                if (!_downloadCompleted)
                {
                    _statusLabel.Text = "Güncelleme başarısız.";
                    _downloadButton.Enabled = true;
                    _installButton.Enabled = true;
                    _progressBar.Visible = false;
                    MessageBox.Show("Güncelleme başarısız oldu.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _statusLabel.Text = "Güncelleme başarısız.";
                _downloadButton.Enabled = true;
                _installButton.Enabled = true;
                _progressBar.Visible = false;
                MessageBox.Show($"Güncelleme hatası: {ex.Message}", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Owns the updater, subscribes to its availability and error events, and disposes it in
    /// Dispose.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// Created once in the constructor and shared with every dialog this manager opens.
        /// </summary>
        private EnhancedAutoUpdater _updater;
        /// <summary>
        /// Kept only to construct the updater. Changing it later has no effect on the existing
        /// instance.
        /// </summary>
        private string _updateServerUrl;

        public UpdateManager(string updateServerUrl)
        {
            _updateServerUrl = updateServerUrl;
            InitializeUpdater();
        }

        private void InitializeUpdater()
        {
            _updater = new EnhancedAutoUpdater(_updateServerUrl, "QuasaNo");
            _updater.UpdateAvailable += OnUpdateAvailable;
            // These subscriptions last as long as the manager. Each dialog adds and removes its
            // own handlers separately.
            _updater.UpdateError += OnUpdateError;
        }

        /// <summary>
        /// Exceptions thrown by the check are reported here. Failures the updater raises through
        /// UpdateError go to OnUpdateError instead.
        /// </summary>
        public async Task CheckForUpdatesAsync()
        {
            try
            {
                await _updater.CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Güncelleme kontrolü başarısız: {ex.Message}", 
                    "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the dialog modally inside the event, so the raising code waits until the user
        /// closes it.
        /// </summary>
        private void OnUpdateAvailable(object? sender, UpdatePackageEventArgs e)
        {
            try
            {
                var dialog = new EnhancedUpdateDialog(e.UpdatePackage, _updater);
                // Opened without an owner window, so CenterParent has no parent to center on.
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Güncelleme dialogu gösterilemedi: {ex.Message}", 
                    "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The dialog also subscribes to UpdateError, so an error while it is open shows two
        /// message boxes.
        /// </summary>
        private void OnUpdateError(object? sender, UpdateErrorEventArgs e)
        {
            MessageBox.Show($"Güncelleme Hatası: {e.ErrorMessage}", 
                "Güncelleme Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void Dispose()
        {
            // Dialogs opened by this manager hold the same updater, so disposing while one is open
            // leaves it using a disposed instance.
            _updater?.Dispose();
        }
    }
}
