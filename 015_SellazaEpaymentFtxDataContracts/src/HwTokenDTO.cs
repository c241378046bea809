/*
 * Enumerates hardware token kinds, numbered implicitly from 0 in declaration order.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum HwTokenDTO
    {
        SellazaSentinel,
        ZkbIdentyKey,
        UbsAccessKey,
        EIdentity,
        RsaKey,
        Cardreader
    }
}
