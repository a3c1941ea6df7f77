/*
 * Lets iText's PDF signing delegate the actual signature to a smart card. iText asks for the
 * digest and key algorithm names, then passes the bytes to sign to Sign. Sign wraps them in a
 * BES-type CMS signed-data structure, signs it with a PIN-unlocked card signer and returns the
 * encoded structure. The certificate, card, PIN and time-stamp parameter are captured once at
 * construction and reused on every Sign call.
 */
using ESigner.ClientApp.Log;
using ESigner.Common.Enums;
using iText.Signatures;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.cmssignature;
using tr.gov.tubitak.uekae.esya.api.cmssignature.attribute;
using tr.gov.tubitak.uekae.esya.api.cmssignature.signature;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using ESigner.Business.Dtos.Signer;

namespace ESigner.ClientApp.SignEngine
{
    public class SmartCardPadesSignature : IExternalSignature
    {
        private SmartCardManager CardManager;
        private string PinCode;
        private ECertificate Certificate;
        private TimeStampParameter TimeStamp;

        public SmartCardPadesSignature(ECertificate cert, SmartCardManager card, string pinCode, TimeStampParameter parameter)
        {
            CardManager = card;
            PinCode = pinCode;
            Certificate = cert;
            TimeStamp = parameter;


        }
        public string GetDigestAlgorithmName()
        {
            return "SHA-256";
        }

        public string GetSignatureAlgorithmName()
        {
            // The key's algorithm; the digest is named by GetDigestAlgorithmName.
            return "RSA";
        }

        /// <summary>
        /// Null supplies no extra mechanism parameters for the signature.
        /// </summary>
        public ISignatureMechanismParams GetSignatureMechanismParameters()
        {
            return null;
        }

        public byte[] Sign(byte[] message)
        {
            ISignable signableByteArray = new SignableByteArray(message);
            BaseSignedData bs = new BaseSignedData();
            bs.addContent(signableByteArray);

            var parameters = new Dictionary<string, object>();
            // The certificate is validated before signing, using the policy from SignEngineHelper,
            // and time-stamp settings come from the parameter given to the constructor.
            parameters[EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING] = true;
            parameters[EParameters.P_TSS_INFO] = SignEngineHelper.GetTSSettings(TimeStamp);
            parameters[EParameters.P_CERT_VALIDATION_POLICY] = SignEngineHelper.GetPolicy();

            BaseSigner signer = CardManager.GetSigner(PinCode, Certificate);

            bs.addSigner(ESignatureType.TYPE_BES, Certificate, signer, null, parameters);
            // The card is logged out before encoding, so getEncoded works only on the in-memory
            // structure.
            CardManager.Logout();

            return bs.getEncoded();
        }
    }
}
