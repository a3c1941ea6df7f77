// Stand-in for the closed e-signature library's certificate class: only the members the program
// calls, read with BouncyCastle.
using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.X509;

namespace tr.gov.tubitak.uekae.esya.api.asn.x509
{
    public class ECertificate
    {
        /// <summary>QcCompliance (ETSI EN 319 412-5): the certificate is a qualified one.</summary>
        public const string QcComplianceOid = "0.4.0.1862.1.1";

        private readonly X509Certificate _certificate;

        public ECertificate(byte[] encoded)
        {
            _certificate = new X509CertificateParser().ReadCertificate(encoded)
                ?? throw new ArgumentException("No certificate in the given bytes");
        }

        public X509Certificate asBouncyCastle() => _certificate;

        public byte[] getEncoded() => _certificate.GetEncoded();

        public string getSubject() => _certificate.SubjectDN.ToString();

        public DateTime? getNotBefore() => _certificate.NotBefore.ToUniversalTime();

        public DateTime? getNotAfter() => _certificate.NotAfter.ToUniversalTime();

        public AlgorithmIdentifier getPublicKeyAlgorithm() => _certificate.SubjectPublicKeyInfo.Algorithm;

        public System.Security.Cryptography.X509Certificates.X509Certificate2 asX509Certificate2()
        {
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(getEncoded());
        }

        public bool isQualifiedCertificate()
        {
            var extension = _certificate.GetExtensionValue(X509Extensions.QCStatements);
            if (extension == null)
                return false;
            var statements = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(extension.GetOctets()));
            return statements.Cast<Asn1Encodable>()
                .Any(s => QCStatement.GetInstance(s).StatementId.Id == QcComplianceOid);
        }
    }
}
