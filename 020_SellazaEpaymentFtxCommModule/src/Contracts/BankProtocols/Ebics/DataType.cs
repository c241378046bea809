namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    /// <summary>
    /// The kind of data an EBICS order carries. The job maps it to the order type it sends
    /// (for example MT940 to STA, Dta to XKD).
    /// </summary>
    public enum DataType
    {
        Unknown = 0,
        MT940 = 1,
        Esr = 8,
        Devisen = 11,
        FT63 = 13,
        Dta = 15,
        DtaOhneUnterschrift = 16,
        LsvPlus = 23,
        MT100 = 24,
        MT101 = 25,
        Hac = 40,
        Pain001 = 42,
        Pain008 = 46,
        DtAusIzv = 49,
        DtAusDte = 50,
        DtAusIzg = 51,
        DtAusIzl = 52,
        DtAusEcs = 53,
        DtAusPoz = 54,
        DtAusDtv = 55
    }
}
