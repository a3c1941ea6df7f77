using System.Security.Cryptography;
using System.Text;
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
            Assert.False(updater.CheckForUpdatesAsync().Result);

            Offer("9.1.0.0");
            var package = CheckedPackage(updater);
            Assert.Equal("9.1.0.0", package.Version);
            var file = package.Files.Single();
            Assert.Equal("update-sample.txt", file.RelativePath);
            Assert.Equal(string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("new content")).Select(b => b.ToString("x2"))), file.FileHash);
        }

        [Fact]
        public void ApplyReplacesFilesAndKeepsBackups()
        {
            using var updater = Updater();
            Offer("9.1.0.0");
            var progress = new List<int>();
            UpdateCompletedEventArgs completed = null;
            updater.DownloadProgress += (s, e) => progress.Add(e.ProgressPercentage);
            updater.UpdateCompleted += (s, e) => completed = e;

            Assert.True(updater.DownloadAndApplyUpdateAsync(CheckedPackage(updater)).Result);

            Assert.Equal("new content", File.ReadAllText(_target));
            Assert.Contains(Directory.GetFiles(Path.Combine(World.AppFolder, "Backup"), "update-sample.txt.*.bak"),
                backup => File.ReadAllText(backup) == "old content");
            Assert.Equal(100, progress.Last());
            Assert.True(completed.Success);
            Assert.False(completed.NeedsRestart);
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

            Assert.False(updater.DownloadAndApplyUpdateAsync(package).Result);
            Assert.Equal("old content", File.ReadAllText(_target));
            Assert.Contains("SHA-256", errors.Single());

            using var unreachable = new EnhancedAutoUpdater("http://127.0.0.1:9/check", "QuasaNo");
            unreachable.UpdateError += (s, e) => errors.Add(e.ErrorMessage);
            Assert.ThrowsAny<Exception>(() => unreachable.CheckForUpdatesAsync().Wait());
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public void CheckButtonSaysUpToDateOrOpensTheDialogWithTheFiles()
        {
            Offer("1.0.0.0");
            _app.Click("updateButton");
            Assert.NotNull(_app.Box("Uygulamanız güncel"));

            Offer("9.1.0.0");
            _app.Click("updateButton");
            EnhancedUpdateDialog dialog = null;
            AppFixture.Wait(() => (dialog = _app.Ui(() => Application.OpenForms.OfType<EnhancedUpdateDialog>().FirstOrDefault())) != null, 30);
            Assert.Equal(1, _app.Ui(() => AppFixture.Field<ListView>(dialog, "_fileListView").Items.Count));
            _app.Ui(() => dialog.Close());
        }
    }
}
