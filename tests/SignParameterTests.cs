using ESigner.Business.Dtos.Signer;
using ESigner.Common.Enums;
using Xunit;

namespace ESigner.Tests
{
    public class SignParameterTests
    {
        private static SignParameter Valid() => new SignParameter
        {
            DigitKey = "ABC123", Type = SignTypeEnum.CadesSignature, RequestType = SignRequestType.Data, Data = "x"
        };

        [Fact]
        public void ValidateCollectsEveryBrokenRule()
        {
            Assert.True(Valid().Validate().IsValid);

            // Every rule is broken at once. All six messages must come back in this order, not
            // just the first.
            var result = new SignParameter { DigitKey = "12", TimeoutMs = 0, TerminalIndex = -1 }.Validate();

            Assert.False(result.IsValid);
            Assert.Equal(new[]
            {
                "DigitKey must be exactly 6 characters", "SignType must be specified", "RequestType must be specified",
                "Either FileBase64 or Data must be provided", "TimeoutMs must be greater than 0", "TerminalIndex must be non-negative"
            }, result.Errors);
            Assert.Contains("SignType must be specified", result.ToString());
        }

        [Fact]
        public void ExtensionPrefersFileNameAndMimeTypeFollowsType()
        {
            var parameter = Valid();
            // With no file name, the extension follows the type: .p7s for CAdES.
            Assert.Equal(".p7s", parameter.GetFileExtension());
            Assert.Equal("application/pkcs7-signature", parameter.GetMimeType());

            parameter.Type = SignTypeEnum.PadesSignature;
            parameter.FileName = "Report.PDF";
            // A file name wins over the type, and its extension is lower-cased.
            Assert.Equal(".pdf", parameter.GetFileExtension());
            Assert.Equal("application/pdf", parameter.GetMimeType());

            parameter.FileName = "noextension";
            parameter.Type = SignTypeEnum.XmlSignature;
            // A name without an extension gives "", not the type's default.
            Assert.Equal("", parameter.GetFileExtension());
            Assert.Equal("application/xml", parameter.GetMimeType());

            parameter.FileName = null;
            parameter.Type = SignTypeEnum.Auto;
            // With no name and type Auto, the result is .dat.
            Assert.Equal(".dat", parameter.GetFileExtension());
        }

        [Fact]
        public void ExpiresAfterTimeout()
        {
            var parameter = Valid();
            Assert.False(parameter.IsExpired());
            // Moves the request back by the timeout plus one second, so it has expired whatever
            // the default TimeoutMs is.
            parameter.RequestTimestamp = DateTime.UtcNow.AddMilliseconds(-parameter.TimeoutMs - 1000);
            Assert.True(parameter.IsExpired());
        }

        [Fact]
        public void SanitizedCopyDropsPinFileDataAndTimeStampPassword()
        {
            var parameter = Valid();
            parameter.Pin = "123456";
            parameter.FileBase64 = "AAAA";
            parameter.TimeStamp = new TimeStampParameter { Password = "secret" };

            var copy = parameter.CreateSanitizedCopy();

            Assert.Null(copy.Pin);
            Assert.Null(copy.FileBase64);
            // Data is null on the copy too, although it is "x" on the original.
            Assert.Null(copy.Data);
            Assert.Null(copy.TimeStamp.Password);
            // The original keeps its password, so the copy's TimeStamp is a separate object.
            Assert.Equal("secret", parameter.TimeStamp.Password);
            Assert.Equal("123456", parameter.Pin);
        }

        [Fact]
        public void CustomPropertiesConvertOrFallBack()
        {
            var parameter = Valid();
            parameter.AddCustomProperty("count", "42");
            parameter.AddCustomProperty("name", "abc");
            // Adding a key again replaces its value, so count is 43, not 42.
            parameter.AddCustomProperty("count", "43");

            Assert.Equal(43, parameter.GetCustomProperty<int>("count"));
            // "abc" does not convert to int, so the given default 7 comes back.
            Assert.Equal(7, parameter.GetCustomProperty("name", 7));
            Assert.Equal(9, parameter.GetCustomProperty("missing", 9));
        }
    }
}
