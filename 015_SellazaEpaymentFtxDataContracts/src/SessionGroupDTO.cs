/*
 * Enumerates session groups numbered implicitly: members prefixed In take 0 to 8, those prefixed
 * Out take 9 to 11, and Other is 12.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum SessionGroupDTO
    {
        InAccountData,
        InProtocol,
        InCollectionData,
        InEDoc,
        InExchangeRates,
        InMT3xx,
        InMT5xx,
        InMT900910,
        InOther,
        OutPayment,
        OutDebitDirect,
        OutOther,
        Other
    }
}
