using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.SignEngine;
using ESigner.Common.Enums;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Xunit;
using Lgpl = iTextSharp.text.pdf;

namespace ESigner.Tests
{
    [Collection("app")]
    public class PadesTests
    {
        private readonly AppFixture _app;

        public PadesTests(AppFixture app) => _app = app;

        /// <summary>
        /// Builds a one-page PDF in memory with iTextSharp.
        /// </summary>
        private static byte[] Pdf()
        {
            using var stream = new MemoryStream();
            var document = new iTextSharp.text.Document();
            Lgpl.PdfWriter.GetInstance(document, stream);
            document.Open();
            document.Add(new iTextSharp.text.Paragraph("Imzalanacak belge"));
            document.Close();
            return stream.ToArray();
        }

        /// <summary>Reads the signed PDF and checks its CMS over the signed byte range.</summary>
        private static void AssertSignedPdf(byte[] signed)
        {
            var reader = new Lgpl.PdfReader(signed);
            var fields = reader.AcroFields;
            var name = fields.GetSignatureNames().Cast<string>().Single();
            var dictionary = fields.GetSignatureDictionary(name);
            Assert.Equal("/ETSI.CAdES.detached", dictionary.GetAsName(Lgpl.PdfName.Subfilter).ToString());
            var range = dictionary.GetAsArray(Lgpl.PdfName.Byterange).ArrayList.Cast<Lgpl.PdfNumber>().Select(n => n.IntValue).ToArray();
            // ByteRange holds two (offset, length) pairs around the Contents hole. For example,
            // [0, 1000, 9000, 500] takes bytes 0–999 and 9000–9499.
            var signedBytes = signed.Skip(range[0]).Take(range[1]).Concat(signed.Skip(range[2]).Take(range[3])).ToArray();
            // Contents is padded after the CMS. ReadObject reads only the first ASN.1 object, so
            // the padding is not parsed.
            var cms = new Asn1InputStream(dictionary.GetAsString(Lgpl.PdfName.Contents).GetOriginalBytes()).ReadObject();

            var signedData = new CmsSignedData(new CmsProcessableByteArray(signedBytes), Org.BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(cms));
            // The signer info must verify against the card's certificate.
            Assert.True(signedData.GetSignerInfos().GetSigners().Single().Verify(World.CardCert));
            // The chain the engine builds (the card's certificate, then its CA), each once.
            Assert.Equal(new[] { World.CardCert, World.Ca }.OrderBy(c => c.SerialNumber),
                signedData.GetCertificates().EnumerateMatches(null).OrderBy(c => c.SerialNumber));
        }

        [Fact]
        public void SignRequestSignsPdfAndAnswersInOneLargeFrame()
        {
            var answer = LocalApi.Send(new
            {
                type = "SIGN_REQUEST",
                data = new { digitKey = "PAD001", type = 2, requestType = 2, fileName = "belge.pdf", fileBase64 = Convert.ToBase64String(Pdf()), pin = World.Pin, terminalIndex = 0 }
            });

            Assert.True((bool)answer["success"], (string)answer["message"]);
            var signed = Convert.FromBase64String((string)answer["data"]["signedHash"]);
            // More than 65536 bytes exceeds LocalApi's receive buffer, so the answer has to be
            // read in several parts.
            Assert.True(signed.Length > 65536);
            AssertSignedPdf(signed);
            // The answer and the copy saved under Signed must be byte for byte the same.
            Assert.Equal(signed, File.ReadAllBytes(Path.Combine(World.AppFolder, "Signed", (string)answer["data"]["signedFileName"])));
        }

        [Fact]
        public void GuiSignsADownloadedPdf()
        {
            // The upper-case name must still be taken as a PDF.
            World.HubRequest("GUIPDF", "PadesSignature", "File", fileName: "BELGE.PDF", fileBase64: Convert.ToBase64String(Pdf()));
            Gui.Download(_app, "GUIPDF");
            Gui.EnterPin(_app, World.Pin);

            _app.Click("signButton");

            // Signing gets 60 seconds instead of Box's default of 30.
            Assert.NotNull(_app.Box("Belge başarıyla imzalandı!", 60));
            // The hub writes the finished answer as CODE_*.json, which Completed finds.
            AppFixture.Wait(() => World.Completed("GUIPDF").Length > 0, 10);
            var result = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(World.Completed("GUIPDF")[0]));
            AssertSignedPdf(Convert.FromBase64String((string)result["Data"]["SignedHash"]));
        }

        [Fact]
        public void UntrustedIssuerAndMissingPdfFail()
        {
            var otherCaKey = Pki.RsaKey();
            var key = Pki.RsaKey();
            var cards = Path.Combine(Path.GetTempPath(), $"esigner-cards-{Guid.NewGuid():N}");
            // This card's certificate comes from a CA the app has never received, so no trusted
            // root can be found for it.
            Pki.WriteCard(Path.Combine(cards, "Other"), key, World.Pin, Pki.Issue(otherCaKey, "CN=Unknown CA", key.Public, "CN=Untrusted Signer"));
            var parameter = new SignParameter
            {
                DigitKey = "PAD002", Type = SignTypeEnum.PadesSignature, RequestType = SignRequestType.File, FileName = "belge.pdf",
                FileBase64 = Convert.ToBase64String(Pdf()), TimeStamp = new TimeStampParameter { Url = World.HubUrl + "/tsa" }
            };
            // Points the readers at this temporary folder. The finally block restores World.Cards
            // for the other tests.
            Environment.SetEnvironmentVariable("ESIGNER_CARDS", cards);
            try
            {
                using var manager = new SmartCardManager();
                // Reads the reader list from the folder that was just set before a reader is
                // opened.
                manager.GetTerminals();
                manager.InitSmartCardManager(0);

                var untrusted = new PadesSignEngine().Sign(parameter, World.Pin, manager);
                Assert.False(untrusted.Success);
                Assert.Contains("güvenilir kök sertifika bulunamadı", untrusted.ExceptionMessage);

                // With a .txt name, the same bytes are not taken as a PDF. This failure is
                // reported in Message, not in ExceptionMessage.
                parameter.FileName = "belge.txt";
                var notPdf = new PadesSignEngine().Sign(parameter, World.Pin, manager);
                Assert.False(notPdf.Success);
                Assert.Equal("Pades imza için pdf doküman içeriği bulunamadı", notPdf.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESIGNER_CARDS", World.Cards);
            }
        }
    }
}
