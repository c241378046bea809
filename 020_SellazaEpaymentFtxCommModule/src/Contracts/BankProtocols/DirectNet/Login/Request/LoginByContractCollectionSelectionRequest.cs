/*
 * Login step that selects a contract collection, serialized as a DxiRequest. Its RequestContent
 * holds a DxiLoginContractCollectionSelectionRequest element with one index. The constructor
 * builds the nested objects so the index can be assigned directly.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class LoginByContractCollectionSelectionRequest
    {
        public LoginByContractCollectionSelectionRequest()
        {
            Header = new Header();
            RequestContent = new LoginByContractCollectionSelectionRequestContent();
            RequestContent.LoginRequestParams = new LoginByContractCollectionSelectionRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public LoginByContractCollectionSelectionRequestContent RequestContent { get; set; }      
    }

    public class LoginByContractCollectionSelectionRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "DxiLoginContractCollectionSelectionRequest")]
        public LoginByContractCollectionSelectionRequestParams LoginRequestParams { get; set; }
    }

    public class LoginByContractCollectionSelectionRequestParams
    {
        /// <summary>
        /// The index is sent as text. A numeric choice must be formatted first; for example, the
        /// integer 0 becomes "0". Nothing here checks the range.
        /// </summary>
        [XmlElement(ElementName = "ContractCollectionIndex")]
        public string ContractCollectionIndex { get; set; }
    }
}
