namespace ZalviRia.ServiceContracts.Data
{
    /// <summary>
    /// Values are explicit; they must keep the same numbers used by the platform padding modes they
    /// map to.
    /// </summary>
    public enum XPaddingMode
    {
        ANSIX923 = 0,
        ISO10126 = 1,
        None = 2,
        PKCS7 = 3,
        Zeros = 4
    }
}
