/*
 * Names padding modes for IAES, numbered from None at 1 to ISO10126 at 5.
 */
namespace ZalviRia.ServiceContracts.Data
{
    public enum XPaddingMode
    {
        ANSIX923 = 4,
        ISO10126 = 5,
        None = 1,
        PKCS7 = 2,
        Zeros = 3
    }
}
