// Stand-in for the closed e-signature library's CMS signature, validation-policy and time-stamp
// client classes: only the members the program calls, doing the real work with BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.policy;
using tr.gov.tubitak.uekae.esya.api.cmssignature.attribute;
using tr.gov.tubitak.uekae.esya.api.cmssignature.signature;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;
using tr.gov.tubitak.uekae.esya.api.infra.tsclient;

namespace tr.gov.tubitak.uekae.esya.api.cmssignature
{
    public interface ISignable
    {
        byte[] getContentData();
    }

    public class SignableByteArray : ISignable
    {
        private readonly byte[] _data;
        public SignableByteArray(byte[] data) => _data = data;
        public byte[] getContentData() => _data;
    }

    /// <summary>CMS SignedData over the added content (encapsulated), SHA-256, signed by the card.</summary>
    public class BaseSignedData
    {
        private byte[] _content;
        private CmsSignedData _signedData;

        public void addContent(ISignable content) => _content = content.getContentData();

        public void addSigner(ESignatureType type, ECertificate certificate, BaseSigner signer,
            object optionalAttributes, Dictionary<string, object> parameters)
        {
            if (_content == null)
                throw new ESYAException("No content to sign");
            if (parameters.TryGetValue(EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING, out var validate) && validate is true)
                ((ValidationPolicy)parameters[EParameters.P_CERT_VALIDATION_POLICY]).validate(certificate);

