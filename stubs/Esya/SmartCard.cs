// Stand-in for the closed library's PKCS#11 smart-card layer. A card reader is a device, so this
// is a plain stand-in: the readers are the subfolders of the folder named by ESIGNER_CARDS
// (default: Cards under the application folder); a reader holds a card when it has card.p12,
// whose password is the card's PIN. Certificates are read from the file's unencrypted
// certificate bags (no PIN needed, as on a card); the private key only after login.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iaik.pkcs.pkcs11.wrapper;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;

namespace iaik.pkcs.pkcs11.wrapper
{
    public class PKCS11Exception : Exception
    {
        public PKCS11Exception(string message) : base(message) { }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11
{
    public class SmartCardException : Exception
    {
        public SmartCardException(string message) : base(message) { }
        public SmartCardException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The card found in a reader: here the reader's folder.</summary>
    public class CardType
    {
        public CardType(string readerFolder) => ReaderFolder = readerFolder;

        public string ReaderFolder { get; }

        public string CardFile => Path.Combine(ReaderFolder, "card.p12");

        public override string ToString() => "PKCS#12 card in " + Path.GetFileName(ReaderFolder);
    }

    public static class SmartOp
    {
        private static string ReadersFolder =>
            Environment.GetEnvironmentVariable("ESIGNER_CARDS") is { Length: > 0 } folder
                ? folder
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cards");

        public static string[] getCardTerminals()
        {
            if (!Directory.Exists(ReadersFolder))
                return new string[0];
            return Directory.GetDirectories(ReadersFolder).Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        /// <summary>The slot (the reader's index) and card of a reader, or null when it is empty.</summary>
        public static Pair<long, CardType> getSlotAndCardType(string terminal)
        {
            var terminals = getCardTerminals();
            int index = Array.IndexOf(terminals, terminal);
            if (index < 0)
                throw new SmartCardException("Terminal not found: " + terminal);
            var card = new CardType(Path.Combine(ReadersFolder, terminal));
            return File.Exists(card.CardFile) ? new Pair<long, CardType>(index, card) : null;
        }
    }

    public interface IBaseSmartCard
    {
        void openSession(long slot);
        void closeSession();
        void login(string pin);
        void logout();
        List<byte[]> getSignatureCertificates();
        List<byte[]> getEncryptionCertificates();
        BaseSigner getSigner(ECertificate cert, string signingAlg);
        BaseSigner getSigner(ECertificate cert, string signingAlg, IAlgorithmParameterSpec parameters);
    }

    public class P11SmartCard : IBaseSmartCard
    {
        private readonly CardType _card;
        private bool _sessionOpen;
        private Pkcs12Store _store;

        public P11SmartCard(CardType card) => _card = card;

        /// <summary>
        /// The slot is ignored, because the card file comes from the CardType given to the
        /// constructor, whereas a PKCS#11 session is opened on the slot passed in.
        /// </summary>
        public void openSession(long slot)
        {
            if (!File.Exists(_card.CardFile))
                throw new PKCS11Exception("CKR_TOKEN_NOT_PRESENT");
            _sessionOpen = true;
        }

        public void closeSession()
        {
            _store = null;
            _sessionOpen = false;
        }

        public void login(string pin)
        {
            EnsureSession();
            var store = new Pkcs12StoreBuilder().Build();
            try
            {
                using var stream = File.OpenRead(_card.CardFile);
                store.Load(stream, (pin ?? "").ToCharArray());
            }
            catch (IOException)
            {
                // Any number of wrong PINs is allowed here, whereas a card counts failed logins
                // and, after a set number, blocks its PIN and answers CKR_PIN_LOCKED.
                throw new PKCS11Exception("CKR_PIN_INCORRECT");
            }
            _store = store;
        }

        public void logout() => _store = null;

        public List<byte[]> getSignatureCertificates() =>
            ReadCertificates().Where(c => HasUsage(c, 0, 1)).ToList();

        public List<byte[]> getEncryptionCertificates() =>
            ReadCertificates().Where(c => HasUsage(c, 2, 3)).ToList();

        public BaseSigner getSigner(ECertificate cert, string signingAlg) => getSigner(cert, signingAlg, null);

        public BaseSigner getSigner(ECertificate cert, string signingAlg, IAlgorithmParameterSpec parameters)
        {
            if (_store == null)
                throw new PKCS11Exception("CKR_USER_NOT_LOGGED_IN");
            foreach (var alias in _store.Aliases.Where(_store.IsKeyEntry))
            {
                var chain = _store.GetCertificateChain(alias);
                if (chain != null && chain.Length > 0 && chain[0].Certificate.Equals(cert.asBouncyCastle()))
                    return new CardSigner(_store.GetKey(alias).Key, signingAlg);
            }
            throw new PKCS11Exception("CKR_KEY_HANDLE_INVALID");
        }

        private void EnsureSession()
        {
            if (!_sessionOpen)
                throw new PKCS11Exception("CKR_SESSION_HANDLE_INVALID");
        }

        /// <summary>A certificate without a KeyUsage extension serves every use.</summary>
        private static bool HasUsage(byte[] encoded, params int[] bits)
        {
            var usage = new ECertificate(encoded).asBouncyCastle().GetKeyUsage();
            return usage == null || bits.Any(b => usage[b]);
        }

        private List<byte[]> ReadCertificates()
        {
            EnsureSession();
            var certificates = new List<byte[]>();
            var pfx = Pfx.GetInstance(Asn1Object.FromByteArray(File.ReadAllBytes(_card.CardFile)));
            var authSafe = AuthenticatedSafe.GetInstance(
                Asn1Object.FromByteArray(Asn1OctetString.GetInstance(pfx.AuthSafe.Content).GetOctets()));
            // Only content infos of type Data are read, so certificates in an encrypted bag, as
            // many PKCS#12 writers make them, are not listed here, whereas a card gives its
            // certificates without login.
            foreach (var info in authSafe.GetContentInfo().Where(i => i.ContentType.Equals(PkcsObjectIdentifiers.Data)))
            {
                var bags = Asn1Sequence.GetInstance(Asn1OctetString.GetInstance(info.Content).GetOctets());
                foreach (var bag in bags.Cast<Asn1Encodable>().Select(SafeBag.GetInstance))
                {
                    if (bag.BagID.Equals(PkcsObjectIdentifiers.CertBag))
                        certificates.Add(Asn1OctetString.GetInstance(CertBag.GetInstance(bag.BagValue).CertValue).GetOctets());
                }
            }
            return certificates;
        }
    }

    /// <summary>Signs with a private key of the card, hashing as its algorithm says.</summary>
    internal class CardSigner : BaseSigner
    {
        private readonly AsymmetricKeyParameter _key;
        private readonly string _algorithm;

        public CardSigner(AsymmetricKeyParameter key, string algorithm)
        {
            _key = key;
            _algorithm = algorithm;
        }

        public string getSignatureAlgorithmName() => _algorithm;

        /// <summary>
        /// The private key is used in process memory here, whereas on a card the key stays on the
        /// token and the card itself computes the signature.
        /// </summary>
        public byte[] sign(byte[] data)
        {
            var signer = SignerUtilities.GetSigner(_algorithm);
            signer.Init(true, _key);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }
    }
}
