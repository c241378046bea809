// Stand-in for Swiss Post's barcode label client library PostLogistics.WebServiceBarcode.Client
// (namespace .ServiceReference), which no registry serves: the addresses that 007_lorrodex fills.
namespace PostLogistics.WebServiceBarcode.Client.ServiceReference
{
    /// <summary>
    /// Sender of a shipment, printed on the label.
    /// </summary>
    public class SenderAddress
    {
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Street { get; set; }
        public string POBox { get; set; }
        public long Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public byte[] Logo { get; set; }
        public string LogoFormat { get; set; }
    }

    /// <summary>
    /// Recipient of a shipment.
    /// </summary>
    public class RecipientAddress
    {
        public string Title { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string AddressSuffix { get; set; }
        public string Street { get; set; }
        public string POBox { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public bool PersonallyAddressed { get; set; }
    }
}
