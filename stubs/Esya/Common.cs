// Stand-in for the closed e-signature library's common, algorithm and licence types: only the
// members the program calls, doing their work with BouncyCastle.
using System;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;

namespace tr.gov.tubitak.uekae.esya.api.common
{
    public class ESYAException : Exception
    {
        public ESYAException(string message) : base(message) { }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.util.bag
{
    public class Pair<T1, T2>
    {
        private readonly T1 mObj1;
        private readonly T2 mObj2;

        public Pair(T1 obj1, T2 obj2)
        {
            mObj1 = obj1;
            mObj2 = obj2;
        }

        public T1 getmObj1() => mObj1;
        public T2 getmObj2() => mObj2;
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.util
{
    public static class LicenseUtil
    {
        /// <summary>
        /// This stand-in cannot verify a licence, so, like the hub's licence stand-in, it refuses
        /// every licence it is given.
        /// </summary>
        public static void setLicenseXml(Stream stream)
        {
            throw new ESYAException("The licence cannot be verified; it is refused");
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.crypto
{
    /// <summary>Signs data with a key held by the card.</summary>
    public interface BaseSigner
    {
        /// <summary>BouncyCastle name of the signature algorithm, such as SHA256withRSA.</summary>
        string getSignatureAlgorithmName();

        byte[] sign(byte[] data);
    }

    public interface IAlgorithmParameterSpec
    {
    }
}

namespace tr.gov.tubitak.uekae.esya.api.crypto.alg
{
    public class AsymmetricAlg
    {
        public static readonly AsymmetricAlg RSA = new AsymmetricAlg("RSA");
        public static readonly AsymmetricAlg ECDSA = new AsymmetricAlg("ECDSA");

        private readonly string _name;
        private AsymmetricAlg(string name) => _name = name;
        public override string ToString() => _name;
    }

    public class DigestAlg
    {
        /// <summary>
        /// Only SHA-256 is defined in this stub, while the library's DigestAlg also offers other
        /// digests such as SHA-384 and SHA-512.
        /// </summary>
        public static readonly DigestAlg SHA256 = new DigestAlg("SHA-256");

        private readonly string _name;
        private DigestAlg(string name) => _name = name;
        public override string ToString() => _name;
    }

    public static class Algorithms
    {
        public const string SIGNATURE_RSA_SHA256 = "SHA256withRSA";
    }

    public class SignatureAlg
    {
        private readonly string _name;
        private readonly AsymmetricAlg _asymmetricAlg;

        public SignatureAlg(string name, AsymmetricAlg asymmetricAlg)
        {
            _name = name;
            _asymmetricAlg = asymmetricAlg;
        }

        public AsymmetricAlg getAsymmetricAlg() => _asymmetricAlg;

        public override string ToString() => _name;

        /// <summary>The SHA-256 signature algorithm of a public key algorithm (RSA or EC).</summary>
        public static Pair<SignatureAlg, IAlgorithmParameterSpec> fromAlgorithmIdentifier(AlgorithmIdentifier algorithm)
        {
            var oid = algorithm.Algorithm;
            SignatureAlg alg;
            // Only the two public-key OIDs are mapped, each to SHA-256. Any other OID,
            // signature-algorithm identifiers such as sha256WithRSAEncryption included, gives a
            // SignatureAlg named by its dotted OID with no asymmetric algorithm, where the library
            // names the signature algorithm.
            if (oid.Equals(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.RsaEncryption))
                alg = new SignatureAlg(Algorithms.SIGNATURE_RSA_SHA256, AsymmetricAlg.RSA);
            else if (oid.Equals(X9ObjectIdentifiers.IdECPublicKey))
                alg = new SignatureAlg("SHA256withECDSA", AsymmetricAlg.ECDSA);
            else
                alg = new SignatureAlg(oid.Id, null);
            // The identifier's parameters are never read, so the second item is always null, even
            // for identifiers such as RSASSA-PSS that carry parameters.
            return new Pair<SignatureAlg, IAlgorithmParameterSpec>(alg, null);
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.crypto.util
{
    public static class DigestUtil
    {
        public static byte[] digest(DigestAlg alg, byte[] data)
        {
            return DigestUtilities.CalculateDigest(alg.ToString(), data);
        }
    }

    public static class ECUtil
    {
        /// <summary>The ECDSA algorithm whose hash fits the certificate's curve size.</summary>
        public static SignatureAlg getConvenientECSignatureAlgForECCertificate(ECertificate cert)
        {
            var key = (ECPublicKeyParameters)cert.asBouncyCastle().GetPublicKey();
            int bits = key.Parameters.Curve.FieldSize;
            string hash = bits > 384 ? "SHA512" : bits > 256 ? "SHA384" : "SHA256";
            return new SignatureAlg(hash + "withECDSA", AsymmetricAlg.ECDSA);
        }
    }
}
