/*
 * Chooses the sign engine for a signature type and prepares the shared signing settings: the
 * certificate validation policy, timestamp server settings and the XAdES configuration.
 * Placeholders in the XML files under Configs are replaced with the application's RootCerts path
 * and the request's timestamp values. The policy file is edited in place, while the XAdES config
 * is written to a separate request file.
 */
using System;
using System.IO;
using System.Security;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.policy;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using ESigner.Common.Enums;
using ESigner.Business.Dtos.Signer;
using tr.gov.tubitak.uekae.esya.api.infra.tsclient;


namespace ESigner.ClientApp.SignEngine
{
    public class SignEngineHelper
    {
        /// <summary>
        /// Returns null for any SignTypeEnum value other than the three handled, so callers must
        /// check before calling Sign.
        /// </summary>
        public static ISignEngine GetSignEngine(SignTypeEnum signType)
        {
            switch (signType)
            {
                case SignTypeEnum.CadesSignature:
                    return new CadesSignEngine();
                case SignTypeEnum.PadesSignature:
                    return new PadesSignEngine();
                case SignTypeEnum.XmlSignature:
                    return new XadesSignEngine();
                default:
                    return null;
            }
        }
        public static ValidationPolicy GetPolicy()
        {
            // ReplacePolicy runs first so the policy is read with its placeholder already
            // replaced. The stream is closed once the policy has been read.
            using (var policyStream = new FileStream(ReplacePolicy(), FileMode.Open, FileAccess.Read))
            {
                return PolicyReader.readValidationPolicy(policyStream);
            }
        }

        /// <summary>
        /// Returns the policy file path and rewrites the file on disk only while it still contains
        /// the placeholder, so only the first call changes it. Example: with base directory C:\App\
        /// the placeholder becomes C:\App\RootCerts.
        /// </summary>
        public static string ReplacePolicy()
        {
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;

            string configPath = Path.Combine(appDirectory, "Configs", "certval-policy.xml");
            string content = File.ReadAllText(configPath);

            if (content.Contains("@Application_Certificate_Data_Folder"))
            {
                content = content.Replace("@Application_Certificate_Data_Folder", Path.Combine(appDirectory, "RootCerts"));
                File.WriteAllText(configPath, content);
            }


            return configPath;
        }

        public static TSSettings GetTSSettings(TimeStampParameter parameter)
        {
            // No digest algorithm is given here, unlike the SHA256 TSSettings built directly in
            // the PAdES engine.
            return new TSSettings(parameter.Url, parameter.UserId, parameter.Password);
        }

        /// <summary>
        /// The timestamp values are written into a copy of the config file, so its placeholders
        /// stay and each call gets its own URL and credentials.
        /// </summary>
        public static Config GetXadesConfig(TimeStampParameter parameter)
        {
            // Makes sure the certificate policy file is filled before the XAdES configuration is
            // loaded.
            ReplacePolicy();
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string configPath = Path.Combine(appDirectory, "Configs", "xmlsignature-config.xml");

            string content = File.ReadAllText(configPath);

            if (content.Contains("@TimeStampUrl"))
            {
                // Values are XML-escaped so special characters cannot break the XML; a password
                // "a&b" is written as "a&amp;b".
                content = content.Replace("@TimeStampUrl", SecurityElement.Escape(parameter.Url));
            }

            if (content.Contains("@TimeStampPassword"))
            {
                content = content.Replace("@TimeStampPassword", SecurityElement.Escape(parameter.Password));
            }

            if (content.Contains("@TimeStampUserId"))
            {
                content = content.Replace("@TimeStampUserId", SecurityElement.Escape(parameter.UserId.ToString()));
            }

            // The filled copy is written once, after every placeholder is replaced.
            configPath = Path.Combine(appDirectory, "Configs", "xmlsignature-config.request.xml");
            File.WriteAllText(configPath, content);
            // Config is built from the request copy, so the next call starts again from the
            // unchanged template.
            return new Config(configPath);
        }

    }
}
