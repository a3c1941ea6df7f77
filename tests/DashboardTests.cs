/*
 * Drives the dashboard form through its private controls, found by field name with
 * AppFixture.Field, and checks what a user would see. Every read or change of a control runs on
 * the UI thread through _app.Ui. Message boxes are read from the fixture's queue through _app.Box,
 * which also drops boxes that do not match. The tests share one running client, so each leaves
 * settings and registry values as it found them or uses unique marks to pick out its own data.
 */
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.Helpers;
using ESigner.ClientApp.Log;
using Microsoft.Win32;
using Xunit;

namespace ESigner.Tests
{
    [Collection("app")]
    public class DashboardTests
    {
        private readonly AppFixture _app;

        public DashboardTests(AppFixture app) => _app = app;

        private T Control<T>(string name) => AppFixture.Field<T>(_app.Dashboard, name);

        /// <summary>
        /// Selecting index 0 first guarantees a real change of tab even when the wanted tab is
        /// already shown, so that tab's selection handlers run.
        /// </summary>
        private void Tab(string name) => _app.Ui(() =>
        {
            var tabs = Control<TabControl>("mainTabControl");
            tabs.SelectedIndex = 0;
            tabs.SelectedTab = tabs.TabPages[name];
        });

        [Fact]
        public void PinPadTakesSixDigitsAndTurnsTheSignButtonOnAtFour()
        {
            // CompleteDownload is called directly with a successful result, so the PIN pad can be
            // tested without going through the hub.
            _app.Ui(() => _app.Dashboard.CompleteDownload(new FunctionResultWithData<SignParameter>
            {
                Success = true, Message = "yüklendi", Data = new SignParameter { DigitKey = "PIN001" }
            }));
            Assert.NotNull(_app.Box("yüklendi"));
            Tab("SignPage");
            var sign = Control<Button>("signButton");
            var display = Control<Label>("pinDisplayLabel");

            // EnterPin presses C first. With three digits the button stays off; with seven presses
            // only six dots show, so the pad stops at six digits, and from four digits on signing
            // is enabled.
            Gui.EnterPin(_app, "123");
            Assert.False(_app.Ui(() => sign.Enabled));
            Gui.EnterPin(_app, "1234567");
            Assert.Equal("●●●●●●", _app.Ui(() => display.Text));
            Assert.True(_app.Ui(() => sign.Enabled));

            // The backspace button removes one digit, turning six dots into five.
            _app.Ui(() => Control<TableLayoutPanel>("pinButtonsPanel").Controls.Cast<Button>().Single(b => b.Text == "⌫").PerformClick());
            Assert.Equal("●●●●●", _app.Ui(() => display.Text));
            // An empty PIN presses only C, which clears the display and disables signing again.
            Gui.EnterPin(_app, "");
            Assert.Equal("", _app.Ui(() => display.Text));
            Assert.False(_app.Ui(() => sign.Enabled));
        }

        [Fact]
        public void LogsTabListsLogsAndFilesKeepWarningsAndWorse()
        {
            // A unique mark picks out this test's entries from everything else in the shared log.
            var mark = Guid.NewGuid().ToString("N");
            Logger.Info("info " + mark);
            Logger.Warning("warning " + mark);

            Tab("LogPage");
            // Both levels show up in the list, but only the warning may reach the daily file.
            Assert.Equal(2, _app.Ui(() => Control<ListBox>("logListBox").Items.Cast<LogEntry>().Count(e => e.Message.EndsWith(mark))));
            _app.Click("refreshLogsButton");
            Assert.NotNull(_app.Box("Loglar başarıyla yenilendi!"));

            // The file name uses today's local date. The wait allows for entries that are written
            // to the file asynchronously.
            var logFile = Path.Combine(World.AppFolder, "Logs", $"log_{DateTime.Now:yyyy-MM-dd}.txt");
            AppFixture.Wait(() => File.Exists(logFile) && File.ReadAllText(logFile).Contains("warning " + mark), 10);
            Assert.DoesNotContain("info " + mark, File.ReadAllText(logFile));

            // Warnings logged at once each get their line.
            for (int i = 0; i < 50; i++)
                Logger.Warning("burst " + mark);
            // Fifty warnings logged back to back must produce fifty separate lines in today's
            // file, with none lost or merged.
            AppFixture.Wait(() => LogManager.Instance.ReadLogFileAsync(DateTime.Now).Result.Count(line => line.Contains("burst " + mark)) == 50, 10);
        }

        [Fact]
        public void OpenLogsFolderRunsTheFileManager()
        {
            // The test expects the started file manager to write "explorer.exe: " and its argument
            // into the file named by EXPLORER_LOG.
            var log = Path.Combine(Path.GetTempPath(), $"explorer-{Guid.NewGuid():N}.log");
            Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
            // The Logs folder is created so that it exists when the dashboard opens it.
            Directory.CreateDirectory(Path.Combine(World.AppFolder, "Logs"));

            _app.Click("openLogsFolder");

            AppFixture.Wait(() => File.Exists(log) && File.ReadAllText(log).Contains("explorer.exe: " + Path.Combine(World.AppFolder, "Logs")), 10);
        }

