namespace ESigner.Business.Dtos.Signer
{
    /// <summary>
    /// Visible-signature settings a request may carry; no engine reads any yet.
    /// </summary>
    public class SignatureAppearance
    {
    }
}
