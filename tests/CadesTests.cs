using System.Text;
using ESigner.ClientApp.SignEngine;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Xunit;

namespace ESigner.Tests
{
    [Collection("app")]
    public class CadesTests
    {
        private readonly AppFixture _app;

        public CadesTests(AppFixture app) => _app = app;

        /// <summary>
        /// Builds a SIGN_REQUEST whose requestId equals the digit key, so each test's code ties its
        /// answer to the completed file on the hub. The default text has Turkish letters to
        /// exercise UTF-8 round trips.
        /// </summary>
        private static object Request(string digitKey, string pin, string data = "Türkçe içerik: ğüşıöç İĞÜŞÖÇ") => new
        {
            type = "SIGN_REQUEST",
            requestId = digitKey,
            data = new { digitKey, type = 1, requestType = 1, data, pin, terminalIndex = 0 }
        };

        [Fact]
        public void SignRequestMakesVerifiableCadesAndSendsItToTheHub()
        {
            const string text = "Türkçe içerik: ğüşıöç İĞÜŞÖÇ";
            var answer = LocalApi.Send(Request("CAD001", World.Pin, text));

            Assert.Equal("SIGN_RESPONSE", (string)answer["type"]);
            Assert.True((bool)answer["success"], (string)answer["message"]);
            // signedHash arrives in URL-safe Base64, so '-' and '_' are mapped back to '+' and
            // '/'.
            var signedHash = ((string)answer["data"]["signedHash"]).Replace('-', '+').Replace('_', '/');
            // Padding is restored to a multiple of four. For example, a length of 10 becomes (10 +
            // 3) / 4 * 4 = 12 characters.
            var cms = new CmsSignedData(Convert.FromBase64String(signedHash.PadRight((signedHash.Length + 3) / 4 * 4, '=')));

            var content = new MemoryStream();
            cms.SignedContent.Write(content);
            // The signature is attached, so its encapsulated content must be exactly the UTF-8
            // bytes of the text sent.
            Assert.Equal(Encoding.UTF8.GetBytes(text), content.ToArray());
            var signer = cms.GetSignerInfos().GetSigners().Single();
            // Verifying against the card certificate shows that the card's key made the signature.
            Assert.True(signer.Verify(World.CardCert));
            // The signing-certificate-v2 attribute must name the card certificate by its SHA-256
            // hash and its serial number.
            var certId = SigningCertificateV2.GetInstance(
                signer.SignedAttributes[PkcsObjectIdentifiers.IdAASigningCertificateV2].AttrValues[0]).GetCerts().Single();
            Assert.Equal(DigestUtilities.CalculateDigest("SHA-256", World.CardCert.GetEncoded()), certId.GetCertHash());
            Assert.Equal(World.CardCert.SerialNumber, certId.IssuerSerial.Serial.Value);
            // The unsigned timestamp attribute must hold a token whose message imprint is the
            // SHA-256 of the signature value, which makes it a signature timestamp.
            var token = new TimeStampToken(new CmsSignedData(
                signer.UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken].AttrValues[0].GetEncoded()));
            Assert.Equal(DigestUtilities.CalculateDigest("SHA-256", signer.GetSignature()), token.TimeStampInfo.GetMessageImprintDigest());

            Assert.True(File.Exists(Path.Combine(World.AppFolder, "Signed", (string)answer["data"]["signedFileName"])));
            AppFixture.Wait(() => World.Completed("CAD001").Length > 0, 10);
        }

        [Fact]
        public void SignRequestFailuresComeBackUnsuccessful()
        {
            // A two-character digit key and type 0 both fail validation, and both messages must
            // appear in the same answer.
            var invalid = LocalApi.Send(new { type = "SIGN_REQUEST", data = new { digitKey = "12", type = 0, requestType = 1, data = "x", pin = World.Pin } });
            Assert.False((bool)invalid["success"]);
            Assert.Contains("Validation failed", (string)invalid["message"]);
            Assert.Contains("DigitKey must be exactly 6 characters", (string)invalid["message"]);
            Assert.Contains("SignType must be specified", (string)invalid["message"]);

            var noPin = LocalApi.Send(Request("CAD002", null));
            Assert.False((bool)noPin["success"]);
            Assert.Equal("PIN is required", (string)noPin["message"]);

            // A well-formed request with a wrong PIN reaches the card login, and is still answered
            // as a SIGN_RESPONSE.
            var wrongPin = LocalApi.Send(Request("CAD003", "000000"));
            Assert.Equal("SIGN_RESPONSE", (string)wrongPin["type"]);
            Assert.False((bool)wrongPin["success"]);
            Assert.Contains("Login failed", (string)wrongPin["message"]);
        }

        [Fact]
        public void UnknownTypeAndNotJsonAnswerError()
        {
            var unknown = LocalApi.Send(new { type = "DANCE" });
            Assert.Equal("ERROR", (string)unknown["type"]);
            Assert.Contains("Unknown message type: DANCE", (string)unknown["message"]);

            // Text that is not JSON goes out unchanged through the string overload of Send.
            var notJson = LocalApi.Send("this is not json");
            Assert.Equal("ERROR", (string)notJson["type"]);
            Assert.Contains("Error processing message", (string)notJson["message"]);
        }

        [Fact]
        public void GuiSignsADownloadedRequest()
        {
            World.HubRequest("GUI001", "CadesSignature", "Data", "GUI metni");
            Gui.Download(_app, "GUI001");
            Gui.EnterPin(_app, World.Pin);
            // Sign becomes enabled only once a request is loaded and enough PIN digits are
            // entered.
            Assert.True(_app.Ui(() => AppFixture.Field<Button>(_app.Dashboard, "signButton").Enabled));

            _app.Click("signButton");

            Assert.NotNull(_app.Box("Belge başarıyla imzalandı!", 60));
            AppFixture.Wait(() => World.Completed("GUI001").Length > 0, 10);
            var result = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(World.Completed("GUI001")[0]));
            Assert.True((bool)result["Success"]);
            var name = (string)result["Data"]["SignedFileName"];
            // Leaving the signing tab and selecting it again fills the signed files list anew, so
            // the new file shows up in it.
            _app.Ui(() => AppFixture.Field<TabControl>(_app.Dashboard, "mainTabControl").SelectedIndex = 0);
            _app.Ui(() => AppFixture.Field<TabControl>(_app.Dashboard, "mainTabControl").SelectedIndex = 1);
            Assert.Contains(_app.Ui(() => AppFixture.Field<ListBox>(_app.Dashboard, "signedFilesListBox").Items.Cast<object>().Select(i => i.ToString()).ToList()),
                item => item.EndsWith(name));
        }

        [Fact]
        public void GuiSignWithWrongPinShowsTheFailure()
        {
            World.HubRequest("GUI002", "CadesSignature", "Data", "GUI metni");
            Gui.Download(_app, "GUI002");
            // Four digits are enough to enable signing but do not match the card's PIN, so the
            // failure comes from the card login.
            Gui.EnterPin(_app, "9999");

            _app.Click("signButton");

            Assert.Contains("Login failed", _app.Box("İmzalama hatası", 60));
        }
    }
}
