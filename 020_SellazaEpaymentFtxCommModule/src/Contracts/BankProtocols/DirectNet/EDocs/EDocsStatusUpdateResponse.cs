/*
 * Models the XML reply to a status update, read from a DxiResponse root. It holds a transaction
 * result and a content block with only the server timestamp, transaction ID and transaction name,
 * and carries no per-file data.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{
    [XmlRootAttribute(ElementName = "DxiResponse")]
    public class EDocsStatusUpdateResponse
    {
        [XmlElement(ElementName = "TransactionResult")]
        public TransactionResultType TransactionResult { get; set; }

        [XmlElement(ElementName = "ResponseContent")]
        public EDocsStatusUpdateResponseContentType ResponseContent { get; set; }
    }

    public class EDocsStatusUpdateResponseContentType
    {
        [XmlElement(ElementName = "ServerTimestamp")]
        public string ServerTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
    }
}
