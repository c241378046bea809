using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// The serialized form is the EnumMember text, not the number. Numbers 2 and 7 are unused, and
    /// several texts differ from the member names, e.g. Onba is written as "SellazaFastsCap".
    /// </summary>
    public enum ContractTypeDTO
    {
        [EnumMember(Value = "IS")]
        InterSystem = 0,
        [EnumMember(Value = "EB")]
        Ebics = 1,
        [EnumMember(Value = "DNet")]
        UbsOfx = 3,
        [EnumMember(Value = "EF")]
        EFinance = 4,
        [EnumMember(Value = "AG")]
        DirectNet = 5,
        [EnumMember(Value = "SBS")]
        Sbs5 = 6,
        [EnumMember(Value = "SELLAZA")]
        SellazaEBanking = 8,
        [EnumMember(Value = "Finnova")]
        Finnova = 9,
        [EnumMember(Value = "CyberIbis")]
        CyberIbis = 10,
        [EnumMember(Value = "Sobaco")]
        Sobaco = 11,
        [EnumMember(Value = "EvviZaNet")]
        EvvizaNet = 12,
        [EnumMember(Value = "DataLink")]
        DataLink = 13,
        [EnumMember(Value = "SellazaFastsCap")]
        Onba = 14,
        [EnumMember(Value = "Alsaria")]
        Alsaria = 15,
        [EnumMember(Value = "Alvier")]
        Alvier = 16,
        [EnumMember(Value = "Right_Send_2001")]
        YellowBill = 17,
        [EnumMember(Value = "Right_BankOnline_2001")]
        Paynet = 18,
        [EnumMember(Value = "Avaloq")]
        Avaloq = 19,
        [EnumMember(Value = "Mbsip")]
        Mbsip = 20
    }
}
