/*
 * Signs UTF-8 text or Base64-decoded file bytes with the smart card certificate as a CAdES ESXLong
 * signature, using the timestamp settings and certificate validation policy from SignEngineHelper.
 * The encoded signature is returned as Base64URL and also written to a new .p7s file under the
 * Signed folder. The card is logged out after signing, or in the catch if any step throws.
 * Failures never propagate: they come back as Success false with the exception text as the
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using tr.gov.tubitak.uekae.esya.api.cmssignature;
using tr.gov.tubitak.uekae.esya.api.cmssignature.attribute;
using tr.gov.tubitak.uekae.esya.api.cmssignature.signature;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;
using tr.gov.tubitak.uekae.esya.api.crypto.util;
using ESigner.ClientApp.Log;
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using Org.BouncyCastle.X509;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.infra.tsclient;
using System.Text;
using ESigner.Common.Enums;

namespace ESigner.ClientApp.SignEngine
{
    /// <summary>
    /// CAdES implementation of ISignEngine, created by SignEngineHelper.GetSignEngine for
    /// SignTypeEnum.CadesSignature.
    /// </summary>
    public class CadesSignEngine : ISignEngine
    {
        /// <summary>
        /// Returns a result whose Data always carries the request's DigitKey and Id, on success and
        /// on failure alike.
        /// </summary>
        public FunctionResultWithData<CompleteSign> Sign(SignParameter parameter, string pinCode, SmartCardManager card)
        {
            FunctionResultWithData<CompleteSign> returnData = new FunctionResultWithData<CompleteSign>();
            // Data is filled before the try, so even an early exception still returns which
            // request it belongs to.
            returnData.Data = new CompleteSign() { DigitKey = parameter.DigitKey, Id = parameter.Id };
            
            try
            {
                Logger.Info($"Starting CAdES signing process for DigitKey: {parameter.DigitKey}");

                // Both folders sit under the application base directory and are created if
                // missing, so the write of the .p7s file at the end has an existing target folder.
                string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string folderPath = Path.Combine(appDirectory, "ToBeSigned");
                string signedFolderPath = Path.Combine(appDirectory, "Signed");

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    Logger.Debug("Created input folder");
                }

                if (!Directory.Exists(signedFolderPath))
                {
                    Directory.CreateDirectory(signedFolderPath);
                    Logger.Debug("Created output folder");
                }

                BaseSignedData signedDocument = new BaseSignedData();
                ISignable data = null;

                // Content is chosen by RequestType, and only when the matching field is non-empty.
                // Any other combination, such as File with an empty FileBase64, leaves data null
                // and takes the no-content branch.
                if (parameter.RequestType == SignRequestType.Data && !String.IsNullOrEmpty(parameter.Data))
                {
                    Logger.Debug("Processing data-based signing request");
                    // Text is signed as its UTF-8 bytes. The log on the next line gives the string
                    // length in characters, which can differ from the byte count.
                    data = new SignableByteArray(Encoding.UTF8.GetBytes(parameter.Data));
                    Logger.Debug($"Data content size: {parameter.Data.Length} characters");
                }
                else if (parameter.RequestType == SignRequestType.File && !String.IsNullOrEmpty(parameter.FileBase64))
                {
                    Logger.Debug("Processing file-based signing request");
                    // Invalid Base64 throws a FormatException here, which the catch turns into a
                    // failed result.
                    byte[] bytes = Convert.FromBase64String(parameter.FileBase64);
                    data = new SignableByteArray(bytes);
                    Logger.Debug($"File content size: {bytes.Length} bytes");
                }

                if (data != null)
                {
                    Logger.Debug("Adding content to BaseSignedData");
                    signedDocument.addContent(data);

                    Logger.Debug("Configuring signing parameters");
                    Dictionary<string, object> signParameters = new Dictionary<string, object>();
                    // Validation before signing is turned off here; the validation policy set
                    // below is still passed to addSigner.
                    signParameters[EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING] = false;
                    bool checkQCStatement = true;

                    // Timestamp ve certifika doğrulama ayarları
                    Logger.Debug("Setting up timestamp and certificate validation");
                    signParameters[EParameters.P_TSS_INFO] =
                        SignEngineHelper.GetTSSettings(parameter.TimeStamp);
                    signParameters[EParameters.P_CERT_VALIDATION_POLICY] =
                        SignEngineHelper.GetPolicy();

                    // Akıllı karttaki sertifikayı al
                    Logger.Debug($"Getting signature certificate (QC Statement check: {checkQCStatement})");
                    // The certificate is taken first, with the QC statement check on, because
                    // GetSigner needs it to pick the card key.
                    ECertificate certificate = card.GetSignatureCertificate(checkQCStatement);
                    Logger.Debug("Certificate obtained successfully");
                    
                    Logger.Debug("Getting signer from smart card");
                    // The PIN is used here to open the signing session; Logout below, or the catch
                    // when addSigner throws, closes it.
                    BaseSigner signer = card.GetSigner(pinCode, certificate);

                    // Dökümanı imzala
                    Logger.Info("Adding signer and performing CAdES signature");
                    // ESXLong adds timestamp and validation data on top of the basic signature,
                    // which is why the TSS settings and the validation policy must be in
                    // signParameters before this call.
                    signedDocument.addSigner(
                        ESignatureType.TYPE_ESXLong,
                        certificate,
                        signer,
                        null,
                        signParameters
                    );

                    // Karttan çıkış yap
                    Logger.Debug("Logging out from smart card");
                    card.Logout();

                    // İmzalanmış dökümanı byte olarak al
                    Logger.Debug("Getting encoded signature data");
                    // Encoding happens after Logout, so it must not need the card again.
                    byte[] bSignedData = signedDocument.getEncoded();
                    Logger.Debug($"Signed data size: {bSignedData.Length} bytes");
                    
                    // Example: bytes 0xFB 0xFF give Base64 "+/8=", and ToBase64Url turns that into
                    // "-_8".
                    returnData.Data.SignedHash = ToBase64Url(bSignedData);
                    Logger.Debug("Converted signed data to Base64URL format");

                    // A new GUID name per call keeps successive signatures from overwriting each
                    // other in the Signed folder.
                    returnData.Data.SignedFileName = Guid.NewGuid().ToString() + ".p7s";
                    Logger.Debug($"Generated output filename: {returnData.Data.SignedFileName}");

                    // İmzalanmış dökümanı dosyaya kaydet
                    string signedFilePath = Path.Combine(signedFolderPath, returnData.Data.SignedFileName);
                    File.WriteAllBytes(signedFilePath, bSignedData);
                    Logger.Debug($"Signed file saved to: {signedFilePath}");

                    returnData.Success = true;
                    returnData.Message = "İmzalama işlemi başarıyla tamamlandı.";
                    Logger.Info("CAdES signing completed successfully");
                }
                else
                {
                    Logger.Warning("CAdES signing validation failed - no content to sign");
                    Logger.Warning($"Request type: {parameter.RequestType}");
                    Logger.Warning($"Has Data: {!String.IsNullOrEmpty(parameter.Data)}");
                    Logger.Warning($"Has FileBase64: {!String.IsNullOrEmpty(parameter.FileBase64)}");
                    
                    returnData.Success = false;
                    returnData.Message = "İmzalanacak data içeriği bulunamadı.";
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"CAdES signing failed: {ex.Message}");
                Logger.Error($"Stack trace: {ex.StackTrace}");
                // Logout is called for any exception, including ones raised before GetSigner
                // opened a session.
                card.Logout();
                
                returnData.Success = false;
                returnData.Message = ex.Message;
            }

            return returnData;
        }

        /// <summary>
        /// Converts to the URL-safe Base64 alphabet with no padding: trailing '=' is removed, '+'
        /// becomes '-' and '/' becomes '_'. Empty input gives an empty string.
        /// </summary>
        public static string ToBase64Url(byte[] input)
        {
            return Convert.ToBase64String(input)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }
    }
}
