using ESigner.ClientApp.SignEngine;
using Org.BouncyCastle.Security;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;
using Xunit;

namespace ESigner.Tests
{
    [Collection("app")]
    public class SmartCardTests
    {
        private readonly AppFixture _app;

        public SmartCardTests(AppFixture app) => _app = app;

        [Fact]
        public void ListsReadersAndOpensOnlyAReaderWithACard()
        {
            using var manager = new SmartCardManager();

            // Reader names come from the folders under ESIGNER_CARDS. B-Empty has no card.p12, so
            // it shows no card.
            Assert.Equal(new[] { "A-Card", "B-Empty" }, manager.GetTerminals());
            Assert.True(manager.IsCardPresent(0));
            Assert.False(manager.IsCardPresent(1));
            // This text differs from the local API's "(Card: Absent)" checked in
            // LocalApiReportsTerminalsAndStatus.
            Assert.Equal("B-Empty (No Card)", manager.GetTerminalInfo(1));

            // An empty reader and an index past the last reader both throw, and neither leaves the
            // manager initialized.
            var empty = Assert.Throws<SmartCardException>(() => manager.InitSmartCardManager(1));
            Assert.Contains("No card found in terminal", empty.Message);
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.InitSmartCardManager(2));
            Assert.False(manager.IsInitialized);

            manager.InitSmartCardManager(0);
            Assert.True(manager.IsInitialized);
            Assert.Equal(0, manager.CurrentSlotIndex);

            // Opening the reader again closes the session it had open.
            var card = AppFixture.Field<IBaseSmartCard>(manager, "_bsc");
            manager.InitSmartCardManager(0);
            // The card object taken before reopening now fails, because its session handle is no
            // longer valid.
            Assert.Contains("CKR_SESSION_HANDLE_INVALID", Assert.ThrowsAny<Exception>(() => card.getSignatureCertificates()).Message);
        }

        [Fact]
        public void QualifiedCertificateAndPinLoginGiveAnRsaSigner()
        {
            using var manager = new SmartCardManager();
            manager.InitSmartCardManager(0);

            var certificate = manager.GetSignatureCertificate(true);
            Assert.Contains("Test Signer", certificate.getSubject());

            var signer = manager.GetSigner(World.Pin, certificate);
            Assert.True(manager.IsLoggedIn);
            Assert.Equal("SHA256withRSA", signer.getSignatureAlgorithmName());
            var data = new byte[] { 1, 2, 3 };
            var verifier = SignerUtilities.GetSigner("SHA256withRSA");
            verifier.Init(false, World.CardCert.GetPublicKey());
            verifier.BlockUpdate(data, 0, data.Length);
            Assert.True(verifier.VerifySignature(signer.sign(data)));

            manager.Logout();
            Assert.False(manager.IsLoggedIn);
        }

        [Fact]
        public void WrongPinFailsLogin()
        {
            using var manager = new SmartCardManager();
            manager.InitSmartCardManager(0);
            var certificate = manager.GetSignatureCertificate(true);
            var logs = AppFixture.Logs();

            // A wrong PIN must throw and leave the manager logged out.
            var error = Assert.Throws<SmartCardException>(() => manager.GetSigner("000000", certificate));

            Assert.StartsWith("Login failed", error.Message);
            Assert.False(manager.IsLoggedIn);
            // A wrong PIN is not tried again, so it costs the card one try.
            lock (logs)
                Assert.Single(logs, message => message.StartsWith("Login attempt"));
        }

        [Fact]
        public void CertificateSelectionRules()
        {
            var cards = Path.Combine(Path.GetTempPath(), $"esigner-cards-{Guid.NewGuid():N}");
            var plainKey = Pki.RsaKey();
            // Readers are listed by name, so Expired is index 0 and Plain is index 1.
            Pki.WriteCard(Path.Combine(cards, "Plain"), plainKey, World.Pin,
                Pki.Issue(World.CaKey, World.CaName, plainKey.Public, "CN=Plain Signer", qualified: false));
            var expiredKey = Pki.RsaKey();
            Pki.WriteCard(Path.Combine(cards, "Expired"), expiredKey, World.Pin,
                Pki.Issue(World.CaKey, World.CaName, expiredKey.Public, "CN=Expired Signer", validFromDays: -30, validToDays: -1));
            // The finally block restores World.Cards for the other tests.
            Environment.SetEnvironmentVariable("ESIGNER_CARDS", cards);
            try
            {
                using var manager = new SmartCardManager();
                manager.GetTerminals();

                manager.InitSmartCardManager(0);
                // Asking for a certificate that is both qualified and not qualified is refused
                // before the card is searched.
                Assert.Contains("Hem nitelikli hem niteliksiz olamaz",
                    Assert.ThrowsAny<Exception>(() => manager.GetSignatureCertificate(true, true)).Message);
                // Expired's certificate is qualified but expired, so it does not count as a
                // qualified certificate.
                Assert.Equal("Kartta nitelikli sertifika bulunmuyor", Assert.ThrowsAny<Exception>(() => manager.GetSignatureCertificate(true)).Message);

                manager.InitSmartCardManager(1);
                Assert.Equal("Kartta nitelikli sertifika bulunmuyor", Assert.ThrowsAny<Exception>(() => manager.GetSignatureCertificate(true)).Message);
                // Asking for a non-qualified certificate returns the Plain card's certificate.
                Assert.Contains("Plain Signer", manager.GetSignatureCertificate(false).getSubject());
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESIGNER_CARDS", World.Cards);
            }
        }

        [Fact]
        public void LocalApiReportsTerminalsAndStatus()
        {
            var terminals = LocalApi.Send(new { type = "GET_TERMINALS", requestId = "t1" });
            Assert.Equal("TERMINALS_RESPONSE", (string)terminals["type"]);
            var readers = terminals["data"];
            // The local API reports both readers, including the empty one.
            Assert.Equal(2, readers.Count());
            Assert.Equal("A-Card", (string)readers[0]["name"]);
            Assert.True((bool)readers[0]["cardPresent"]);
            Assert.False((bool)readers[1]["cardPresent"]);
            Assert.Equal("B-Empty (Card: Absent)", (string)readers[1]["terminalInfo"]);

            var status = LocalApi.Send(new { type = "STATUS" });
            Assert.Equal("STATUS_RESPONSE", (string)status["type"]);
            Assert.Equal(2, (int)status["data"]["terminalsCount"]);
            Assert.True((bool)status["data"]["isConnected"]);
        }

        [Fact]
        public void RefreshButtonListsReadersAndOpensTheFirst()
        {
            // The button must list both readers and open slot 0 on the dashboard's own manager.
            _app.Click("refreshSmartCardButton");

            Assert.NotNull(_app.Box("2 adet akıllı kart bulundu"));
            Assert.Equal("2 adet", _app.Ui(() => AppFixture.Field<Label>(_app.Dashboard, "smartCardLabel").Text));
            var card = _app.Ui(() => AppFixture.Field<SmartCardManager>(_app.Dashboard, "SmartCard"));
            Assert.True(card.IsInitialized);
            Assert.Equal(0, card.CurrentSlotIndex);
        }
    }
}
