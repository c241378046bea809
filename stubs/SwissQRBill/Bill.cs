// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): the bill data that
// torrovel.QrCode fills in. Written from QrCode's calls and the Swiss QR bill's published format.
using System.Collections.Generic;

namespace Codecrete.SwissQRBill.Generator
{
    public enum Language { DE, FR, IT, EN }

    public enum OutputSize { QrCodeOnly, QrBillOnly, A4PortraitSheet }

    public enum SeparatorType { None, SolidLineWithScissors }

    public class BillFormat
    {
        public Language Language { get; set; } = Language.EN;
        public OutputSize OutputSize { get; set; } = OutputSize.QrBillOnly;
        public SeparatorType SeparatorType { get; set; } = SeparatorType.SolidLineWithScissors;
    }

    /// <summary>A structured address (address type "S" of the Swiss QR code).</summary>
    public class Address
    {
        public string Name { get; set; }
        public string Street { get; set; }
        public string HouseNo { get; set; }
        public string PostalCode { get; set; }
        public string Town { get; set; }
        public string CountryCode { get; set; }
    }

    /// <summary>An alternative payment procedure: its name is printed, its instruction goes into the QR code.</summary>
    public class AlternativeScheme
    {
        public string Name { get; set; }
        public string Instruction { get; set; }
    }

    public class Bill
    {
        public BillFormat Format { get; } = new BillFormat();
        public string Account { get; set; }
        public Address Creditor { get; set; }
        public decimal? Amount { get; set; }
        public string Currency { get; set; }
        public Address Debtor { get; set; }
        public string Reference { get; set; }
        public string UnstructuredMessage { get; set; }
        public string BillInformation { get; set; }
        public List<AlternativeScheme> AlternativeSchemes { get; set; } = new List<AlternativeScheme>();
    }
}
