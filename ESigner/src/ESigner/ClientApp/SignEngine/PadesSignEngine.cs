/*
 * Signs a Base64-supplied PDF through iText's PdfSigner, using an external container that does the
 * smart-card signing with the card certificate and its chain. The chain is built with .NET
 * X509Chain and converted into both BouncyCastle certificates and iText wrappers for that
 * container. The signed PDF is saved under a GUID name in the Signed folder and also returned as
 * standard Base64. Any exception logs the card out and is reported through ExceptionMessage next
 * to a fixed message.
 */
using iText.Commons.Bouncycastle.Cert;
using iText.Signatures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;
using tr.gov.tubitak.uekae.esya.api.crypto.util;
using iText.Kernel.Pdf;
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.Common.Enums;
using iText.Bouncycastle.X509;
using Org.BouncyCastle.X509;
using ECertificate = tr.gov.tubitak.uekae.esya.api.asn.x509.ECertificate;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

using System.Text;
using System.Runtime.InteropServices;
using tr.gov.tubitak.uekae.esya.api.infra.tsclient;


namespace ESigner.ClientApp.SignEngine
{
    /// <summary>
    /// PAdES implementation of ISignEngine, created by SignEngineHelper.GetSignEngine for
    /// SignTypeEnum.PadesSignature.
    /// </summary>
    public class PadesSignEngine : ISignEngine
    {
        public FunctionResultWithData<CompleteSign> Sign(SignParameter parameter, string pinCode, SmartCardManager card)
        {
            FunctionResultWithData<CompleteSign> returnData = new FunctionResultWithData<CompleteSign>
            {
                Data = new CompleteSign { DigitKey = parameter.DigitKey , Id = parameter.Id}
            };

            try
            {
                // The extension check uses Contains and ignores case: ".pdf" and ".PDF" pass.
                if (parameter.RequestType == SignRequestType.File && !string.IsNullOrEmpty(parameter.FileName) && Path.GetExtension(parameter.FileName).ToLowerInvariant().Contains("pdf") 
                    && !string.IsNullOrEmpty(parameter.FileBase64))
                {      
                    // The decoded input is read from one memory stream and PdfSigner writes the
                    // signed PDF into the other; both are disposed when the method leaves this
                    // block.
                    using (MemoryStream inputPdfStream = new MemoryStream(Convert.FromBase64String(parameter.FileBase64)))
                    using (MemoryStream signedPdfStream = new MemoryStream())
                    {

                        using (var reader = new PdfReader(inputPdfStream))
                        {
                            PdfSigner signer = new PdfSigner(reader, signedPdfStream, new StampingProperties());
                            byte[] testData = Encoding.ASCII.GetBytes("test");
                            byte[] testDigest = DigestUtil.digest(DigestAlg.SHA256, testData);
                            var ts = new TSClient();
                            var settings = new TSSettings(parameter.TimeStamp.Url, parameter.TimeStamp.UserId, parameter.TimeStamp.Password, DigestAlg.SHA256);
                            var timeStamp = ts.timestamp( testDigest, settings).getContentInfo().getEncoded();

                            ECertificate cert = card.GetSignatureCertificate(true);
                            var x509 = cert.asX509Certificate2();
                            using (var x509Chain = new X509Chain())
                            {
                                // ChainElements lists the signing certificate first, then its
                                // issuers, and the loop keeps that order in both lists.
                                x509Chain.Build(x509);

                                List<IX509Certificate> chainBC = new List<IX509Certificate>();
                                List<X509Certificate> chain = new List<X509Certificate>();

                                foreach (var cer in x509Chain.ChainElements)
                                {
                                    byte[] rawData = cer.Certificate.RawData;
                                    // Each .NET certificate is re-parsed from its DER bytes into a
                                    // BouncyCastle object. The same object goes into chain
                                    // directly and into chainBC wrapped for iText.
                                    X509Certificate bouncyCert = new X509CertificateParser().ReadCertificate(rawData);
                                    chainBC.Add(new X509CertificateBC(bouncyCert));
                                    chain.Add(bouncyCert);
                                }

                                IX509Certificate[] chainArray = chainBC.ToArray();

                                // The container receives the PIN and card, so the card session is
                                // opened inside SignExternalContainer and not in this method.
                                var external = new SmartCardPadesSignatureContainer(cert, card, pinCode, chainArray, chain, parameter.TimeStamp);

                                // 120000 is the number of bytes PdfSigner reserves in the PDF for
                                // the signature container; a container larger than that cannot be
                                // embedded.
                                signer.SignExternalContainer(external, 120000);

                                // The stream is read only after SignExternalContainer has
                                // returned, once the signed PDF is complete.
                                byte[] signedPdfBytes = signedPdfStream.ToArray();

                                returnData.Data.SignedFileName = Guid.NewGuid().ToString()+".pdf";
                                var outPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Signed", returnData.Data.SignedFileName);

                                var dir = Path.GetDirectoryName(outPath);

                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }

                                File.WriteAllBytes(outPath, signedPdfBytes);

                                returnData.Success = true;
                                returnData.Message = "İmzalama İşlemi başarıyla yapıldı.";

                                // Unlike the CAdES engine, the result here is standard Base64 with
                                // padding, not Base64URL.
                                returnData.Data.SignedHash =Convert.ToBase64String(signedPdfBytes);
                            }


                        }
                    }
                }
                else
                {
                    returnData.Success = false;
                    returnData.Message = "Pades imza için pdf doküman içeriği bulunamadı";
                }
            }
            catch (Exception ex)
            {
                // A signing that threw after the card login must not leave the card logged in.
                card.Logout();
                returnData.Success = false;
                returnData.Message = "İmzalama işleminde hata oluştu";
                // Message stays generic while ExceptionMessage carries the exception's own text.
                returnData.ExceptionMessage = ex.Message;
            }

            return returnData;
        }
    }
}
