/*
 * Base class for version 2.1.1 response wrappers that maps the TRNUID, STATUS and CLTCOOKIE
 * elements shared by the derived transaction responses.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211
{
    public abstract class AbstractTransactionResponse
    {
        [XmlElement(ElementName = "TRNUID")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "STATUS")]
        public Status Status { get; set; }

        [XmlElement(ElementName = "CLTCOOKIE")]
        public string CltCookie { get; set; }
    }
}
