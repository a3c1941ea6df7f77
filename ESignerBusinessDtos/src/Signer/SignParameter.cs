/*
 * Describes one signing request: the content to sign, as Base64 file text or as Data, the sign and
 * request types, and optional timestamp, metadata, certificate, validation and appearance
 * settings. Validate gathers every broken rule into a list instead of throwing. IsExpired measures
 * the request's age against TimeoutMs. CreateSanitizedCopy returns a deep copy with the PIN, the
 * content and the timestamp password removed.
 */
using ESigner.Common.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace ESigner.Business.Dtos.Signer
{
    public class SignParameter
    {
        public long Id { get; set; }

        /// <summary>
        /// These attributes act only when a DataAnnotations validator runs; Validate repeats the
        /// six-character check so it works without one.
        /// </summary>
        [Required]
        [StringLength(6, MinimumLength = 6, ErrorMessage = "DigitKey must be exactly 6 characters")]
        public string DigitKey { get; set; }

        public string FileBase64 { get; set; }

        public string FileName { get; set; }

        public string Data { get; set; }

        public string Profile { get; set; }

        public TimeStampParameter TimeStamp { get; set; }

        [Required]
        public SignTypeEnum Type { get; set; }

        [Required]
        public SignRequestType RequestType { get; set; }

        public string Pin { get; set; }

        /// <summary>
        /// Null means no index was given; Validate rejects only negative values, so 0 passes.
        /// </summary>
        public int? TerminalIndex { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// Set at construction, so IsExpired counts from creation unless this is overwritten.
        /// </summary>
        public DateTime RequestTimestamp { get; set; } = DateTime.UtcNow;

        public string SessionId { get; set; } = Guid.NewGuid().ToString();

        public SignMetadata Metadata { get; set; }

        public SignPriority Priority { get; set; } = SignPriority.Normal;

        /// <summary>
        /// In milliseconds; the default 90000 gives a request 90 seconds before IsExpired returns
        /// true.
        /// </summary>
        public int TimeoutMs { get; set; } = 90000;

        public HashAlgorithmType HashAlgorithm { get; set; } = HashAlgorithmType.SHA256;

        public SignatureAppearance Appearance { get; set; }

        public CertificateSelector CertificateSelector { get; set; }

        public ValidationSettings ValidationSettings { get; set; }

        public Dictionary<string, object> CustomProperties { get; set; } = new Dictionary<string, object>();

        public string CallbackUrl { get; set; }

        /// <summary>
        /// Each rule is checked on its own and adds one message, so several errors can come back
        /// together, and IsValid is true only for an empty list; a five-character DigitKey with
        /// Type Auto and no content yields three messages.
        /// </summary>
        public ValidationResult Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrEmpty(DigitKey) || DigitKey.Length != 6)
                errors.Add("DigitKey must be exactly 6 characters");

            // Auto counts as not chosen, so callers must pick explicit sign and request types.
            if (Type == SignTypeEnum.Auto)
                errors.Add("SignType must be specified");

            if (RequestType == SignRequestType.Auto)
                errors.Add("RequestType must be specified");

            // Either content source is enough; an empty string counts as missing.
            if (string.IsNullOrEmpty(FileBase64) && string.IsNullOrEmpty(Data))
                errors.Add("Either FileBase64 or Data must be provided");

            if (TimeoutMs <= 0)
                errors.Add("TimeoutMs must be greater than 0");

            if (TerminalIndex.HasValue && TerminalIndex.Value < 0)
                errors.Add("TerminalIndex must be non-negative");

            return new ValidationResult
            {
                IsValid = errors.Count == 0,
                Errors = errors
            };
        }

        /// <summary>
        /// With the default timeout, a request created 91 seconds ago is expired and one created 89
        /// seconds ago is not; at exactly 90000 ms it is not yet expired, because the test is
        /// strictly greater.
        /// </summary>
        public bool IsExpired()
        {
            return DateTime.UtcNow.Subtract(RequestTimestamp).TotalMilliseconds > TimeoutMs;
        }

        /// <summary>
        /// A non-empty FileName wins even without an extension: "Report.PDF" gives ".pdf", while
        /// "Report" gives an empty string rather than the type's extension.
        /// </summary>
        public string GetFileExtension()
        {
            if (!string.IsNullOrEmpty(FileName))
            {
                return Path.GetExtension(FileName).ToLowerInvariant();
            }

            // Types not listed here, Auto among them, fall back to ".dat".
            return Type switch
            {
                SignTypeEnum.CadesSignature => ".p7s",
                SignTypeEnum.PadesSignature => ".pdf",
                SignTypeEnum.XmlSignature => ".xml",
                SignTypeEnum.HashSign => ".hash",
                _ => ".dat"
            };
        }

        /// <summary>
        /// Depends on Type alone and ignores FileName; hash signing and unlisted types share
        /// application/octet-stream.
        /// </summary>
        public string GetMimeType()
        {
            return Type switch
            {
                SignTypeEnum.PadesSignature => "application/pdf",
                SignTypeEnum.XmlSignature => "application/xml",
                SignTypeEnum.CadesSignature => "application/pkcs7-signature",
                SignTypeEnum.HashSign => "application/octet-stream",
                _ => "application/octet-stream"
            };
        }

        public SignParameter CreateSanitizedCopy()
        {
            // The JSON round trip builds new objects throughout, so clearing fields below,
            // including the nested timestamp password, leaves the original request unchanged.
            var copy = JsonConvert.DeserializeObject<SignParameter>(JsonConvert.SerializeObject(this));

            // Pin, the file content, Data and TimeStamp.Password are cleared.
            copy.Pin = null;
            copy.FileBase64 = null;
            copy.Data = null;
            if (copy.TimeStamp != null)
                copy.TimeStamp.Password = null;

            return copy;
        }

        /// <summary>
        /// Replaces any value already stored under the key instead of throwing.
        /// </summary>
        public void AddCustomProperty(string key, object value)
        {
            CustomProperties[key] = value;
        }

        /// <summary>
        /// Converts through Convert.ChangeType: a stored "42" read as int gives 42, while "abc"
        /// read as int, or a missing key, gives defaultValue.
        /// </summary>
        public T GetCustomProperty<T>(string key, T defaultValue = default)
        {
            if (CustomProperties.TryGetValue(key, out var value))
            {
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                catch
                {
                    // Covers every conversion failure, such as a null stored for a value type or a
                    // value that is not IConvertible.
                    return defaultValue;
                }
            }
            return defaultValue;
        }
    }

    public class SignMetadata
    {
        public string Reason { get; set; }
        public string Location { get; set; }
        public string ContactInfo { get; set; }
        public string SignerName { get; set; }
        public DateTime? SigningTime { get; set; }
        public Dictionary<string, string> CustomFields { get; set; } = new Dictionary<string, string>();
    }

    public class CertificateSelector
    {
        public string SerialNumber { get; set; }
        public string Thumbprint { get; set; }
        public string SubjectName { get; set; }
        public string IssuerName { get; set; }
        public DateTime? NotBefore { get; set; }
        public DateTime? NotAfter { get; set; }
        public bool RequireNonRepudiation { get; set; } = true;
        public bool RequireDigitalSignature { get; set; } = true;
        public List<string> KeyUsage { get; set; } = new List<string>();
        public List<string> ExtendedKeyUsage { get; set; } = new List<string>();
    }

    public class ValidationSettings
    {
        public bool ValidateBeforeSigning { get; set; } = true;
        public bool CheckFileIntegrity { get; set; } = true;
        public bool ValidateFileFormat { get; set; } = true;
        public bool CheckFileSize { get; set; } = true;
        /// <summary>
        /// 10 * 1024 * 1024 = 10485760 bytes.
        /// </summary>
        public long MaxFileSizeBytes { get; set; } = 10 * 1024 * 1024;
        public List<string> AllowedFileExtensions { get; set; } = new List<string>();
        public List<string> BlockedFileExtensions { get; set; } = new List<string>();
    }

    public class TimeStampParameter
    {
        public string Url { get; set; }
        public int UserId { get; set; }
        public string Password { get; set; }
    }

    public enum HashAlgorithmType
    {
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    public enum SignPriority
    {
        Low,
        Normal,
        High,
        Critical
    }
}
