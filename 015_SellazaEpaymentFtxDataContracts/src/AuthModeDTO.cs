/*
 * Enumerates authentication modes; with no explicit values, members are numbered from SoftCert at
 * 0 to EbicsCert at 11 in declaration order.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum AuthModeDTO
    {
        SoftCert,
        MTan,
        Matrix,
        HwTokenConnected,
        HwTokenNotConnected,
        KeyFileNonPersistent,
        KeyFilePersistent,
        UseridPassword,
        Ebics,
        EMatrix,
        PhotoTan,
        EbicsCert
    }
}