            // CAdES-BES names the signer certificate in a signed attribute (RFC 5035).
            var cert = certificate.asBouncyCastle();
            var certId = new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", cert.GetEncoded()),
                new IssuerSerial(new GeneralNames(new GeneralName(cert.IssuerDN)), new DerInteger(cert.SerialNumber)));
            var signingCertificate = new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2,
                new DerSet(new SigningCertificateV2(new[] { certId })));
            var generator = new CmsSignedDataGenerator();
            generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder()
                .WithSignedAttributeGenerator(new DefaultSignedAttributeTableGenerator(
                    new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(signingCertificate))))
                .Build(new CardSignatureFactory(signer), cert));
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { cert }));
            var signedData = generator.Generate(new CmsProcessableByteArray(_content), true);

            // Only a signature time-stamp is added here, which CAdES calls ES-T. An ES-X-Long as
            // CAdES defines it also carries complete certificate and revocation references, their
            // values and a time-stamp over those, which the library adds for this type.
            if (type == ESignatureType.TYPE_ESXLong)
            {
                // The signature time-stamp (RFC 3161) is taken over the signature value.
                var signerInfo = signedData.GetSignerInfos().GetSigners().First();
                var token = new TSClient().timestamp(
                    DigestUtilities.CalculateDigest("SHA-256", signerInfo.GetSignature()),
                    (TSSettings)parameters[EParameters.P_TSS_INFO]);
                var attribute = new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
                    new DerSet(Asn1Object.FromByteArray(token.getContentInfo().getEncoded())));
                var unsigned = new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(attribute));
                signerInfo = SignerInformation.ReplaceUnsignedAttributes(signerInfo, unsigned);
                signedData = CmsSignedData.ReplaceSigners(signedData, new SignerInformationStore(signerInfo));
            }
            _signedData = signedData;
        }

        public byte[] getEncoded() => _signedData.GetEncoded();
    }

    /// <summary>Hands the bytes BouncyCastle wants signed to the card's signer.</summary>
    internal class CardSignatureFactory : ISignatureFactory
    {
        private readonly BaseSigner _signer;

        public CardSignatureFactory(BaseSigner signer) => _signer = signer;

        public object AlgorithmDetails =>
            Org.BouncyCastle.Operators.Utilities.DefaultSignatureAlgorithmFinder.Instance.Find(_signer.getSignatureAlgorithmName());

        public IStreamCalculator<IBlockResult> CreateCalculator() => new Calculator(_signer);

        private class Calculator : IStreamCalculator<IBlockResult>
        {
            private readonly BaseSigner _signer;
            private readonly MemoryStream _stream = new MemoryStream();

            public Calculator(BaseSigner signer) => _signer = signer;

            public Stream Stream => _stream;

            public IBlockResult GetResult() => new SimpleBlockResult(_signer.sign(_stream.ToArray()));
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.attribute
{
    public static class EParameters
    {
        public const string P_VALIDATE_CERTIFICATE_BEFORE_SIGNING = "P_VALIDATE_CERTIFICATE_BEFORE_SIGNING";
        public const string P_TSS_INFO = "P_TSS_INFO";
        public const string P_CERT_VALIDATION_POLICY = "P_CERT_VALIDATION_POLICY";
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.signature
{
    public enum ESignatureType
    {
        TYPE_BES,
        TYPE_ESXLong
    }
}

namespace tr.gov.tubitak.uekae.esya.api.certificate.validation.policy
{
    /// <summary>Trusts certificates issued by one in the policy's certificate folder.</summary>
    public class ValidationPolicy
    {
        public ValidationPolicy(string certificateFolder) => CertificateFolder = certificateFolder;

        public string CertificateFolder { get; }

        public void validate(ECertificate certificate)
        {
            var cert = certificate.asBouncyCastle();
            if (!cert.IsValidNow)
                throw new ESYAException("Sertifika geçerlilik süresi dışında: " + cert.SubjectDN);
            // Only the validity period and a direct issuer among the folder's files are checked
            // here, with no longer chain and no revocation lookup, whereas the library validates
            // the certificate as its policy file sets, revocation included.
            var issuers = Directory.Exists(CertificateFolder)
                ? Directory.GetFiles(CertificateFolder).Select(ReadCertificate).Where(c => c != null)
                : Enumerable.Empty<X509Certificate>();
            if (!issuers.Any(issuer => IsIssuedBy(cert, issuer)))
                throw new ESYAException("Sertifika doğrulanamadı, güvenilir kök sertifika bulunamadı: " + cert.IssuerDN);
        }

        private static bool IsIssuedBy(X509Certificate cert, X509Certificate issuer)
        {
            if (!cert.IssuerDN.Equivalent(issuer.SubjectDN) || !issuer.IsValidNow)
                return false;
            try
            {
                cert.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static X509Certificate ReadCertificate(string path)
        {
            try
            {
                return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>Reads a policy file: &lt;policy&gt;&lt;trusted-certificates folder="..."/&gt;&lt;/policy&gt;.</summary>
    public static class PolicyReader
    {
        public static ValidationPolicy readValidationPolicy(Stream stream)
        {
            var folder = XDocument.Load(stream).Root?.Element("trusted-certificates")?.Attribute("folder")?.Value;
            if (string.IsNullOrEmpty(folder))
                throw new ESYAException("The policy names no trusted-certificates folder");
            return new ValidationPolicy(folder);
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.infra.tsclient
{
    public class TSSettings
    {
        public TSSettings(string url, int userId, string password) : this(url, userId, password, DigestAlg.SHA256) { }

        public TSSettings(string url, int userId, string password, DigestAlg digestAlg)
        {
            Url = url;
            UserId = userId;
            Password = password;
            DigestAlg = digestAlg;
        }

        public string Url { get; }
        public int UserId { get; }
        public string Password { get; }
        public DigestAlg DigestAlg { get; }
    }

    /// <summary>RFC 3161 client: posts a time-stamp query over HTTP to the settings' URL.</summary>
    public class TSClient
    {
        public ETimeStampResponse timestamp(byte[] digest, TSSettings settings)
        {
            var generator = new TimeStampRequestGenerator();
            generator.SetCertReq(true);
            // Of the settings only the URL is used. The query always names SHA-256 and carries
            // neither the user id nor the password, whereas the library's client hashes with the
            // settings' digest algorithm and sends the user id and password with its query.
            var request = generator.Generate(TspAlgorithms.Sha256, digest, new BigInteger(64, new SecureRandom()));

            byte[] answer = Task.Run(async () =>
            {
                using var http = new HttpClient();
                var content = new ByteArrayContent(request.GetEncoded());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
                using var reply = await http.PostAsync(settings.Url, content);
                reply.EnsureSuccessStatusCode();
                return await reply.Content.ReadAsByteArrayAsync();
            }).GetAwaiter().GetResult();

            var response = new TimeStampResponse(answer);
            response.Validate(request);
            if (response.TimeStampToken == null)
                throw new ESYAException("Zaman damgası alınamadı: " + response.GetStatusString());
            return new ETimeStampResponse(response.TimeStampToken);
        }
    }

    public class ETimeStampResponse
    {
        private readonly TimeStampToken _token;
        public ETimeStampResponse(TimeStampToken token) => _token = token;
        public EContentInfo getContentInfo() => new EContentInfo(_token.GetEncoded());
    }

    public class EContentInfo
    {
        private readonly byte[] _encoded;
        public EContentInfo(byte[] encoded) => _encoded = encoded;
        public byte[] getEncoded() => _encoded;
    }
}
