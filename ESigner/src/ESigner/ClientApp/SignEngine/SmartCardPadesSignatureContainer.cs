using ESigner.Business.Dtos.Signer;
using iText.Commons.Bouncycastle.Cert;
using iText.Kernel.Pdf;
using iText.Signatures;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace ESigner.ClientApp.SignEngine
{
    /// <summary>
    /// External signature container for PdfSigner: the card signs the PDF's byte range through
    /// SmartCardPadesSignature, and the CMS is embedded detached, as ETSI.CAdES.detached wants,
    /// with the certificates of the chain the engine built, each once.
    /// </summary>
    public class SmartCardPadesSignatureContainer : IExternalSignatureContainer
    {
        private readonly SmartCardPadesSignature _signature;
        private readonly List<X509Certificate> _chain;

        public SmartCardPadesSignatureContainer(ECertificate cert, SmartCardManager card, string pinCode,
            IX509Certificate[] chainArray, List<X509Certificate> chain, TimeStampParameter timeStamp)
        {
            _signature = new SmartCardPadesSignature(cert, card, pinCode, timeStamp);
            _chain = chain;
        }

        public byte[] Sign(Stream data)
        {
            using var buffer = new MemoryStream();
            data.CopyTo(buffer);
            byte[] cms = _signature.Sign(buffer.ToArray());

            // The byte range stands in the PDF itself, so the CMS leaves out its copy of it.
            var signedData = SignedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(cms)).Content);
            var certificates = signedData.Certificates.Cast<Asn1Encodable>()
                .Select(c => new X509Certificate(X509CertificateStructure.GetInstance(c))).Concat(_chain)
                .Distinct().Select(c => (Asn1Encodable)c.CertificateStructure).ToArray();
            var detached = new SignedData(signedData.DigestAlgorithms,
                new ContentInfo(signedData.EncapContentInfo.ContentType, null),
                new DerSet(certificates), signedData.CRLs, signedData.SignerInfos);
            return new ContentInfo(CmsObjectIdentifiers.SignedData, detached).GetEncoded(Asn1Encodable.Der);
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.Filter, PdfName.Adobe_PPKLite);
            signDic.Put(PdfName.SubFilter, PdfName.ETSI_CAdES_DETACHED);
        }
    }
}
