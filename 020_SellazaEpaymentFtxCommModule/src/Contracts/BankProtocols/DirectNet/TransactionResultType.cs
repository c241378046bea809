/*
 * XML-bound result: XmlSerializer fills ResultCode and ResultDescription from elements of those
 * names, and a ResultCode that does not parse as an int makes deserialization fail.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet
{
    public class TransactionResultType
    {
        [XmlElement(ElementName = "ResultCode")]
        public int ResultCode { get; set; }
        [XmlElement(ElementName = "ResultDescription")]
        public string ResultDescription { get; set; }
    }
}
