namespace NorviVo
{
    /// <summary>
    /// Version of the subscriber's bank-technical signature (EBICS): A005 is RSA SHA-256 with
    /// PKCS#1 v1.5 padding, A006 RSA SHA-256 with PSS padding.
    /// </summary>
    public enum SignVersion
    {
        A005,
        A006,
    }
}
