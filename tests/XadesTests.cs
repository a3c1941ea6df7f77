/*
 * Exercises XAdES XML signing in three ways. The first test sends a sign request through the local
 * API and checks the returned enveloping signature: it must verify against the card certificate,
 * keep the invoice text intact, and carry a signing time plus a digest and serial of the signing
 * certificate. The second test calls the sign engine directly with a wrong PIN. The third test
 * checks that the config helper writes each request's time-stamp settings to a separate file and
 * leaves the template alone.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.SignEngine;
using ESigner.Common.Enums;
using Xunit;

namespace ESigner.Tests
{
    /// <summary>
    /// Tests in the "app" collection share its fixture and never run in parallel with each other,
    /// so they can share one app folder.
    /// </summary>
    [Collection("app")]
    public class XadesTests
    {
        /// <summary>
        /// The attribute and the non-ASCII text let the test show that content and encoding survive
        /// signing.
        /// </summary>
        private const string Document = "<fatura no=\"42\"><tutar para=\"TRY\">100.50</tutar><not>Çağrı ödedi</not></fatura>";

        /// <summary>
        /// The fixture is taken only so xUnit supplies the shared collection fixture; its value is
        /// not used.
        /// </summary>
        public XadesTests(AppFixture app)
        {
        }

        [Fact]
        public void SignRequestMakesAVerifiableEnvelopingSignature()
        {
            var answer = LocalApi.Send(new
            {
                type = "SIGN_REQUEST",
                // A 60 KB invoice, so the request takes more than one read of the local server.
                data = new { digitKey = "XML001", type = 3, requestType = 2, fileName = "fatura.xml", fileBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(
                    Document.Replace("</fatura>", $"<kalemler>{new string('k', 60000)}</kalemler></fatura>"))), pin = World.Pin, terminalIndex = 0 }
            });

            Assert.True((bool)answer["success"], (string)answer["message"]);
            var signed = new XmlDocument { PreserveWhitespace = true };
            // Whitespace is preserved because any change to it would alter the digests and make
            // CheckSignature fail. The signedHash field carries the whole signed document in
            // Base64.
            signed.Load(new MemoryStream(Convert.FromBase64String((string)answer["data"]["signedHash"])));
            var signedXml = new SignedXml(signed);
            signedXml.LoadXml(signed.DocumentElement);
            // With the second argument true, CheckSignature checks only the signature against this
            // certificate and does not validate the certificate chain.
            Assert.True(signedXml.CheckSignature(new X509Certificate2(World.CardCert.GetEncoded()), true));
            var namespaces = new XmlNamespaceManager(signed.NameTable);
            namespaces.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            namespaces.AddNamespace("xades", "http://uri.etsi.org/01903/v1.3.2#");
            // The invoice sits unchanged inside ds:Object, which is what makes the signature
            // enveloping.
            Assert.Equal("Çağrı ödedi", signed.SelectSingleNode("//ds:Object/fatura/not", namespaces).InnerText);
            var properties = signed.SelectSingleNode("//xades:SignedProperties/xades:SignedSignatureProperties", namespaces);
            Assert.NotNull(properties.SelectSingleNode("xades:SigningTime", namespaces));
            // CertDigest must be the Base64 SHA-256 hash of the certificate's encoded bytes.
            Assert.Equal(Convert.ToBase64String(SHA256.Create().ComputeHash(World.CardCert.GetEncoded())),
                properties.SelectSingleNode("xades:SigningCertificate/xades:Cert/xades:CertDigest/ds:DigestValue", namespaces).InnerText);
            Assert.Equal(World.CardCert.SerialNumber.ToString(),
                properties.SelectSingleNode("xades:SigningCertificate/xades:Cert/xades:IssuerSerial/ds:X509SerialNumber", namespaces).InnerText);
            Assert.True(File.Exists(Path.Combine(World.AppFolder, "Signed", (string)answer["data"]["signedFileName"])));
        }

        [Fact]
        public void WrongPinEndsUnsuccessful()
        {
            using var manager = new SmartCardManager();
            manager.InitSmartCardManager(0);
            var parameter = new SignParameter
            {
                DigitKey = "XML002", Type = SignTypeEnum.XmlSignature, RequestType = SignRequestType.Data, Data = Document,
                TimeStamp = new TimeStampParameter { Url = World.HubUrl + "/tsa" }
            };

            // "000000" is a wrong PIN, so the engine should report failure in its result rather
            // than throw.
            var result = new XadesSignEngine().Sign(parameter, "000000", manager);

            Assert.False(result.Success);
            Assert.StartsWith("Login failed", result.Message);
        }

        [Fact]
        public void XmlConfigGetsTheRequestsTimeStampSettings()
        {
            var path = Path.Combine(World.AppFolder, "Configs", "xmlsignature-config.xml");
            // The template is read from the source project's assets, four folders above the app
            // folder.
            var template = File.ReadAllText(Path.Combine(World.AppFolder, "..", "..", "..", "..", "ESigner", "assets", "Configs", "xmlsignature-config.xml"));
            File.WriteAllText(path, template);

            // The ampersands in the URL and the angle brackets in the password check that the
            // values are escaped as XML attributes and read back unchanged.
            SignEngineHelper.GetXadesConfig(new TimeStampParameter { Url = "http://tsa.test/?a=1&b=2", UserId = 77, Password = "p<w>" });

            var filled = Path.Combine(World.AppFolder, "Configs", "xmlsignature-config.request.xml");
            var server = XDocumentRoot(filled).Element("timestamp-server");
            Assert.Equal("http://tsa.test/?a=1&b=2", server.Attribute("url").Value);
            Assert.Equal("77", server.Attribute("user-id").Value);
            Assert.Equal("p<w>", server.Attribute("password").Value);

            // A later request with other settings gets them, and the template keeps its placeholders.
            SignEngineHelper.GetXadesConfig(new TimeStampParameter { Url = "http://other.test/", UserId = 5, Password = "" });
            Assert.Equal("http://other.test/", XDocumentRoot(filled).Element("timestamp-server").Attribute("url").Value);
            // Comparing the whole text shows that filling in one request's settings never rewrites
            // the shared template.
            Assert.Equal(template, File.ReadAllText(path));
        }

        private static System.Xml.Linq.XElement XDocumentRoot(string path) => System.Xml.Linq.XDocument.Load(path).Root;
    }
}
