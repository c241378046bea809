/*
 * Enumerates initialization outcomes, numbered implicitly from Ok at 0 through Partial at 4.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum InitStateDTO
    {
        Ok,
        Failed,
        Unknown,
        NotApplicable,
        Partial
    }
}
