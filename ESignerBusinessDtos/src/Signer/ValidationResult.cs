using System.Collections.Generic;

namespace ESigner.Business.Dtos.Signer
{
    /// <summary>
    /// Outcome of SignParameter.Validate: IsValid with every broken rule in Errors.
    /// </summary>
    public class ValidationResult
    {
        public bool IsValid { get; set; }

        public List<string> Errors { get; set; } = new List<string>();

        public override string ToString()
        {
            return string.Join("; ", Errors);
        }
    }
}
