/*
 * A certificate file given by name, with its content as Base64 text.
 */
namespace ESigner.Business.Dtos.Signer
{
    public class RootCertificate
    {
        public string FileName { get; set; }
        public string FileBase64 { get; set; }
    }
}
