/*
 * Enumerates six partner search variants, numbered 0 to 5 in declaration order.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum PartnerSearchType
    {
        ByBcUsingNull,
        ByBcUsingExc,
        ByBicUsingNull,
        ByBicUsingExc,
        ByIdUsingNull,
        ByIdUsingExc
    }
}