        [Fact]
        public void SignTabListsSignedFilesNewestFirst()
        {
            var signed = Path.Combine(World.AppFolder, "Signed");
            Directory.CreateDirectory(signed);
            File.WriteAllText(Path.Combine(signed, "older.p7s"), "1");
            // Creation times one and two years ahead put both files above any real signed file, so
            // a newest-first list shows them in the first two places.
            File.SetCreationTime(Path.Combine(signed, "older.p7s"), DateTime.Now.AddYears(1));
            File.WriteAllText(Path.Combine(signed, "newest.p7s"), "2");
            File.SetCreationTime(Path.Combine(signed, "newest.p7s"), DateTime.Now.AddYears(2));

            Tab("SignPage");

            var items = _app.Ui(() => Control<ListBox>("signedFilesListBox").Items.Cast<object>().Select(i => i.ToString()).ToList());
            // Each item ends in " - " and the file name; the text in front of that is not checked.
            Assert.EndsWith(" - newest.p7s", items[0]);
            Assert.EndsWith(" - older.p7s", items[1]);
        }

        [Fact]
        public void StartWithTheSystemWritesAndRemovesTheRunValue()
        {
            var options = Control<ComboBox>("startOptionCombobox");
            using var run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");

            // Index 0 writes a Run value for the current user whose command line includes
            // --workdir. Index 1 removes that value, so GetValue returns null.
            _app.Ui(() => options.SelectedIndex = 0);
            Assert.NotNull(_app.Box("Seçilen tercih kaydedildi"));
            Assert.Contains("--workdir", (string)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("QuasaNo.ClientApp"));

            _app.Ui(() => options.SelectedIndex = 1);
            Assert.NotNull(_app.Box("Seçilen tercih kaydedildi"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("QuasaNo.ClientApp"));
        }

        [Fact]
        public void TrayMenuHidesAndShowsTheWindow()
        {
            var menu = Control<ContextMenuStrip>("trayMenu").Items.Cast<ToolStripItem>().ToList();
            Assert.True(_app.Ui(() => Control<NotifyIcon>("trayIcon").Visible));

            // Gizle hides the dashboard and Göster shows it again. Both are reached through the
            // tray menu's items.
            _app.Ui(() => menu.Single(i => i.Text == "Gizle").PerformClick());
            Assert.False(_app.Ui(() => _app.Dashboard.Visible));

            _app.Ui(() => menu.Single(i => i.Text == "Göster").PerformClick());
            Assert.True(_app.Ui(() => _app.Dashboard.Visible));

            // Under Mono, hiding and showing the window raises Load again: its version check two
            // seconds later opens the first reader again, and its update check follows five seconds
            // after that. The test lets them pass, as the fixture does at start, so that they do not
            // reach into the next test.
            Thread.Sleep(10000);
        }

        [Fact]
        public void AboutTabShowsVersionsAndTheAboutText()
        {
            // Both labels carry the test build's version, 1.0.0.0.
            Assert.Equal("1.0.0.0", _app.Ui(() => Control<Label>("applicationVersionLabel").Text));
            Assert.Equal("PD Signer Client v1.0.0.0", _app.Ui(() => Control<Label>("aboutUsVersionLabel").Text));
            Assert.Contains("CAdES, PAdES ve XAdES", _app.Ui(() => Control<Label>("aboutUsLabel").Text));
        }

        [Fact]
        public void ConnectAppButtonSaysTheLocalServerRuns()
        {
            // The local server has been listening since the fixture started, so the button only
            // reports that the service is already active.
            _app.Click("connectAppButton");

            Assert.NotNull(_app.Box("Servis zaten aktif"));
        }

        [Fact]
        public void SettingsFileIsRepairedAndKeptOnTheNextStart()
        {
            var path = AppSettings.GetSettingsFilePath();
            var saved = File.ReadAllText(path);
            try
            {
                // Port 70000 is outside the TCP range 0–65535, and SmartCardSettings is missing.
                // Initialize must reset the port to 8765, fill RetryAttempts with 3, keep the
                // valid WebSocketUrl and write the repaired file back.
                File.WriteAllText(path, "{ \"WebSocketUrl\": \"http://127.0.0.1:1/signhub\", \"ServiceSettings\": { \"WebSocketPort\": 70000 } }");
                AppSettings.Initialize();

                Assert.Equal(8765, AppSettings.CurrentSettings.ServiceSettings.WebSocketPort);
                Assert.Equal(3, AppSettings.CurrentSettings.SmartCardSettings.RetryAttempts);
                Assert.Equal("http://127.0.0.1:1/signhub", AppSettings.CurrentSettings.WebSocketUrl);
                Assert.Contains("\"WebSocketPort\": 8765", File.ReadAllText(path));
                Assert.Contains("\"SmartCardSettings\"", File.ReadAllText(path));
            }
            finally
            {
                // The saved file is written back and loaded again, so later tests see the settings
                // World prepared.
                File.WriteAllText(path, saved);
                AppSettings.Initialize();
            }
        }
    }
}
