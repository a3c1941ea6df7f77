/*
 * Produces a XAdES signature with the smart card. The request payload goes to a uniquely named
 * file under ToBeSigned beside the executable, which the XML signature library reads as a
 * document. The card supplies the certificate and a PIN-unlocked signer. The signed XML is
 * returned Base64-encoded and also kept as a new file under Signed. Every path ends with a card
 * logout and deletion of the input copy, and failures are reported through the result instead of
 * being thrown.
 */
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp;
using ESigner.ClientApp.Log;
using ESigner.Common.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;

namespace ESigner.ClientApp.SignEngine
{
    public class XadesSignEngine : ISignEngine
    {
        public FunctionResultWithData<CompleteSign> Sign(SignParameter parameter, string pinCode, SmartCardManager card)
        {
            // DigitKey and Id are set before the try block, so even a failed result still
            // identifies the request it answers.
            FunctionResultWithData<CompleteSign> result = new FunctionResultWithData<CompleteSign>
            {
                Data = new CompleteSign
                {
                    DigitKey = parameter.DigitKey,
                    Id = parameter.Id
                }
            };

            // Declared outside the try block so that finally can delete the file whatever step
            // failed.
            string tempFile = null;
            try
            {
                Logger.Info("Starting XAdES signing process for DigitKey: " + parameter.DigitKey);

                string fileName = $"{Guid.NewGuid()}.xml";
                // Use absolute paths instead of relative paths
                string applicationBasePath = AppDomain.CurrentDomain.BaseDirectory;
                string inputFolder = Path.Combine(applicationBasePath, "ToBeSigned");
                string outputFolder = Path.Combine(applicationBasePath, "Signed");

                Logger.Debug($"Input folder: {inputFolder}");
                Logger.Debug($"Output folder: {outputFolder}");

                // Ensure directories exist
                if (!Directory.Exists(inputFolder))
                {
                    Directory.CreateDirectory(inputFolder);
                    Logger.Debug("Created input folder");
                }

                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                    Logger.Debug("Created output folder");
                }

                tempFile = Path.Combine(inputFolder, fileName);
                // Creates an empty file and releases its handle; the payload is written into it
                // just below.
                File.Create(tempFile).Dispose();
                Logger.Debug("Created temporary file: " + tempFile);

                if (parameter.RequestType == SignRequestType.File)
                {
                    Logger.Debug("Processing file-based signing request");
                    // A malformed Base64 string throws here, which sends the request to the catch
                    // block as a failure.
                    var bytes = Convert.FromBase64String(parameter.FileBase64);
                    File.WriteAllBytes(tempFile, bytes);
                    Logger.Debug($"Written {bytes.Length} bytes to file");
                }
                else
                {
                    Logger.Debug("Processing data-based signing request");
                    File.WriteAllText(tempFile, parameter.Data);
                    Logger.Debug($"Written data to file (length: {parameter.Data?.Length ?? 0})");
                }

                Logger.Debug("Getting signature certificate from smart card");
                ECertificate cert = card.GetSignatureCertificate(true);
                Logger.Debug("Certificate obtained successfully");

                Logger.Debug("Creating XAdES context and signature");
                // The time-stamp settings come from the request, so each call can use a different
                // time-stamp service configuration.
                XMLSignature signature = new XMLSignature(new Context { Config = SignEngineHelper.GetXadesConfig(parameter.TimeStamp) });

                signature.SigningTime = DateTime.UtcNow;
                Logger.Debug($"Signature time set to: {signature.SigningTime}");

                Logger.Debug("Adding document to signature");
                signature.addDocument(tempFile, "text/xml", true);

                Logger.Debug("Adding key info to signature");
                signature.addKeyInfo(cert);

                Logger.Debug("Getting signer from smart card");
                BaseSigner signer = card.GetSigner(pinCode, cert);

                Logger.Info("Performing XAdES signature");
                signature.sign(signer);

                Logger.Debug("Creating signed document stream");
                using (MemoryStream ms = new MemoryStream())
                {
                    signature.write(ms);

                    // A fresh GUID, unrelated to the input file's name.
                    result.Data.SignedFileName = $"{Guid.NewGuid()}.xml";
                    // Holds the entire signed XML in Base64, not a digest.
                    result.Data.SignedHash = Convert.ToBase64String(ms.ToArray());
                    result.Data.Success = true;
                    result.Success = true;
                    result.Message = "İmzalama işlemi başarıyla tamamlandı.";

                    Logger.Debug("Signed file name: " + result.Data.SignedFileName);
                    Logger.Debug($"Signed data size: {ms.ToArray().Length} bytes");

                    // Save signed file to output folder
                    var signedFilePath = Path.Combine(outputFolder, result.Data.SignedFileName);
                    // The signed copy stays in the Signed folder; only the input copy is removed
                    // in finally.
                    File.WriteAllBytes(signedFilePath, ms.ToArray());
                    Logger.Debug("Signed file saved to: " + signedFilePath);
                }

                Logger.Debug("Logging out from smart card");
                card.Logout();

                Logger.Info("XAdES signing completed successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("XAdES signing failed: " + ex.Message);
                Logger.Error("Stack trace: " + ex.StackTrace);
                // The card is logged out on failure as well, so an error after the PIN was used
                // does not leave the session open.
                card.Logout();
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // The document's temporary copy is needed only while signing.
                if (tempFile != null)
                    File.Delete(tempFile);
            }

            return result;
        }
    }
}
