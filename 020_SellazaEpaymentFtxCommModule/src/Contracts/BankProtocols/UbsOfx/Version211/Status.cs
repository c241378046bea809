/*
 * Maps the OFX STATUS block used by sign-on, transaction and upload replies, keeping code,
 * severity and message as strings.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211
{
    public class Status
    {
        [XmlElement(ElementName = "CODE")]
        public string Code { get; set; }

        [XmlElement(ElementName = "SEVERITY")]
        public string Severity { get; set; }

        [XmlElement(ElementName = "MESSAGE")]
        public string Message { get; set; }
    }
}
