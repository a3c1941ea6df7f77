namespace ESigner.Common.Enums
{
    /// <summary>
    /// The signature format a request asks for; Auto means none was chosen.
    /// </summary>
    public enum SignTypeEnum
    {
        Auto,
        CadesSignature,
        PadesSignature,
        XmlSignature,
        HashSign
    }

    /// <summary>
    /// Whether a request carries text in Data or a file in FileBase64; Auto means none was chosen.
    /// </summary>
    public enum SignRequestType
    {
        Auto,
        Data,
        File
    }
}
