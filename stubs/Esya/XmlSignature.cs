// Stand-in for the closed e-signature library's XML signature classes: an enveloping XML
// signature over the embedded document, signed by the card's signer, with the signing time and the
// signing certificate as signed (XAdES) properties. Only the members the program calls.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.config
{
    /// <summary>The XML signature configuration file, loaded as it stands.</summary>
    public class Config
    {
        /// <summary>
        /// The file is parsed only to check it is XML. Nothing read from it is kept or used,
        /// whereas the library's Config carries the settings its XML signing works with.
        /// </summary>
        public Config(string path) => XDocument.Load(path);
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature
{
    public class Context
    {
        public Config Config { get; set; }
    }

    public class XMLSignature
    {
        private const string Ds = SignedXml.XmlDsigNamespaceUrl;
        private const string Xades = "http://uri.etsi.org/01903/v1.3.2#";
        private const string ExcC14N = SignedXml.XmlDsigExcC14NTransformUrl;

        private readonly Context _context;
        private string _documentPath;
        private string _mimeType;
        private ECertificate _certificate;
        private XmlDocument _signed;

        public XMLSignature(Context context) => _context = context;

        public DateTime SigningTime { get; set; } = DateTime.UtcNow;

        /// <summary>Only embedded (enveloping) documents are supported.</summary>
        public void addDocument(string path, string mimeType, bool embed)
        {
            if (!embed)
                throw new ESYAException("Only embedded documents are supported");
            _documentPath = path;
            _mimeType = mimeType;
        }

        public void addKeyInfo(ECertificate certificate) => _certificate = certificate;

        public void sign(BaseSigner signer)
        {
            var source = new XmlDocument { PreserveWhitespace = true };
            // The document is parsed as XML, so a document that is not XML throws here. An XML
            // signature can also envelope other data as base64 text in a ds:Object, which this
            // stub never writes.
            source.Load(_documentPath);

            var doc = new XmlDocument { PreserveWhitespace = true };
            var signature = Add(doc, doc, "ds:Signature", Ds);
            signature.SetAttribute("Id", "Signature-1");
            var signedInfo = Add(doc, signature, "ds:SignedInfo", Ds);
            Add(doc, signedInfo, "ds:CanonicalizationMethod", Ds).SetAttribute("Algorithm", ExcC14N);
            Add(doc, signedInfo, "ds:SignatureMethod", Ds).SetAttribute("Algorithm",
                signer.getSignatureAlgorithmName().Contains("ECDSA")
                    ? "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256"
                    : "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            var signatureValue = Add(doc, signature, "ds:SignatureValue", Ds);
            var x509Data = Add(doc, Add(doc, signature, "ds:KeyInfo", Ds), "ds:X509Data", Ds);
            Add(doc, x509Data, "ds:X509Certificate", Ds).InnerText = Convert.ToBase64String(_certificate.getEncoded());

            var documentObject = Add(doc, signature, "ds:Object", Ds);
            documentObject.SetAttribute("Id", "Document-1");
            documentObject.SetAttribute("MimeType", _mimeType);
            documentObject.AppendChild(doc.ImportNode(source.DocumentElement, true));

            var qualifying = Add(doc, Add(doc, signature, "ds:Object", Ds), "xades:QualifyingProperties", Xades);
            qualifying.SetAttribute("Target", "#Signature-1");
            var signedProperties = Add(doc, qualifying, "xades:SignedProperties", Xades);
            signedProperties.SetAttribute("Id", "SignedProperties-1");
            var signatureProperties = Add(doc, signedProperties, "xades:SignedSignatureProperties", Xades);
            Add(doc, signatureProperties, "xades:SigningTime", Xades)
                .InnerText = XmlConvert.ToString(SigningTime.ToUniversalTime(), XmlDateTimeSerializationMode.Utc);
            AddSigningCertificate(doc, signatureProperties);

            AddReference(doc, signedInfo, documentObject, null);
            AddReference(doc, signedInfo, signedProperties, "http://uri.etsi.org/01903#SignedProperties");
            signatureValue.InnerText = Convert.ToBase64String(signer.sign(Canonicalize(signedInfo)));
            _signed = doc;
        }

        public void write(Stream stream) => _signed.Save(stream);

        /// <summary>XAdES-BES names the signer certificate by its SHA-256 digest and issuer serial.</summary>
        private void AddSigningCertificate(XmlDocument doc, XmlElement signatureProperties)
        {
            var cert = Add(doc, Add(doc, signatureProperties, "xades:SigningCertificate", Xades), "xades:Cert", Xades);
            var digest = Add(doc, cert, "xades:CertDigest", Xades);
            Add(doc, digest, "ds:DigestMethod", Ds).SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
            using var sha256 = SHA256.Create();
            Add(doc, digest, "ds:DigestValue", Ds).InnerText = Convert.ToBase64String(sha256.ComputeHash(_certificate.getEncoded()));
            var issuerSerial = Add(doc, cert, "xades:IssuerSerial", Xades);
            Add(doc, issuerSerial, "ds:X509IssuerName", Ds).InnerText = _certificate.asX509Certificate2().IssuerName.Name;
            Add(doc, issuerSerial, "ds:X509SerialNumber", Ds).InnerText = _certificate.asBouncyCastle().SerialNumber.ToString();
        }

        private static XmlElement Add(XmlDocument doc, XmlNode parent, string name, string ns)
        {
            return (XmlElement)parent.AppendChild(doc.CreateElement(name, ns));
        }

        private static void AddReference(XmlDocument doc, XmlElement signedInfo, XmlElement target, string type)
        {
            var reference = Add(doc, signedInfo, "ds:Reference", Ds);
            reference.SetAttribute("URI", "#" + target.GetAttribute("Id"));
            if (type != null)
                reference.SetAttribute("Type", type);
            Add(doc, Add(doc, reference, "ds:Transforms", Ds), "ds:Transform", Ds).SetAttribute("Algorithm", ExcC14N);
            Add(doc, reference, "ds:DigestMethod", Ds).SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
            using var sha256 = SHA256.Create();
            Add(doc, reference, "ds:DigestValue", Ds).InnerText = Convert.ToBase64String(sha256.ComputeHash(Canonicalize(target)));
        }

        /// <summary>Exclusive C14N of an element; it renders only the namespaces the element uses,
        /// so the result does not depend on where the element stands.</summary>
        private static byte[] Canonicalize(XmlElement element)
        {
            var standalone = new XmlDocument { PreserveWhitespace = true };
            standalone.LoadXml(element.OuterXml);
            var transform = new XmlDsigExcC14NTransform();
            transform.LoadInput(standalone);
            return ((MemoryStream)transform.GetOutput(typeof(Stream))).ToArray();
        }
    }
}
