using System.Reflection;
using System.Threading.Tasks;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.Helpers;
using ESigner.ClientApp.SignEngine;
using Xunit;

namespace ESigner.Tests
{
    [Collection("app")]
    public class HubTests
    {
        private readonly AppFixture _app;

        public HubTests(AppFixture app) => _app = app;

        private static string RootCert => Path.Combine(World.AppFolder, "RootCerts", "test-root-ca.cer");
        private static string Licence => Path.Combine(World.AppFolder, "Configs", "lisans.xml");

        [Fact]
        public void StartSyncsRootCertificatesAndStoresTheVersionWithoutALicence()
        {
            // This was done during the fixture's start. The hub offers version 7 while the
            // settings began at 1, so the root was downloaded and "7" stored.
            Assert.Equal(World.Ca.GetEncoded(), File.ReadAllBytes(RootCert));
            Assert.Contains("\"RootCertVersion\": \"7\"", File.ReadAllText(AppSettings.GetSettingsFilePath()));
            Assert.False(File.Exists(Licence));
        }

        [Fact]
        public void AFailedConnectLeavesTheReconnectLoopRunning()
        {
            // Logs() only collects messages logged after this call, so it is taken before the
            // action under test.
            var logs = AppFixture.Logs();
            try
            {
                // The failed connect must still leave the reconnect loop running, which shows as
                // its first attempt in the log.
                Assert.ThrowsAny<Exception>(() => _app.Ui(() => WebSocketHelper.ConnectAsync("http://127.0.0.1:9/signhub", _app.Dashboard)).Wait());
                AppFixture.Wait(() => { lock (logs) return logs.Any(message => message.StartsWith("Auto-reconnect attempt #1")); }, 10);
            }
            finally
            {
                // The test reconnects to the real hub in finally, so later tests find IsConnected
                // true.
                _app.Ui(() => WebSocketHelper.ConnectAsync(World.HubUrl + "/signhub", _app.Dashboard)).Wait();
            }
            Assert.True(WebSocketHelper.IsConnected);
        }

        [Fact]
        public void UpdateCertificatesButtonFetchesThemAgainAtTheSameVersion()
        {
            var logs = AppFixture.Logs();
            // Deleting the file shows that the button fetches the certificates even though the
            // version has not changed.
            File.Delete(RootCert);

            _app.Click("updateCertificateButton");

            Assert.NotNull(_app.Box("Sertifikalar başarıyla alındı"));
            AppFixture.Wait(() => File.Exists(RootCert), 10);
            WaitForVersionControl(logs);
        }

        /// <summary>
        /// The hub's licence answer ends in the dashboard's CompleteVersionControl, which opens the
        /// first reader again; waiting for it keeps it out of the next test (which may point the
        /// readers elsewhere).
        /// </summary>
        private static void WaitForVersionControl(List<string> logs) =>
            AppFixture.Wait(() => { lock (logs) return logs.Contains("Smart card initialized successfully on slot 0"); }, 10);

        [Fact]
        public void UpdateLicenceButtonIsRefusedByTheHub()
        {
            var logs = AppFixture.Logs();

            _app.Click("UpdateLicenseButton");

            Assert.NotNull(_app.Box("Lisans başarıyla alındı"));
            AppFixture.Wait(() => { lock (logs) return logs.Contains("Invalid license file data received"); }, 10);
            WaitForVersionControl(logs);
            // The hub's licence answer is refused, so no licence file may be written.
            Assert.False(File.Exists(Licence));
        }

        [Fact]
        public void ALicenceFileIsRefusedByTheLibrary()
        {
            var logs = AppFixture.Logs();
            File.WriteAllText(Licence, "<license><owner>Test</owner></license>");
            try
            {
                // Building a manager reads the licence file. This content does not verify, so it
                // must be refused.
                using var manager = new SmartCardManager();
            }
            finally
            {
                // The file is deleted in finally, so managers made later start without a licence.
                File.Delete(Licence);
            }

            lock (logs)
            {
                Assert.Contains("License initialization failed: The licence cannot be verified; it is refused", logs);
                Assert.DoesNotContain("ESYA license loaded successfully", logs);
            }
        }

        [Fact]
        public void DownloadByCodeChecksTheCodeAndShowsTheHubsRefusal()
        {
            // Three characters fail the six-character check before any call to the hub.
            _app.Ui(() => AppFixture.Field<TextBox>(_app.Dashboard, "digitKeyTextBox").Text = "123");
            _app.Click("downloadPicture");
            Assert.NotNull(_app.Box("Lütfen 6 haneli bir kod girin."));

            // ZZZ999 passes the length check, so this message is the hub's answer.
            _app.Ui(() => AppFixture.Field<TextBox>(_app.Dashboard, "digitKeyTextBox").Text = "ZZZ999");
            _app.Click("downloadPicture");
            Assert.NotNull(_app.Box("İmza isteği bulunamadı: ZZZ999"));
        }

        [Fact]
        public void CertificateNameLeadingOutOfTheFolderIsRefused()
        {
            // AddCertificate is private and static, so the test reaches it by reflection.
            var addCertificate = typeof(WebSocketHelper).GetMethod("AddCertificate", BindingFlags.NonPublic | BindingFlags.Static);
            // "../" would place the file one folder above RootCerts, which is the app folder
            // checked below.
            var escape = new RootCertificate { FileName = "../escaped.cer", FileBase64 = Convert.ToBase64String(World.Ca.GetEncoded()) };

            ((Task)addCertificate.Invoke(null, new object[] { escape })).Wait();

            Assert.False(File.Exists(Path.Combine(World.AppFolder, "escaped.cer")));
        }
    }
}
