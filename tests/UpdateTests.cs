/*
 * Tests the auto-updater against update files held in the hub's data folder, where version.txt
 * sets the offered version and files/ holds the replacements for the app's copies. The constructor
 * seeds a target file with old content and its newer copy, and Dispose deletes the whole updates
 * folder, so each test begins with a fresh offer. Some tests call CheckForUpdatesAsync and
 * DownloadAndApplyUpdateAsync directly, and others go through the update button and dialog to
 * check replacement, backups and error reporting.
 */
using QuasaNo.ClientApp.AutoUpdate;
using Xunit;

namespace ESigner.Tests
{
    [Collection("app")]
    public class UpdateTests : IDisposable
    {
        private readonly AppFixture _app;
        private readonly string _updates = Path.Combine(World.HubData, "updates");
        private readonly string _target = Path.Combine(World.AppFolder, "update-sample.txt");

        public UpdateTests(AppFixture app)
        {
            _app = app;
            Directory.CreateDirectory(Path.Combine(_updates, "files"));
            File.WriteAllText(Path.Combine(_updates, "files", "update-sample.txt"), "new content");
            File.WriteAllText(_target, "old content");
        }

        public void Dispose() => Directory.Delete(_updates, true);

        private void Offer(string version) => File.WriteAllText(Path.Combine(_updates, "version.txt"), version);

        private static EnhancedAutoUpdater Updater() =>
            new EnhancedAutoUpdater(World.HubUrl + "/api/quasano/updates/check", "QuasaNo");

        /// <summary>
        /// Subscribes to UpdateAvailable before checking so that the package raised during the
        /// check is captured, and asserts that the check reported an update.
        /// </summary>
        private static UpdatePackage CheckedPackage(EnhancedAutoUpdater updater)
        {
            UpdatePackage package = null;
            updater.UpdateAvailable += (s, e) => package = e.UpdatePackage;
            Assert.True(updater.CheckForUpdatesAsync().Result);
            return package;
        }

        [Fact]
        public void CheckOffersOnlyANewerVersion()
        {
            using var updater = Updater();
            Offer("1.0.0.0");
            // The offered version is not newer, so the check returns false.
            Assert.False(updater.CheckForUpdatesAsync().Result);

            Offer("9.1.0.0");
            Assert.Equal("9.1.0.0", CheckedPackage(updater).Version);
        }

        [Fact]
        public void DialogsDownloadReplacesFilesAndKeepsEachBackupUnderItsPath()
        {
            // Two files of one name in different folders must not share a backup.
            var mark = Guid.NewGuid().ToString("N");
            foreach (var folder in new[] { "tr", "en" })
            {
                Directory.CreateDirectory(Path.Combine(_updates, "files", folder));
                File.WriteAllText(Path.Combine(_updates, "files", folder, "same-name.txt"), "new " + folder);
                Directory.CreateDirectory(Path.Combine(World.AppFolder, folder));
                File.WriteAllText(Path.Combine(World.AppFolder, folder, "same-name.txt"), "old " + folder + mark);
            }
            Offer("9.1.0.0");
            // A dialog closed without updating must not answer for the next one.
            _app.Click("updateButton");
            var closed = OpenDialog();
            // Cancel the first dialog and wait until it has gone, so that the second OpenDialog
            // finds a new dialog.
            _app.Ui(() => AppFixture.Field<Button>(closed, "_cancelButton").PerformClick());
            AppFixture.Wait(() => !_app.Ui(() => Application.OpenForms.OfType<EnhancedUpdateDialog>().Any()), 10);
            _app.Click("updateButton");
            var dialog = OpenDialog();
            // Three entries: update-sample.txt and the tr and en copies of same-name.txt.
            Assert.Equal(3, _app.Ui(() => AppFixture.Field<ListView>(dialog, "_fileListView").Items.Count));

            _app.Ui(() => AppFixture.Field<Button>(dialog, "_downloadButton").PerformClick());

            Assert.NotNull(_app.Box("Güncelleme başarıyla tamamlandı!", 60));
            // A second wait for the same box must time out, so success is shown only once.
            Assert.Throws<TimeoutException>(() => _app.Box("Güncelleme başarıyla tamamlandı!", 3));
            Assert.Equal("new content", File.ReadAllText(_target));
            // Each backup keeps the file's name followed by a middle part and .bak, and it lies
            // under Backup at the file's own relative path.
            Assert.Contains(Directory.GetFiles(Path.Combine(World.AppFolder, "Backup"), "update-sample.txt.*.bak"),
                backup => File.ReadAllText(backup) == "old content");
            foreach (var folder in new[] { "tr", "en" })
            {
                Assert.Equal("new " + folder, File.ReadAllText(Path.Combine(World.AppFolder, folder, "same-name.txt")));
                // The tr and en backups sit in separate Backup subfolders, and mark makes their
                // old content unique to this run.
                Assert.Contains(Directory.GetFiles(Path.Combine(World.AppFolder, "Backup", folder), "same-name.txt.*.bak"),
                    backup => File.ReadAllText(backup) == "old " + folder + mark);
            }
            // Waits for the dialog to close so that a later OpenDialog cannot pick up this one.
            AppFixture.Wait(() => !_app.Ui(() => Application.OpenForms.OfType<EnhancedUpdateDialog>().Any()), 10);
        }

        private EnhancedUpdateDialog OpenDialog()
        {
            EnhancedUpdateDialog dialog = null;
            // Polls the open forms on the UI thread until an update dialog appears, with a limit
            // of 30.
            AppFixture.Wait(() => (dialog = _app.Ui(() => Application.OpenForms.OfType<EnhancedUpdateDialog>().FirstOrDefault())) != null, 30);
            return dialog;
        }

        [Fact]
        public void WrongHashOrUnreachableServerTakesTheErrorPath()
        {
            using var updater = Updater();
            Offer("9.1.0.0");
            var errors = new List<string>();
            updater.UpdateError += (s, e) => errors.Add(e.ErrorMessage);
            var package = CheckedPackage(updater);
            package.Files[0].FileHash = new string('0', 64);

            // With the altered hash, applying returns false, leaves the target unchanged and
            // raises exactly one error that names SHA-256.
            Assert.False(updater.DownloadAndApplyUpdateAsync(package).Result);
            Assert.Equal("old content", File.ReadAllText(_target));
            Assert.Contains("SHA-256", errors.Single());

            // An address with no update server makes the check throw, yet UpdateError still fires,
            // which brings the count to two.
            using var unreachable = new EnhancedAutoUpdater("http://127.0.0.1:9/check", "QuasaNo");
            unreachable.UpdateError += (s, e) => errors.Add(e.ErrorMessage);
            Assert.ThrowsAny<Exception>(() => unreachable.CheckForUpdatesAsync().Wait());
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public void CheckButtonSaysUpToDateWhenNothingIsNewer()
        {
            // When nothing newer is offered, the button path shows the up-to-date message box.
            Offer("1.0.0.0");
            _app.Click("updateButton");
            Assert.NotNull(_app.Box("Uygulamanız güncel"));
        }
    }
}
