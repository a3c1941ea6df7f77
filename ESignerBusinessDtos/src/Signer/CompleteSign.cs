/*
 * Outcome of a signing step: record id, DigitKey, signed hash, signed file name and success flag.
 */
namespace ESigner.Business.Dtos.Signer
{
    public class CompleteSign
    {
        public long Id { get; set; }
        public string DigitKey { get; set; }
        public string SignedHash { get; set; }
        public string SignedFileName { get; set; }
        public bool Success { get; set; }
    }
}
